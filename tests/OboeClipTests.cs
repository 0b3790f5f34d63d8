/*
 * Tests the Oboe clip wrapper: clips built from generated AudioClips, a 48000 Hz source that
 * players are added to and removed from, one-shots, a six-channel copy and the recorder. Mixing
 * runs in real time, so the tests sleep on the thread and check times within wide ranges.
 */
using System;
using System.Reflection;
using System.Threading;
using Oboe.Clip;
using UnityEngine;
using Xunit;

namespace DaldeZo.Tests
{
    /// <summary>L1 and L2: the library over the native stand-in, which mixes in real time.</summary>
    public class OboeClipTests
    {
        /// <summary>
        /// Builds an interleaved stereo sine wave with the same sample in both channels and a peak
        /// of 0.5. One second at 48000 gives 48000 frames and 96000 floats.
        /// </summary>
        static AudioClip Tone(float seconds, int rate = 48000)
        {
            int frames = (int)(seconds * rate);
            var data = new float[frames * 2];
            for (int i = 0; i < frames; i++) data[2 * i] = data[2 * i + 1] = MathF.Sin(i * 0.05f) * 0.5f;
            var clip = AudioClip.Create("tone", frames, 2, rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        /// <summary>
        /// Every source uses 48000 Hz and a 384-frame buffer, which the latency check turns into
        /// 384 × 1000 / 48000 = 8 ms.
        /// </summary>
        static OboeAudioSource Source() => new OboeAudioSource(48000, PerformanceMode.LowLatency, SharingMode.Shared, AudioApi.AAudio, 384, 128);

        [Fact]
        public void PlaysPausesSeeksAndLoopsAClip()
        {
            using var clip = new OboeAudioClip(Tone(1f));
            using var source = Source();
            using var player = new OboeAudioClipPlayer(clip);
            Assert.True(clip.Functional);
            Assert.Equal(48000, clip.Samples);
            Assert.Equal(MalfunctionCode.Functional, source.AddAudioPlayer(player));
            Assert.Equal(1, source.PlayerCount);
            Assert.Equal(384 * 1000.0 / 48000, source.CalculateLatencyMillis(), 3);

            player.Play();
            Thread.Sleep(200);
            // 200 ms of real time, checked with a wide margin for scheduling.
            Assert.InRange(player.Time, 0.05f, 0.6f);
            player.Pause();
            float paused = player.Time;
            Thread.Sleep(100);
            Assert.Equal(paused, player.Time);

            // Starting at 0.95 s in a one-second clip, 250 ms runs past the end. A clip that is
            // not looping stops and rewinds to 0.
            player.Time = 0.95f;
            player.Play();
            Thread.Sleep(250);
            Assert.False(player.Playing);
            Assert.Equal(0f, player.Time);

            player.Looping = true;
            player.Time = 0.95f;
            player.Play();
            Thread.Sleep(250);
            Assert.True(player.Playing);
            // With looping on, playback wraps past the end to the start of the clip.
            Assert.InRange(player.Time, 0f, 0.5f);

            source.RemoveAudioPlayer(player);
            Assert.Equal(0, source.PlayerCount);
        }

        [Fact]
        public void OneShotLeavesWhenDoneAndOtherRatesAreRefused()
        {
            using var source = Source();
            using var shortClip = new OboeAudioClip(Tone(0.1f));
            source.PlayOneShot(shortClip);
            Assert.Equal(1, source.PlayerCount);
            Thread.Sleep(300);
            // The 0.1 s one-shot is counted as a player while it plays and is removed once it
            // finishes.
            Assert.Equal(0, source.PlayerCount);

            using var other = new OboeAudioClip(Tone(0.1f, 44100));
            using var player = new OboeAudioClipPlayer(other);
            // A 44100 Hz clip does not match the source rate and is refused.
            Assert.Equal(MalfunctionCode.FrequencyNotMatch, source.AddAudioPlayer(player));

            // a refused one-shot is not kept (it would never finish), so the next one-shot is the only one held
            var held = (System.Collections.IList)typeof(OboeAudioSource).GetField("oneShotPlayers", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            source.PlayOneShot(other);
            source.PlayOneShot(shortClip);
            Assert.Equal(1, held.Count);
        }

        [Fact]
        public void ASixChannelClipIsCopiedWhole()
        {
            var data = new float[2000 * 6];
            for (int i = 0; i < data.Length; i++) data[i] = i / (float)data.Length;
            var six = AudioClip.Create("six", 2000, 6, 48000, false);
            six.SetData(data, 0);
            using var clip = new OboeAudioClip(six);
            var copied = new float[data.Length];
            // Copies the native buffer back through its pointer. The ramp values are all
            // different, so any reordering or a missing channel makes the arrays unequal.
            System.Runtime.InteropServices.Marshal.Copy(Wrapper.OboeAudioClip_GetBuffer(clip.Instance), copied, 0, copied.Length);
            Assert.Equal(data, copied);
        }

        [Fact]
        public void RecorderReadsSamplesAndReportsChannels()
        {
            using var recorder = new OboeAudioRecorder();
            Assert.True(recorder.Functional);
            Assert.Equal(1, recorder.ChannelCount);
            Thread.Sleep(120);
            var buffer = new float[4800];
            // Read returns the number of samples read; the sleep beforehand lets input accumulate.
            Assert.True(recorder.Read(buffer) > 0);
        }
    }
}
