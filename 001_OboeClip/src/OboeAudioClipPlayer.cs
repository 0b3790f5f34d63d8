/*
 * Controls playback of one native clip through a native renderer handle built from the clip's
 * handle. It covers play state, looping, position and volume. Position is kept natively in frames,
 * and Time converts it to seconds with the clip's frequency. Off Android or after Dispose, the
 * playback properties read as zero or false and setters and methods skip their native calls.
 * Dispose releases only the renderer and leaves the clip for its owner to dispose.
 */
using System;
using UnityEngine;

namespace Oboe.Clip
{
    // ReSharper disable once UnusedType.Global
    public class OboeAudioClipPlayer : IDisposable
    {
        public IntPtr Instance { get; private set; }
        public OboeAudioClip OboeAudioClip { get; private set; }
        public bool Functional { get; private set; }
        public MalfunctionCode MalfunctionCode { get; private set; }

        public bool Looping
        {
            get
            {
                if (!Functional) return false;
                return Wrapper.OboeAudioClipRenderer_GetLooping(Instance);
            }
            set
            {
                if (!Functional) return;
                Wrapper.OboeAudioClipRenderer_SetLooping(Instance, value);
            }
        }

        public bool Playing
        {
            get
            {
                if (!Functional) return false;
                return Wrapper.OboeAudioClipRenderer_GetRendering(Instance);
            }
            set
            {
                if (!Functional) return;
                Wrapper.OboeAudioClipRenderer_SetRendering(Instance, value);
            }
        }

        public int CurrentSample
        {
            get
            {
                if (!Functional) return 0;
                // Position in frames of the clip, not in floats.
                return Wrapper.OboeAudioClipRenderer_GetCurrentFrame(Instance);
            }
            set
            {
                if (!Functional) return;
                Wrapper.OboeAudioClipRenderer_SetCurrentFrame(Instance, value);
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public float Frequency => OboeAudioClip != null ? OboeAudioClip.Frequency : 0;

        public float Time
        {
            get
            {
                if (!Functional) return 0;
                // Example: frame 24000 of a 48000 Hz clip gives 0.5 seconds.
                return CurrentSample / OboeAudioClip.Frequency;
            }
            set
            {
                if (!Functional) return;
                // The cast truncates toward zero: 1.25 s at 48000 Hz gives frame 60000, and any
                // time shorter than one frame gives 0.
                CurrentSample = (int) (value * OboeAudioClip.Frequency);
            }
        }

        public float Volume
        {
            get
            {
                if (!Functional) return 0;
                return Wrapper.OboeAudioClipRenderer_GetVolume(Instance);
            }
            set
            {
                if (!Functional) return;
                Wrapper.OboeAudioClipRenderer_SetVolume(Instance, value);
            }
        }

        // ReSharper disable once UnusedMember.Global
        public OboeAudioClipPlayer(OboeAudioClip oboeAudioClip, bool playing = false, bool looping = false, bool oneShot = false)
        {
            // The flags go straight to the native renderer; PlayOneShot passes playing and oneShot
            // as true.
            if (Application.platform != RuntimePlatform.Android)
            {
                MalfunctionCode = MalfunctionCode.PlatformIsNotAndroid;
                return;
            }

            OboeAudioClip = oboeAudioClip;
            Instance = Wrapper.OboeAudioClipRenderer_Ctor(oboeAudioClip.Instance,
                playing, looping, oneShot);
            Functional = true;
        }

        // ReSharper disable once UnusedMember.Global
        public void Play()
        {
            if (!Functional) return;
            // Resumes from the current frame; only Stop rewinds.
            Playing = true;
        }

        // ReSharper disable once UnusedMember.Global
        public void Pause()
        {
            if (!Functional) return;
            Playing = false;
        }

        // ReSharper disable once UnusedMember.Global
        public void Stop()
        {
            if (!Functional) return;
            Playing = false;
            // Rewinds after stopping, so the next Play starts from frame 0.
            CurrentSample = 0;
        }

        public void Dispose()
        {
            if (!Functional) return;

            Wrapper.OboeAudioClipRenderer_Dtor(Instance);

            // With the clip dropped, Frequency reports 0, so a disposed player no longer matches a
            // source's frequency.
            OboeAudioClip = null;
            MalfunctionCode = MalfunctionCode.Disposed;
            Functional = false;
        }
    }
}
