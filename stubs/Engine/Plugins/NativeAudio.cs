// Stand-in of the E7 Native Audio plug-in (Android's native audio tracks): a loaded pointer holds its clip and a
// native source plays it on an AudioSource of a hidden object.
using UnityEngine;

namespace E7.Native
{
    public static class NativeAudio
    {
        public class InitializationOptions
        {
            public int androidAudioTrackCount = 3;
            public int androidMinimumBufferSize = -1;
            public bool preserveOnMinimize;
        }

        public class LoadOptions
        {
            public enum ResamplingQuality { SINC_BEST_QUALITY, SINC_MEDIUM_QUALITY, SINC_FASTEST, ZERO_ORDER_HOLD, LINEAR }
            public ResamplingQuality resamplingQuality = ResamplingQuality.SINC_FASTEST;
        }

        public static bool Initialized { get; private set; }

        public static void Initialize(InitializationOptions options) => Initialized = true;

        public static NativeAudioPointer Load(AudioClip clip, LoadOptions options = null) => new NativeAudioPointer(clip);
    }

    public class NativeAudioPointer
    {
        public AudioClip Clip { get; }
        public NativeAudioPointer(AudioClip clip) { Clip = clip; }
        public float Length => Clip != null ? Clip.length : 0f;
    }

    public struct NativeSource
    {
        public void Play(NativeAudioPointer pointer)
        {
            if (pointer?.Clip == null) return;
            var go = new GameObject("NativeSource");
            var source = go.AddComponent<AudioSource>();
            source.PlayOneShot(pointer.Clip);
            Object.Destroy(go, pointer.Length + 0.1f);
        }
    }
}
