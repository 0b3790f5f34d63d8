/*
 * Loads one audio from the given path through AudioManager at construction and exposes two
 * operations on it: Play starts that source, and Release calls Release on it.
 */
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmTrainerBackGroundAudio
    {
        TeltavikAudioSource backgroundAudio;

        public RhythmTrainerBackGroundAudio(string path)
        {
            CreateBackGroundAudio(path);
        }

        private void CreateBackGroundAudio(string path)
        {
            backgroundAudio = Singleton<AudioManager>.Instance.LoadAudio(path);
        }

        public void Play()
        {
            backgroundAudio.Play();
        }

        public void Release()
        {
            backgroundAudio.Release();
        }
    }
}
