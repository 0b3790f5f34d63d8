
/*
 * Turns a long-press evaluation into progress fractions of the current measure and passes them to
 * a note control. Start progress is the evaluation time divided by the measure length, clamped at
 * 0. Hold and remaining times are scaled to 95% of the note's duration. Both calls do nothing
 * without a control.
 */
namespace DaldeZo.VelsaTec.MusicKit
{
    public class SingleHandLongPressEvaluate : OnLongPressEvaluateBase
    {
        private RhythmTraineUINoteBaseCtrl ctrl;

        public SingleHandLongPressEvaluate(RhythmTraineUINoteBaseCtrl handCtrl)
        {
            ctrl = handCtrl;
        }

        public void OnLongPressDown(HMOnEvaluationEvent data, float curMeasureTime, int curIndex)
        {
            if (ctrl == null)
            {
                return;
            }

            // With a 2 s measure, evaluation at 0.5 s, a 1 s note and a 0.1 s gap: start 0.25, end
            // 0.25 + 0.475 - 0.05 = 0.675, remaining 0.855 s.
            float startProgress = data.EvaluationTime / curMeasureTime;
            startProgress = startProgress >= 0f ? startProgress : 0f;
            float holdTime = data.NoteInfo.NoteDurationTime * 0.95f;
            float remainTime = (data.NoteInfo.NoteDurationTime - data.TimeGap) * 0.95f;
            float endProgress = startProgress + (holdTime / curMeasureTime - data.TimeGap / curMeasureTime);
            ctrl.StartLongPress(startProgress, endProgress, remainTime);
        }

        public void OnLongPressUp()
        {
            if (ctrl == null)
            {
                return;
            }

            ctrl.EndLongPress();
        }
    }
}
