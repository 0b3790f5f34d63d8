/*
 * Sets a slider to the share of ticks reached: TickIndex 0 of 4 gives 0.25, and the last tick
 * gives 1.
 */
using DaldeZo.VelsaTec.Common.Manager;

namespace DaldeZo.VelsaTec.MusicKit
{
    public class RhythmTrainerBeatProgress 
    {
        public void SetBeatProgress(RhythmTraineUINoteBaseCtrl ctrl, HMTickReachEvent eventType)
        {
            ctrl.SetBeatProgressSlider((eventType.TickIndex + 1) * 1f / eventType.TickCount);
        }
    }
}
