/*
 * Passes a progress fraction to the UI control, either given directly or as curIndex over
 * maxCount: 3 over 4 gives 0.75, and maxCount 0 gives infinity or NaN.
 */
namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmTrainerMeasureProgress
    {
        public void SetProgress(RhythmTraineUINoteBaseCtrl uiControl, float curIndex, float maxCount)
        {
            float progress = curIndex / maxCount;
            SetProgress(uiControl, progress);
        }
        public void SetProgress(RhythmTraineUINoteBaseCtrl uiControl, float progress)
        {
            uiControl.SetProgress(progress);
        }

    }
}
