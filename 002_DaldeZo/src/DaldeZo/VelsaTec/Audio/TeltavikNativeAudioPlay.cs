/*
 * Playback backend built on the NativeAudio library. Play and PlayOneShot both go to a private
 * Play, which plays a NativeAudioData pair (a loaded audio pointer and a native source) whenever
 * GetAudio yields one. InitNativeAudio initializes the library with the stored Android track count
 * and minimum buffer size, turns off preserveOnMinimize, and keeps load options that use the
 * chosen resampling quality.
 */
using E7.Native;
using DaldeZo.VelsaTec.Logs;

namespace DaldeZo.VelsaTec.Audio
{
    public class TeltavikNativeAudioPlay : AudioPlayBase
    {
        NativeAudio.LoadOptions loadOptions;

        int trackCount = 3;
        int buffSize = 256;

        NativeAudio.LoadOptions.ResamplingQuality resamplingQuality = NativeAudio.LoadOptions.ResamplingQuality.SINC_FASTEST;

        public TeltavikNativeAudioPlay(TeltavikAudioData[] datas) : base(datas)
        {
        }

        public override void Play(TeltavikAudioData data)
        {
            Play(data, false);
        }

        public override void PlayOneShot(TeltavikAudioData data)
        {
            Play(data, true);
        }

        private void InitNativeAudio()
        {
            NativeAudio.Initialize(new NativeAudio.InitializationOptions()
            {
                androidAudioTrackCount = trackCount,
                androidMinimumBufferSize = buffSize,
                preserveOnMinimize = false,
            });

            loadOptions = new NativeAudio.LoadOptions();
            loadOptions.resamplingQuality = resamplingQuality;
        }

        private void Play(TeltavikAudioData data, bool isOneShot)
        {
            var nativeAudioData = GetAudio(data);
            if (nativeAudioData != null)
            {
                nativeAudioData.Play();
            }
        }

        private NativeAudioData GetAudio(TeltavikAudioData data)
        {
            return null;
        }

        /// <summary>
        /// Pairs a loaded NativeAudioPointer with the NativeSource that plays it; Play needs both
        /// set.
        /// </summary>
        public class NativeAudioData
        {
            public NativeAudioPointer pointer;
            public NativeSource source;

            public void Play()
            {
                source.Play(pointer);
            }
        }
    }
}
