// Stand-in of UnityEngine.Video: a video clip is a placeholder file whose text gives its length in seconds
// ("length: 3.5"); the player keeps time with the player loop and reports its end.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length { get; internal set; }
        public ulong frameCount => (ulong)(length * frameRate);
        /// <summary>
        /// Frame rate, width and height are fixed here whatever the clip; Unity reads them from the
        /// video.
        /// </summary>
        public double frameRate => 30;
        public uint width => 1920;
        public uint height => 1080;
        public string originalPath { get; internal set; }

        internal static VideoClip FromFile(string path)
        {
            var line = File.ReadLines(path).FirstOrDefault(l => l.StartsWith("length:")) ?? "length: 1";
            return new VideoClip { length = double.Parse(line.Substring(7).Trim(), CultureInfo.InvariantCulture), originalPath = path };
        }
    }

    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }

    public sealed class VideoPlayer : Behaviour, IDestroyHandler
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event EventHandler started;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;
        public event EventHandler frameDropped;

        public VideoClip clip;
        public string url { get; set; }
        public VideoSource source { get; set; }
        public bool playOnAwake = true;
        public bool isLooping { get; set; }
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public Renderer targetMaterialRenderer;
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public VideoAspectRatio aspectRatio { get; set; }
        public bool sendFrameReadyEvents { get; set; }
        public Texture texture => targetTexture;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused => isPrepared && !isPlaying;
        public bool canSetTime => true;
        public double length => clip != null ? clip.length : 0;
        public ulong frameCount => clip?.frameCount ?? 0;
        public float frameRate => 30f;
        public long frame { get => (long)(time * frameRate); set => time = value / (double)frameRate; }
        double timeValue;
        /// <summary>
        /// A seek takes effect at once and raises seekCompleted inside the setter, whereas Unity's
        /// seek completes asynchronously.
        /// </summary>
        public double time { get => timeValue; set { timeValue = Math.Max(0, Math.Min(value, length)); seekCompleted?.Invoke(this); } }
        bool preparing;
        bool hooked;

        void Hook()
        {
            if (hooked) return;
            hooked = true;
            PlayerLoop.OnFrame += Tick;
        }

        public void OnDestroyed()
        {
            PlayerLoop.OnFrame -= Tick;
            hooked = false;
        }

        public void Prepare()
        {
            if (isPrepared) return;
            if (clip == null && string.IsNullOrEmpty(url)) { errorReceived?.Invoke(this, "No clip or url"); return; }
            preparing = true;
            Hook();
        }

        public void Play()
        {
            Hook();
            if (!isPrepared) { preparing = true; playPending = true; return; }
            if (!isPlaying)
            {
                isPlaying = true;
                started?.Invoke(this);
            }
        }
        bool playPending;

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            playPending = false;
            timeValue = 0;
        }

        public void SetDirectAudioMute(ushort track, bool mute) { }
        public void SetDirectAudioVolume(ushort track, float volume) { }
        /// <summary>
        /// Audio routing is ignored here: GetTargetAudioSource always returns null, even after
        /// SetTargetAudioSource, unlike Unity, which returns the source set for that track.
        /// </summary>
        public AudioSource GetTargetAudioSource(ushort track) => null;
        public void SetTargetAudioSource(ushort track, AudioSource source) { }

        void Tick()
        {
            if (this == null || gameObject == null) return;
            if (preparing)
            {
                preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
                if (playPending) { playPending = false; Play(); }
                return;
            }
            if (!isPlaying || !isActiveAndEnabled) return;
            timeValue += Time.deltaTime * playbackSpeed;
            if (sendFrameReadyEvents) frameReady?.Invoke(this, frame);
            if (timeValue >= length)
            {
                if (isLooping) { timeValue -= length; loopPointReached?.Invoke(this); }
                else
                {
                    timeValue = length;
                    isPlaying = false;
                    loopPointReached?.Invoke(this);
                }
            }
        }
    }
}
