// Stand-in of UnityEngine.AudioSettings: the audio clock. Once a frame (PlayerLoop.OnFrame) it delivers whole DSP
// buffers of outputSampleRate frames per second up to the frame's unscaled time, rendering the playing
// AudioSources buffer by buffer; dspTime is the count of frames delivered divided by outputSampleRate. Also
// UnityEngine.AudioListener, a component the game only disables.
using System;

namespace UnityEngine
{
    public static class AudioSettings
    {
        const int Rate = 48000, BufferLength = 256, NumBuffers = 4;
        static long delivered;

        static AudioSettings()
        {
            delivered = Due();
            PlayerLoop.OnFrame += Tick;
            PlayerLoop.ResetHandlers += () =>
            {
                delivered = 0;
                AudioSource.Playing.Clear();
            };
        }

        public static int outputSampleRate => Rate;
        public static double dspTime => (double)delivered / Rate;

        /// <summary>The output frame the next DSP buffer starts at.</summary>
        internal static long DspFrame => delivered;

        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
        {
            bufferLength = BufferLength;
            numBuffers = NumBuffers;
        }

        static long Due() => (long)(Time.unscaledTime * (double)Rate) / BufferLength * BufferLength;

        static void Tick()
        {
            long due = Due();
            if (AudioSource.Playing.Count == 0 || due < delivered)
            {
                delivered = Math.Max(delivered, due);
                return;
            }
            for (; delivered < due; delivered += BufferLength) AudioSource.RenderAll(delivered, BufferLength);
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
