/*
 * Plays a count-in of clicks, a strong one first and weak ones after, at fixed intervals measured
 * on the shared HMTimer. The constructor loads the two clips and hooks OnUpdate into GameLoop's
 * update. Init builds the schedule and starts the timer if needed, and StartCountDown records the
 * start time and arms OnUpdate. OnUpdate plays due clicks and disarms itself after the last one,
 * while Release unhooks OnUpdate and releases the clips.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.Common.Manager;
using MEC;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmTrainerCountDownAudio
    {
        /// <summary>
        /// Index 0 is the strong click and index 1 the weak one; countDownAudios follows the same
        /// order.
        /// </summary>
        List<string> countDownAudioClips;
        List<TeltavikAudioSource> countDownAudios;
        float tempFloat = 0;
        int count = 0;
        float step = 0;
        private int _time;
        private int time
        {
            get => _time;
            set
            {
                _time = value;
            }
        }

        private float _progress;
        private float progress
        {
            get => _progress;
            set
            {
                _progress = value;
            }
        }

        float[] audioTime;
        bool IsRunning = false;
        int startIndex = 0;

        public RhythmTrainerCountDownAudio()
        {
            countDownAudioClips = new List<string>();
            countDownAudioClips.Add("Click_strong");
            countDownAudioClips.Add("Click_weak");
            CreateCountDownAudios();
            GameLoop loop = MonoSingleton<GameLoop>.Instance;
            loop.updateAct += OnUpdate;
        }

        /// <summary>
        /// 创建节拍器引导声音
        /// </summary>
        private void CreateCountDownAudios()
        {
            int count = countDownAudioClips.Count;
            countDownAudios = new List<TeltavikAudioSource>();
            for (int i = 0; i < count; i++)
            {
                string path = Singleton<DataManager>.Instance.Path.GetRhythmTrainerMetronomePath(countDownAudioClips[i]);
                countDownAudios.Add(Singleton<AudioManager>.Instance.LoadAudio(path));
            }
        }

        CoroutineHandle handle;
        float beginTime;

        /// <summary>
        /// 倒计时
        /// </summary>
        /// <param name="seconds">倒计时长</param>
        /// <param name="interval">播放间隔</param>
        public void Init(int seconds, float interval=1, bool autoBegin = false)
        {
            step = interval;
            count = seconds;
            time = count;
            tempFloat = 1 / (float)count;
            progress = 1;

            // Example: seconds 4 with interval 0.5 gives click times 0, 0.5, 1 and 1.5 after
            // StartCountDown. So seconds is a click count, equal to a duration only when interval
            // is 1.
            audioTime = new float[count];
            for (int i = 0; i < count; i++)
            {
                audioTime[i] = interval * i;
            }

            // A timer that is already running is left alone, because beginTime makes every click
            // time relative to it.
            if (!Singleton<HMTimer>.Instance.IsRunning)
            {
                Singleton<HMTimer>.Instance.Reset();
                Singleton<HMTimer>.Instance.Start();
            }

            if (autoBegin)
                StartCountDown();
        }

        void OnUpdate()
        {
            if (!IsRunning)
                return ;

            // Searches from the latest due click downward but plays only the earliest unplayed one
            // per frame and advances startIndex by one, so a late frame spreads overdue clicks
            // across following frames.
            int i = count-1;
            // Example, with the schedule above, startIndex 0 and 1.1 s elapsed: the search stops
            // at i 2, the first due index from the top. i then becomes startIndex 0, so the strong
            // click plays and startIndex becomes 1.
            for (; i>=startIndex;i--)
            {
                float time = audioTime[i];
                if (Singleton<HMTimer>.Instance.ElapsedSeconds - beginTime >= time)
                {
                    i = startIndex++;
                    if (i==0)
                    {
                        countDownAudios[0].Play();
                        break;
                    }
                    else
                    {
                        countDownAudios[1].Play(0.8f);
                        break;
                    }
                }
            }
            // With count 0 the schedule is empty and the countdown ends on the first update.
            if (startIndex >= count)// 播放停止
            {
                IsRunning = false;
            }

        }

        /// <summary>
        /// 开始倒计时
        /// </summary>
        public void StartCountDown()
        {
            beginTime = Singleton<HMTimer>.Instance.ElapsedSeconds;
            startIndex = 0;
            IsRunning = true;
        }

        /// <summary>
        /// 播放倒计时声音
        /// </summary>
        IEnumerator<float> CountDown()
        {

            // Coroutine form of the same count-in for MEC Timing. It plays each click, then waits
            // step seconds, then lowers progress by 1/count and time by one, and ends both at
            // zero.
            for (int i = 0; i < count; i++)
            {
                if(i==0)
                {
                    countDownAudios[0].Play();
                }
                else
                {
                    countDownAudios[1].Play(0.8f);
                }
                yield return Timing.WaitForSeconds(step);

                progress -= tempFloat;
                time -= 1;
            }

            time = 0;
            progress = 0;
        }

        public void Release()
        {
            GameLoop loop = MonoSingleton<GameLoop>.Instance;
            loop.updateAct -= OnUpdate;

            // Uses the clip-name count, which matches countDownAudios because both are built from
            // the same list.
            int _count = countDownAudioClips.Count;
            
            for(int i=0;i< _count; i++)
            {
                countDownAudios[i].Release();
            }
        }
    }
}
