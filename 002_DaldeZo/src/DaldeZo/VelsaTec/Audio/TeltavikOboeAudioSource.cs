/*
 * Plays a clip through the Oboe clip player instead of a Unity AudioSource. The constructor wraps
 * the clip in an OboeAudioClip and builds one player that uses the data's loop flag. Each override
 * forwards to that player, while Play and Stop also run the base completion-timer logic before or
 * after it. Pause and Resume share the player's Play call.
 */
using DaldeZo.VelsaTec.Common.Manager;
using Oboe.Clip;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DaldeZo.VelsaTec.Audio
{
    public class TeltavikOboeAudioSource : TeltavikAudioSource
    {
        private OboeAudioClip oboeClip;
        private OboeAudioClipPlayer player;
        
        /// <summary>
        /// Volume the player had just before the latest SetVolume; unmuting passes it back to
        /// SetVolume.
        /// </summary>
        private float tempVolume;
        
        public TeltavikOboeAudioSource(TeltavikAudioData data) : base(data)
        {
            audioSourceType = AudioSourceTypeEnum.Oboe;
            oboeClip = new OboeAudioClip(data.audioClip, true);
            player = new OboeAudioClipPlayer(oboeClip, false, data.isLoop, false);
        }

        public OboeAudioClipPlayer GetPlayer()
        {
            return player;
        }
        
        public override void Play()
        {
            if (player.Playing)
            {
                player.Stop();
            }

            // base.Play runs between the stop and the start, so the completion timer is
            // rescheduled from this restart.
            base.Play();
            
            player.Play();
        }

        public override void Pause()
        {
            player.Pause();
        }

        public override void Stop()
        {
            base.Stop();
            player.Stop();
        }

        public override void Resume()
        {
            // Resume reuses the player's Play without calling base.Play, so no new completion
            // timer is scheduled.
            player.Play();
        }

        public override void SetVolume(float volume)
        {
            // The old value is saved before it is overwritten. Example: at volume 0.8,
            // SetVolume(0) leaves tempVolume at 0.8, which unmuting then restores.
            tempVolume = player.Volume;
            player.Volume = volume;
        }

        public override void SetTime(float time)
        {
            player.Time = time;
        }
        
        public override float GetTime()
        {
            return player.Time;
        }

        protected override void SetMuteStatus(bool isMute)
        {
            // Mute is done through volume because the Oboe player is given no separate mute flag
            // here. mute still holds the old state: an unchanged state keeps the saved volume.
            if (isMute == mute)
            {
                return;
            }
            SetVolume(isMute ? 0 : tempVolume);
        }

        public override bool IsPlaying()
        {
            return player.Playing;
        }
    }
}
