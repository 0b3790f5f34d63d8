/*
 * Copies a Unity AudioClip's interleaved float samples into a sample buffer owned by a native clip
 * object, which the player and source types then render. The constructor creates the native handle
 * and, by default, calls Load. Load takes the clip's rate, sizes the native buffer from the clip's
 * frames and channels, and fills it chunk by chunk. Off Android no handle is created and
 * Functional stays false, so Samples, Channels and Length return zero and Load, Unload and Dispose
 * do nothing.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Oboe.Clip
{
    // ReSharper disable once UnusedType.Global
    public class OboeAudioClip : IDisposable
    {
        public IntPtr Instance { get; private set; }
        public AudioClip AudioClip { get; private set; }

        // ReSharper disable once MemberCanBePrivate.Global
        public int Samples
        {
            get
            {
                if (!Functional) return 0;
                // Counts frames, not floats: a stereo clip of 48000 frames reports 48000 here.
                return Wrapper.OboeAudioClip_GetFrames(Instance);
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public int Channels
        {
            get
            {
                if (!Functional) return 0;
                return Wrapper.OboeAudioClip_GetChannels(Instance);
            }
        }

        public float Length
        {
            get
            {
                if (!Functional) return 0f;
                // Duration in seconds; for example, 96000 frames at 48000 Hz gives 2.
                return Samples / Frequency;
            }
        }

        public bool Functional { get; private set; }
        public MalfunctionCode MalfunctionCode { get; private set; }

        /// <summary>
        /// Stays 48000 until Load copies the clip's own rate.
        /// </summary>
        public float Frequency { get; private set; } = 48000;

        // ReSharper disable once UnusedMember.Global
        public OboeAudioClip(AudioClip audioClip, bool load = true)
        {
            // MalfunctionCode keeps its default value, Functional, when construction succeeds.
            if (Application.platform != RuntimePlatform.Android)
            {
                MalfunctionCode = MalfunctionCode.PlatformIsNotAndroid;
                return;
            }

            Instance = Wrapper.OboeAudioClip_Ctor();
            Functional = true;
            AudioClip = audioClip;

            if (load) Load();
        }

        public void Load()
        {
            if (!Functional) return;

            Frequency = AudioClip.frequency;

            // Releases any earlier native buffer, as Unload does, before Alloc sizes a new one.
            Unload();

            Wrapper.OboeAudioClip_Alloc(Instance, AudioClip.samples, AudioClip.channels);
            var buffer = Wrapper.OboeAudioClip_GetBuffer(Instance);

            // Whole frames per chunk (4096 floats for 1, 2 or 4 channels, 4092 for 6), so each
            // chunk starts on the frame GetData reads from.
            var bufferSize = 4096 - 4096 % AudioClip.channels;
            var indexSize = AudioClip.samples * AudioClip.channels;

            // Copies in chunks; 96000 in 4096-float chunks gives 23 full chunks and 1792 left over.
            var numberOfCopyPerIndex = indexSize / bufferSize;
            var remain = indexSize % bufferSize;

            var clipBuffer = new float[bufferSize];
            for (var i = 0; i < numberOfCopyPerIndex; ++i)
            {
                AudioClip.GetData(clipBuffer, i * bufferSize / AudioClip.channels);
                // The native offset is in bytes, four per float. Chunk 2 of a stereo clip starts
                // at float 8192, which is frame 4096 for GetData and byte 32768 in the native
                // buffer.
                Marshal.Copy(clipBuffer, 0, new IntPtr(buffer.ToInt64() + (bufferSize * i * 4)), bufferSize);
            }

            // Copies the tail that doesn't fill a whole chunk, 1792 floats in the example above,
            // right after the last full chunk.
            clipBuffer = new float[remain];
            AudioClip.GetData(clipBuffer, numberOfCopyPerIndex * bufferSize / AudioClip.channels);
            Marshal.Copy(clipBuffer, 0, new IntPtr(buffer.ToInt64() + (numberOfCopyPerIndex * bufferSize * 4)),
                remain);
        }

        public void Unload()
        {
            if (!Functional) return;
            // Frees only the sample buffer and keeps the handle, so Load can refill it.
            Wrapper.OboeAudioClip_Free(Instance);
        }

        public void Dispose()
        {
            if (!Functional) return;

            // After this, Functional is false, so a second Dispose does nothing.
            Wrapper.OboeAudioClip_Dtor(Instance);

            MalfunctionCode = MalfunctionCode.Disposed;
            Functional = false;
        }
    }
}
