/*
 * Turns a PressDown evaluation into a long-press request on the both-hands note controller,
 * converting times into fractions of the current measure; EndLongPress ends it for one hand. Both
 * calls do nothing when no controller was supplied.
 */
using DaldeZo.VelsaTec.UI;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class DoubleHandLongPressEvaluate : OnLongPressEvaluateBase
    {
        private RhythmTrainerBothHandsUINoteCtrl ctrl;

        public DoubleHandLongPressEvaluate(RhythmTrainerBothHandsUINoteCtrl handCtrl)
        {
            ctrl = handCtrl;
        }

        public void OnLongPressDown(HMOnEvaluationEvent data, RhythmTrainerBothHandsUINoteCtrl.Hand hand,
            float curMeasureTime, int curIndex)
        {
            if (ctrl == null)
            {
                return;
            }

            var posTime = data.NoteInfo.NotePositionInMeasure + data.TimeGap;
            float normalizePosTime = posTime / curMeasureTime;
            normalizePosTime = normalizePosTime >= 0 ? normalizePosTime : 0f;
            var touchTime = data.NoteInfo.NoteDurationTime * 0.95f;
            var curTouchDurTime = (data.NoteInfo.NoteDurationTime - data.TimeGap) *
                                  0.95f; // func里迟到已经减少了timegap时间，这里要区分开来
            // The start gets TimeGap added and the length loses TimeGap again, so the end stays at
            // the written note end: position 1.0, gap 0.1, duration 1.0 and measure 4 give start
            // 0.275 and end 0.4875, which is (1.0 + 0.95) / 4.
            float normalizeLongEndTime = normalizePosTime + 
                                         (touchTime / curMeasureTime - data.TimeGap / curMeasureTime);
            ctrl.StartLongPress(normalizePosTime, normalizeLongEndTime, curTouchDurTime,
                data.NoteInfo.MeasureIndex, hand);
        }

        public void EndLongPress(RhythmTrainerBothHandsUINoteCtrl.Hand hand)
        {
            if (ctrl == null)
            {
                return;
            }

            ctrl.EndLongPress(hand);
        }
    }
}
