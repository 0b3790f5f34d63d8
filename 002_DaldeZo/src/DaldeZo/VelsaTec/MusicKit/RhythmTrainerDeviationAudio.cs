/*
 * Loads one effect sound, named by deviationAudioName, through AudioManager at construction. Play
 * forwards a volume that defaults to 1, and Release releases the source. Changing the name field
 * later does not reload the sound.
 */
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmTrainerDeviationAudio
    {

        TeltavikAudioSource deviationAudio;
        string deviationAudioName = "Effect1";

        public RhythmTrainerDeviationAudio()
        {
            CreateDeviationAudio();
        }
        private void CreateDeviationAudio()
        {
            deviationAudio = Singleton<AudioManager>.Instance.LoadAudio(Singleton<DataManager>.Instance.Path.GetRhythmTrainerDeviationAudioPath(deviationAudioName));
        }

        public void Play(float volume =1)
        {
            deviationAudio.Play(volume);
        }

        public void Release()
        {
            deviationAudio.Release();
        }
    }
}
