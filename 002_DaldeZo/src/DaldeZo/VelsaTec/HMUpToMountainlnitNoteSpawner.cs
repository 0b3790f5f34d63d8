/*
 * After the base spawner's update, plays the feedbacks once per upcoming note, as soon as the
 * current time enters a window before that note's reach time. The window length is Ratio times the
 * note's duration, and each feedback's duration is set to the time left until the reach time. For
 * example, a duration of 1.0 with Ratio 0.5 and a reach time of 10 opens the window at 9.5; a
 * first check at 9.6 gives a duration of 0.4.
 */
using UnityEngine;
using System;
using DaldeZo.VelsaTec.MusicKit;
using Spine.Unity;
using MoreMountains.Feedbacks;

namespace DaldeZo.VelsaTec
{
    public class HMUpToMountainlnitNoteSpawner : HMNoteSpawner
    {
        public SkeletonAnimation SkeletonAnimation;
        public MMFeedbacks MMFeedbacks;
        [Range(0.1f,1f)]
        public float Ratio= 0.5f;


        private float oldNextReachTime = 0;
        protected override void Update()
        {
            base.Update();
            // Comparing with oldNextReachTime lets each reach time fire at most once.
            if (isActive && oldNextReachTime != nextReachTime && this.reachNoteIndex < this.noteList.Count)
            {
                HMNoteInfo noteInfo = this.noteList[this.reachNoteIndex];
                //当隔音的时候不变化
                float windowLength = noteInfo.NoteDurationTime * Ratio;
                float startTime = this.nextReachTime - windowLength;
                if (startTime <= this.currentTime)
                {                
                    // Recorded before the rest check, so a rest note also uses up its reach time
                    // and is not checked again every frame.
                    oldNextReachTime = nextReachTime;
                    if (noteInfo.Note.IsRest)
                        return;
                    float time = windowLength - (this.currentTime - startTime);
                    for (int i = 0; i < MMFeedbacks.Feedbacks.Count; i++)
                    {
                        MMFeedbacks.Feedbacks[i].FeedbackDuration = time;
                    }
                    
                    MMFeedbacks.PlayFeedbacks();
                }
            }
        }
    }
}
