// Stand-in of UnityEngine.AudioSource: no sound is output, but play state and time advance on the audio clock of
// AudioSettings (pitch and the clip's rate taken into account) and a source stops and rewinds at the clip's end
// unless it loops. While it plays (a source without a clip plays until stopped), each DSP buffer of its clip is
// handed to OnAudioFilterRead(float[] data, int channels) of the enabled MonoBehaviours on its GameObject.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour, IEnableHandler, IDestroyHandler
    {
        const int OutChannels = 2;
        internal static readonly List<AudioSource> Playing = new List<AudioSource>();
        static float[] buffer = new float[0];
        static readonly object[] filterArgs = new object[2];

        AudioClip clipValue;
        float volumeValue = 1f, pitchValue = 1f;
        bool loopValue, muteValue, playOnAwakeValue = true;
        [NonSerialized] bool playing, paused;
        [NonSerialized] double position;
        [NonSerialized] long startFrame;
        [NonSerialized] List<(AudioClip clip, double pos, float gain)> oneShots = new List<(AudioClip, double, float)>();

        public AudioClip clip
        {
            get => clipValue;
            set
            {
                if (ReferenceEquals(clipValue, value)) return;
                playing = paused = false;
                position = 0;
                clipValue = value;
                Unlist();
            }
        }

        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get => pitchValue; set => pitchValue = value; }
        public bool loop { get => loopValue; set => loopValue = value; }
        public bool mute { get => muteValue; set => muteValue = value; }
        public bool playOnAwake { get => playOnAwakeValue; set => playOnAwakeValue = value; }
        public bool isPlaying => !paused && (playing || oneShots.Count > 0);

        /// <summary>Playback position in seconds of the clip (0 when stopped or at the end).</summary>
        public float time
        {
            get => clipValue == null ? 0f : (float)(position / clipValue.frequency);
            set
            {
                if (clipValue != null) position = Math.Clamp(value, 0f, clipValue.length) * (double)clipValue.frequency;
            }
        }

        public void Play() => Begin(0);

        public void PlayDelayed(float delay) => Begin(Math.Max(0f, delay));

        /// <summary>Restarts from 0 if already playing, else starts from time (0 after Stop or the end).</summary>
        void Begin(float delay)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (playing && !paused) position = 0;
            playing = true;
            paused = false;
            startFrame = AudioSettings.DspFrame + (long)(delay * (double)AudioSettings.outputSampleRate);
            List();
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            _ = AudioSettings.DspFrame;
            oneShots.Add((clip, 0, volumeScale));
            List();
        }

        public void Pause()
        {
            if (playing || oneShots.Count > 0) paused = true;
        }

        public void UnPause() => paused = false;

        public void Stop()
        {
            playing = paused = false;
            position = 0;
            oneShots.Clear();
            Unlist();
        }

        void List()
        {
            if (!Playing.Contains(this)) Playing.Add(this);
        }

        void Unlist()
        {
            if (!playing && oneShots.Count == 0) Playing.Remove(this);
        }

        void IEnableHandler.OnEnabledChanged(bool enabled)
        {
            if (!enabled) Stop();
            else if (playOnAwakeValue && clipValue != null) Play();
        }

        void IDestroyHandler.OnDestroyed() => Stop();

        internal static void RenderAll(long dspFrame, int frames)
        {
            if (buffer.Length < frames * OutChannels) buffer = new float[frames * OutChannels];
            foreach (var s in Playing.ToArray()) s.Render(dspFrame, frames);
        }

        /// <summary>Advances by one DSP buffer; the clip's data (before volume, as Unity's filters see it) goes to the filters.</summary>
        void Render(long dspFrame, int frames)
        {
            if (paused || destroyed) return;
            bool filtered = false;
            foreach (var c in gameObject.components)
                filtered |= c is MonoBehaviour mb && mb.isActiveAndEnabled && Messages.Find(mb.GetType(), "OnAudioFilterRead") != null;
            var data = filtered ? buffer : null;
            if (filtered) Array.Clear(buffer, 0, frames * OutChannels);
            double rate = AudioSettings.outputSampleRate;
            if (playing && clipValue != null)
            {
                int from = (int)Math.Clamp(startFrame - dspFrame, 0, frames);
                if (!Read(clipValue, ref position, Math.Max(0f, pitchValue) * clipValue.frequency / rate, loopValue, 1f, data, from, frames))
                {
                    playing = false;
                    position = 0;
                }
            }
            for (int i = oneShots.Count - 1; i >= 0; i--)
            {
                var (c, pos, gain) = oneShots[i];
                if (Read(c, ref pos, Math.Max(0f, pitchValue) * c.frequency / rate, false, gain, data, 0, frames)) oneShots[i] = (c, pos, gain);
                else oneShots.RemoveAt(i);
            }
            if (filtered)
            {
                filterArgs[0] = frames * OutChannels == buffer.Length ? buffer : buffer[..(frames * OutChannels)];
                filterArgs[1] = OutChannels;
                foreach (var c in gameObject.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || !mb.isActiveAndEnabled) continue;
                    var m = Messages.Find(mb.GetType(), "OnAudioFilterRead");
                    try { m?.Invoke(mb, filterArgs); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
            }
            Unlist();
        }

        /// <summary>Mixes output frames [from, frames) of clip c from pos (clip frames, step per output frame) into
        /// data (2 channels; null only advances); false when a clip that does not loop has ended.</summary>
        static bool Read(AudioClip c, ref double pos, double step, bool loop, float gain, float[] data, int from, int frames)
        {
            int n = c.samples, ch = c.channels;
            if (n == 0) return false;
            if (data == null) pos += step * (frames - from);
            else
            {
                var d = c.Data;
                for (int i = from; i < frames; i++)
                {
                    if (pos >= n && !loop) return false;
                    if (pos >= n) pos %= n;
                    long k = (long)pos * ch;
                    data[2 * i] += d[k] * gain;
                    data[2 * i + 1] += d[k + (ch > 1 ? 1 : 0)] * gain;
                    pos += step;
                }
            }
            if (pos < n) return true;
            if (!loop) return false;
            pos %= n;
            return true;
        }
    }
}
