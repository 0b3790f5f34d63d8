/*
 * Holds one rhythm clip, loaded by name from the rhythm-trainer rhythm audio path when the object
 * is built. Play passes the volume through, defaulting to 1, and Release frees the loaded source.
 */
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmTrainerRhythmAudio
    {
        private TeltavikAudioSource rhythmAudio;

        public RhythmTrainerRhythmAudio(string audioName)
        {
            CreateRhythmAudio(audioName);
        }

        private void CreateRhythmAudio(string audioName)
        {
            var audioPath =
                DataManager.Instance.Path.GetRhythmTrainerRhythmAudioPath(audioName);
            this.rhythmAudio = AudioManager.Instance.LoadAudio(audioPath, 1f, false, true);
        }

        public void Play(float volume = 1f)
        {
            this.rhythmAudio.Play(volume);
        }

        public void Release()
        {
            this.rhythmAudio.Release();
        }
    }
}
