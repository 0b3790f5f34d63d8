/*
 * Mouth and face reactions for a rhythm game. Start begins the game through the base class. While
 * enabled, each evaluation result sets a face animation on track 1 of the Hak skeleton. Game end
 * runs a timed sequence and only then the base end logic.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DaldeZo.VelsaTec.MusicKit;
using DG.Tweening;
using Spine;
using Spine.Unity;
using MoreMountains.Feedbacks;
using UnityEngine.Playables;

namespace DaldeZo.VelsaTec
{
    public class UpToMountainlnitGamePlay : HMBaseGamePlay, HMEventListener<HMOnEvaluationEvent>
    {
        public SkeletonAnimation HakSkeletonAnimation;
        public SkeletonAnimation TrolleySkeletonAnimation;
        public UpToMountainInitSpine.HMSpineAnimInfo SpineAnimInfo;
        public MMFeedbacks MMFeedbacks;
        public PlayableDirector TimeLine;
        void Start()
        {
            Init();
        }
        private void OnEnable()
        {
            EventRegister.HMEventStartListening<HMOnEvaluationEvent>(this);
        }

        private void OnDisable()
        {
            EventRegister.HMEventStopListening<HMOnEvaluationEvent>(this);
        }
        void Init()
        {
            StartGame();
        }

        /// <summary>
        /// Delays the base end handling until the sequence in PlayAnim has finished.
        /// </summary>
        protected override void OnGameEnd()
        {
            StartCoroutine(PlayAnim());
        }

        /// <summary>
        /// Plays the end animation and feedbacks, waits 1.6 seconds, switches both skeletons on
        /// track 1, waits 2.4 seconds, stops the timeline, and then runs the base end logic about 4
        /// seconds after the game ended.
        /// </summary>
        IEnumerator PlayAnim() {
            HakSkeletonAnimation.AnimationState.SetAnimation(SpineAnimInfo.index, SpineAnimInfo.AnimName, SpineAnimInfo.loop);
            if(MMFeedbacks != null)
                MMFeedbacks.PlayFeedbacks();
            yield return new WaitForSeconds(1.6f);
            // Track 1 also holds the face reactions, so this replaces the last one, and any later
            // evaluation event would replace it in turn.
            HakSkeletonAnimation.AnimationState.SetAnimation(1, "BodyMotion/Front_Happy", true);
            TrolleySkeletonAnimation.AnimationState.SetAnimation(1, "Wheel/WheelStop", true);
            yield return new WaitForSeconds(2.4f);
            if(TimeLine!=null)
                TimeLine.Stop();
            base.OnGameEnd();
        }

        public void OnHMEvent(HMOnEvaluationEvent eventType)
        {
            HMNoteInfo noteInfo = eventType.NoteInfo;
            string animName = string.Empty;
            // Results other than the three listed leave animName empty and keep the current
            // animation.
            switch (noteInfo.Result)
            {
                case HMEvaluationResult.EXCELLENT:
                    animName = "FaceMotion/Happy";
                    break;
                case HMEvaluationResult.GOOD:
                    animName = "FaceMotion/Normal";
                    break;
                case HMEvaluationResult.MISS:
                    animName = "FaceMotion/Regret";
                    break;
            }

            if (!string.IsNullOrEmpty(animName))
            {
                this.HakSkeletonAnimation.AnimationState.SetAnimation(1, animName, true);
            }
        }
    }
}
