/*
 * Holds the single app-wide background music source. The constructor subscribes PlayAppBgm to the
 * Exit event, so the music starts again whenever that event fires. PlayAppBgm goes through
 * AudioManager.PlayBGM on first use and replays the cached source afterwards. LoadAppBgm releases
 * any earlier source and loads a new one.
 */
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;
using DG.Tweening;

namespace DaldeZo.VelsaTec.Common.Data
{
    public class AudioData
    {
        private TeltavikAudioSource teltavikAudioSource;
        
        public TeltavikAudioSource AppBGMAudioSource => teltavikAudioSource;

        public AudioData()
        {
            EventCenter.Instance.AddListener(EventCenter.EventType.Exit, PlayAppBgm);
        }
        
        public bool IsAppBgmPlaying()
        {
            // False before any load or play, since no source exists yet.
            return AppBGMAudioSource != null && AppBGMAudioSource.IsPlaying();
        }
        
        public void LoadAppBgm()
        {
            //加强了一下释放内存的条件，播放的时候又Load一次说明AppBgm不会被复用，或者要过很久，因此这里直接释放
            teltavikAudioSource?.Release();
            teltavikAudioSource = AudioManager.Instance.LoadAudio(DataManager.Instance.Path.AppBgmPath, 0.1f, true, false);
        }

        public void PlayAppBgm()
        {
            if (teltavikAudioSource == null)
            {
                //当音频加载未完成状态如果通过LoadAudio来播放，再次调用会报错，sourceType为Empty
                teltavikAudioSource = AudioManager.Instance.PlayBGM(DataManager.Instance.Path.AppBgmPath, 0.1f, false);
            }
            else
            {
                teltavikAudioSource.Play();
            }
        }

        public void StopAppBgm()
        {
            // Stop and Pause do nothing until a load or play has created the source.
            if (teltavikAudioSource != null)
                teltavikAudioSource.Stop();
        }

        public void PauseAppBgm()
        {
            if (teltavikAudioSource != null)
                teltavikAudioSource.Pause();
        }
        
        /// <summary>
        /// Both status getters return true in every case, so callers see system sound and music as
        /// enabled.
        /// </summary>
        public bool GetSystemSEStatus()
        {
            return true;
        }

        public bool GetSystemBGMStatus()
        {
            return true;
        }
    }
}
