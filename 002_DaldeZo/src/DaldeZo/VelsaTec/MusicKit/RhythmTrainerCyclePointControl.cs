/*
 * Places evaluation markers on a note UI control at a fraction of the current measure, using the
 * marker Transform that RhythmicPatternsManager returns for the result. ShowPoint takes the
 * evaluation time, while ShowMissingPoint takes a note time or a ready fraction and uses the NONE
 * marker. Each method returns the fraction it used; for example, time 0.75 in a measure of 2 gives
 * 0.375.
 */
using UnityEngine;
using DaldeZo.VelsaTec.Common.Manager;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmTrainerCyclePointControl
    {
        /// <summary>
        /// ui显示打点进度
        /// </summary>
        public float ShowPoint(RhythmTraineUINoteBaseCtrl control, float curMeasureTime, HMOnEvaluationEvent result)
        {
            float progress = result.EvaluationTime / curMeasureTime;
            Transform transform = Singleton<RhythmicPatternsManager>.Instance.GetPoint(result.Result);
            control.ShowPoint(progress, transform.gameObject, result.Result);

            return progress;
        }

        public float ShowMissingPoint(RhythmTraineUINoteBaseCtrl control, float noteReachTime, float curMeasureTime)
        {
            float progress = noteReachTime / curMeasureTime;
            Transform transform = Singleton<RhythmicPatternsManager>.Instance.GetPoint(HMEvaluationResult.NONE);
            control.ShowPoint(progress, transform.gameObject, HMEvaluationResult.NONE);

            return progress;
        }

        public float ShowMissingPoint(RhythmTraineUINoteBaseCtrl control,float progress)
        {
            Transform transform = Singleton<RhythmicPatternsManager>.Instance.GetPoint(HMEvaluationResult.NONE);
            control.ShowPoint(progress, transform.gameObject, HMEvaluationResult.NONE);

            return progress;
        }

    }
}
