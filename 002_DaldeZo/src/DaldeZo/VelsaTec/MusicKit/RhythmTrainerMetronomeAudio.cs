/*
 * Loads a strong and a weak metronome click at construction and plays one only on the first tick
 * of each beat. The strong click plays at full volume on beat 0, and the weak click plays at 0.8
 * on every other beat.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmTrainerMetronomeAudio
    {
        /// <summary>
        /// The order is fixed: index 0 is the strong click and index 1 the weak one, because Play
        /// reads metronomeAudios by these positions.
        /// </summary>
        private List<string> metronomeAudioClips;
        private List<TeltavikAudioSource> metronomeAudios;

        public RhythmTrainerMetronomeAudio()
        {
            metronomeAudioClips = new List<string> { "Click_strong", "Click_weak" };
            CreateMetronomeAudios();
        }

        public void Release()
        {
            var count = metronomeAudios.Count;
            for (int i = 0; i < count; i++)
            {
                metronomeAudios[i].Release();
            }
        }

        public void Play(HMTickReachEvent eventType)
        {
            if (eventType.TickIndexInBeat == 0)
            {
                if (eventType.BeatIndex == 0)
                {
                    metronomeAudios[0].Play(1f);
                }
                else
                {
                    metronomeAudios[1].Play(0.8f);
                }
            }
        }

        private void CreateMetronomeAudios()
        {
            var audioCount = metronomeAudioClips.Count;
            metronomeAudios = new List<TeltavikAudioSource>();

            for (int i = 0; i < audioCount; i++)
            {
                var audioPath =
                    DataManager.Instance.Path.GetRhythmTrainerMetronomePath(metronomeAudioClips[i]);

                // Every result is added, whatever LoadAudio returns, so each source keeps the same
                // index as its clip name.
                var teltavikAudio = AudioManager.Instance.LoadAudio(audioPath, 1f, false, true);
                metronomeAudios.Add(teltavikAudio);
            }
        }
    }
}
