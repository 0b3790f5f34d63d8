/*
 * Owns a native output stream that mixes registered clip players. The stream is created with a
 * sample rate, performance and sharing modes, an audio API, a buffer size and a renderer limit. A
 * player joins through AddAudioPlayer only when its clip's frequency equals the source's.
 * PlayOneShot makes a new player per call and keeps it in a static list until a later call finds
 * it stopped and disposes it. Off Android, after a failed create or after Dispose, the members
 * skip their native calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Oboe.Clip
{
    // ReSharper disable once UnusedType.Global
    public class OboeAudioSource : IDisposable
    {
        /// <summary>
        /// Shared by every source in the process, so a PlayOneShot on any source reaps the finished
        /// one-shot players of all sources.
        /// </summary>
        static List<OboeAudioClipPlayer> oneShotPlayers = new List<OboeAudioClipPlayer>();

        public IntPtr Instance { get; private set; }

        public int PlayerCount
        {
            get
            {
                if (!Functional) return 0;
                return Wrapper.OboeAudioSource_GetRendererCount(Instance);
            }
        }

        public bool Functional { get; private set; }

        public MalfunctionCode MalfunctionCode { get; private set; }

        public string Message { get; private set; }

        public float Frequency { get; private set; }

        // ReSharper disable once UnusedMember.Global
        public OboeAudioSource(
            int sampleRate = 48000,
            PerformanceMode performanceMode = PerformanceMode.LowLatency,
            SharingMode sharingMode = SharingMode.Shared,
            AudioApi audioApi = AudioApi.Unspecified,
            int bufferSize = 384,
            int rendererLimit = 128)
        {
            // bufferSize and rendererLimit are handed to the native create call unchanged.
            if (Application.platform != RuntimePlatform.Android)
            {
                MalfunctionCode = MalfunctionCode.PlatformIsNotAndroid;
                return;
            }

            Frequency = sampleRate;

            Instance = Wrapper.OboeAudioSource_Ctor();

            // 1024-byte buffer for the native create message; it is read as a string and freed
            // before the result is checked.
            var messagePtr = Marshal.AllocCoTaskMem(1024);

            var result = Wrapper.OboeAudioSource_Create(
                Instance,
                sampleRate,
                performanceMode,
                sharingMode,
                audioApi,
                messagePtr,
                bufferSize,
                rendererLimit);

            Message = Marshal.PtrToStringAuto(messagePtr);

            Marshal.FreeCoTaskMem(messagePtr);

            if (result != 0)
            {
                MalfunctionCode = MalfunctionCode.ErrorOnCreating;
                return;
            }

            Functional = true;
        }

        // ReSharper disable once UnusedMember.Global
        public MalfunctionCode AddAudioPlayer(OboeAudioClipPlayer player)
        {
            // A disposed source also answers ErrorOnCreating, not Disposed.
            if (!Functional) return MalfunctionCode.ErrorOnCreating;

            // Exact float comparison: a 44100 Hz clip on a 48000 Hz source is refused before any
            // native call.
            if (player.Frequency != Frequency)
                return MalfunctionCode.FrequencyNotMatch;

            Wrapper.OboeAudioSource_AddRenderer(Instance, player.Instance);
            return MalfunctionCode.Functional;
        }

        // ReSharper disable once UnusedMember.Global
        public void RemoveAudioPlayer(OboeAudioClipPlayer player)
        {
            if (!Functional) return;

            Wrapper.OboeAudioSource_RemoveRenderer(Instance, player.Instance);
        }

        // ReSharper disable once UnusedMember.Global
        public void PlayOneShot(OboeAudioClip clip)
        {
            if (!Functional) return;

            // Reaping happens only here, so finished one-shot players stay allocated until the
            // next PlayOneShot call.
            oneShotPlayers.RemoveAll(p =>
            {
                if (p.Playing) return false;
                p.Dispose();
                return true;
            });

            // Starts playing at once, without looping, and is marked as a one-shot for the native
            // renderer.
            var player = new OboeAudioClipPlayer(clip, true, false, true);
            // A player the source refuses (e.g. a frequency mismatch) is never mixed, so it would
            // stay Playing and never be reaped: it is disposed at once instead.
            if (AddAudioPlayer(player) != MalfunctionCode.Functional)
            {
                player.Dispose();
                return;
            }

            oneShotPlayers.Add(player);
        }

        public double CalculateLatencyMillis()
        {
            // Returns 0 without a native call when not functional.
            return Functional ? Wrapper.OboeAudioSource_CalculateLatencyMillis(Instance) : 0;
        }

        public bool EngageLatencyTuner()
        {
            // Short-circuits to false without a native call when not functional.
            return Functional && Wrapper.OboeAudioSource_EngageLatencyTuner(Instance);
        }

        public void DisengageLatencyTuner()
        {
            if (!Functional) return;
            Wrapper.OboeAudioSource_DisengageLatencyTuner(Instance);
        }

        public void Dispose()
        {
            if (!Functional) return;

            Wrapper.OboeAudioSource_Dtor(Instance);

            MalfunctionCode = MalfunctionCode.Disposed;
            Functional = false;
        }
    }
}
