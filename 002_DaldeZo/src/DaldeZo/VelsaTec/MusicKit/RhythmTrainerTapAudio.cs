/*
 * Holds one tap sound, loaded by name from the rhythm-trainer tap audio path when the object is
 * built. Play passes the volume through, defaulting to 1, and Release frees the source.
 */
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmTrainerTapAudio
    {
        private TeltavikAudioSource tapAudio;

        public RhythmTrainerTapAudio(string audioName)
        {
            CreateTapAudio(audioName);
        }

        private void CreateTapAudio(string audioName)
        {
            var audioPath = DataManager.Instance.Path.GetRhythmTrainerTapAudioPath(audioName);
            this.tapAudio = AudioManager.Instance.LoadAudio(audioPath, 1f, false, true);
        }

        public void Play(float volume = 1f)
        {
            this.tapAudio.Play(volume);
        }

        public void Release()
        {
            this.tapAudio.Release();
        }
    }
}
