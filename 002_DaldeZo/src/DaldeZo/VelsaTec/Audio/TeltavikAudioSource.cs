/*
 * Base wrapper that the Unity and Oboe sources extend. It holds the clip data, a reference count
 * and an optional completion callback, and its virtual playback methods do nothing until a
 * subclass overrides them. Play schedules OnComplete as a one-shot timer through TimingManager.
 * Stop clears the callback, cancels that timer and rewinds to zero. Subclasses call these base
 * methods alongside their own player, and Release hands the object back to AudioManager.
 */
using DaldeZo.VelsaTec.Common.Manager;
using Oboe.Clip;

namespace DaldeZo.VelsaTec.Audio
{
    public class TeltavikAudioSource
    {
        public enum AudioSourceTypeEnum
        {
            Unity,
            Oboe,
            Native
        }
        
        public TeltavikAudioData teltavikAudioData;
        public AudioSourceTypeEnum audioSourceType;
        public int referenceCount;

        public System.Action OnComplete;
        /// <summary>
        /// -1 means no timer is pending; ClearTask only cancels ids above zero.
        /// </summary>
        private int taskId = -1;

        private bool _mute;

        public TeltavikAudioSource(TeltavikAudioData data)
        {
            teltavikAudioData = data;
            // The field starts at 0, so a freshly built source already counts as one reference.
            referenceCount += 1;
        }

        public virtual bool IsPlaying()
        {
            return false;
        }
        
        public virtual void SetTime(float time) { }

        public virtual void Play()
        {
            // A replay drops the timer of the earlier play, so completion comes once, a clip's
            // length after this one.
            ClearTask();
            if (OnComplete != null)
            {
                // The delay is always the full clip length, whatever SetTime set. For a 3.2 s
                // clip, OnComplete runs once about 3.2 s after this call.
                taskId = TimingManager.Instance.AddTimerTask(OnComplete, teltavikAudioData.audioClip.length, 1, TimerUnit.Second);
            }
        }

        public virtual void Play(float volume)
        {
            SetVolume(volume);
            Play();
        }
        
        public virtual void Pause() { }

        public virtual void Stop()
        {
            // The callback is dropped first, so a later Play schedules nothing unless OnComplete
            // is assigned again.
            OnComplete = null;
            ClearTask();
            SetTime(0);
        }
        
        public virtual void Resume() { }
        public virtual void SetVolume(float volume) { }
        public virtual void SetPitch(float pitch) { }
        
        public virtual float GetTime()
        {
            return 0;
        }

        public bool mute
        {
            get => _mute;
            set
            {
                // The subclass hook runs before _mute changes, so inside it the mute getter still
                // returns the old state and can be compared with the new one.
                SetMuteStatus(value);
                _mute = value;
            }
        }
        
        protected virtual void SetMuteStatus(bool isMute) { } 
        
        private void ClearTask()
        {
            // Ids at or below zero, including the initial -1, are treated as no pending timer.
            if (taskId > 0)
            {
                TimingManager.Instance.DeleteTimerTask(taskId);
            }
        }
        
        public float GetClipLength()
        {
            return teltavikAudioData.audioClip.length;
        }

        public void Release()
        {
            AudioManager.Instance.Release(this);
        }
    }
}
