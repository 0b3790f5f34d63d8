/*
 * Plays the rhythm trainer's result animation on a SkeletonGraphic, picking the Spine animation
 * from the evaluation result.
 */
using DaldeZo.VelsaTec.Common.Manager;
using UnityEngine;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.UI;
using Spine;
using Spine.Unity;

namespace DaldeZo.VelsaTec.Common.Data
{
    public class SpineData
    {
        public void PlayRhythmTrainerResultSpine(SkeletonGraphic spine, HMEvaluationResult result)
        {
            switch (result)
            {
                case HMEvaluationResult.EXCELLENT:
                    // Each case uses track 0 with loop false, so the animation plays once and
                    // replaces whatever track 0 was playing.
                    spine.AnimationState.SetAnimation(0, "TraineeClothes/ScorePlaying/Boom", false);
                    break;
                case HMEvaluationResult.GOOD:
                    spine.AnimationState.SetAnimation(0, "TraineeClothes/ScorePlaying/Happy", false);
                    break;
                // NONE and MISS share the Fair animation. A result with no case leaves the spine
                // unchanged.
                case HMEvaluationResult.NONE:
                    spine.AnimationState.SetAnimation(0, "TraineeClothes/ScorePlaying/Fair", false);
                    break;
                case HMEvaluationResult.MISS:
                    spine.AnimationState.SetAnimation(0, "TraineeClothes/ScorePlaying/Fair", false);
                    break;
            }
        }
    }
}
