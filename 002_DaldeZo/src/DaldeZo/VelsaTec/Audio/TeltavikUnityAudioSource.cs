/*
 * Adapts a Unity AudioSource to the shared source interface. Init points the given AudioSource at
 * the data's clip and loop flag and turns off play-on-awake. Being public, Init can run again to
 * attach another AudioSource to the same wrapper. The overrides map one to one onto AudioSource
 * members, with Play and Stop also running the base completion timer.
 */
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;

namespace DaldeZo.VelsaTec.Audio
{
    public class TeltavikUnityAudioSource : TeltavikAudioSource
    {
        private AudioSource player;

        public TeltavikUnityAudioSource(TeltavikAudioData data, AudioSource source) : base(data)
        { 
           Init(data, source);
        }

        public void Init(TeltavikAudioData data, AudioSource source)
        {
            // Init sets only the type and the AudioSource side; teltavikAudioData keeps what the
            // constructor received.
            audioSourceType = AudioSourceTypeEnum.Unity;
            player = source;
            player.playOnAwake = false; //停止后再次播放会因为这个设置为true而自动播放
            player.clip = data.audioClip;
            player.loop = data.isLoop;
        }

        public AudioSource GetPlayer()
        {
            return player;
        }

        public override void Play()
        {
            base.Play();
            
            // base.Play goes first, so the timer is already scheduled when playback starts.
            player.Play();
        }

        public override void Pause()
        {
            player.Pause();
        }

        public override void Resume()
        {
            player.UnPause();
        }
        
        public override void Stop()
        {
            base.Stop();

            player.Stop();
        }

        public override void SetVolume(float volume)
        {
            player.volume = volume;
        }

        public override void SetPitch(float pitch)
        {
            player.pitch = pitch;
        }

        public override float GetTime()
        {
            return player.time;
        }

        public override void SetTime(float time)
        {
            player.time = time;
        }

        protected override void SetMuteStatus(bool isMute)
        {
            player.mute = isMute;
        }

        public override bool IsPlaying()
        {
            // A destroyed or never-set AudioSource compares equal to null in Unity, so it reports
            // not playing instead of throwing.
            if (player == null)
            {
                return false;
            }
            return player.isPlaying;
        }
    }
}
