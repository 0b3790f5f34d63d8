
/*
 * Reads an evaluation's integer actionType as a PressTypeEnum and decides whether a long press
 * should start: only a PressDown judged EXCELLENT or GOOD qualifies.
 */
namespace DaldeZo.VelsaTec.MusicKit
{
    public class OnLongPressEvaluateBase
    {
        public PressTypeEnum GetPressType(HMOnEvaluationEvent data) => GetPressType(data.actionType);

        public PressTypeEnum GetPressType(int actionType)
        {
            return (PressTypeEnum)actionType;
        }


        public bool IsNeedLongPress(HMOnEvaluationEvent data)
        {
            return
                data.actionType == (int)PressTypeEnum.PressDown
                && (data.Result == HMEvaluationResult.EXCELLENT || data.Result == HMEvaluationResult.GOOD);
        }
    }
}
