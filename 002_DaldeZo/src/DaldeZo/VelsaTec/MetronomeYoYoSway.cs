/*
 * Swings a metronome needle on the Z axis between -40 and 40 degrees, with a DOTween yoyo loop
 * taking one beat per swing. Init restarts the swing from the side the needle currently leans
 * toward. Stop kills the tween and sets the needle upright.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec
{
    public class MetronomeYoYoSway : YoYoSwayBase
    {
        public Transform Line;

        private float min = -40.0f;
        private float max = 40.0f;
        private Vector3 minRotation;
        private Vector3 maxRotation;

        public override void Init(int bpm)
        {
            // Killing the running tween first keeps repeated Init calls with a new bpm from
            // stacking rotations.
            Line.DOKill();
            minRotation = new Vector3(0, 0, min);
            maxRotation = new Vector3(0, 0, max);
            Vector3 begin;
            Vector3 end;
            var line = Line.eulerAngles;
            // eulerAngles.z runs from 0 to 360, so angles above 180 are mapped to negatives (350
            // becomes -10). A needle leaning positive jumps to +40 and swings toward -40.
            if ((line.z > 180 ? line.z - 360 : line.z) > 0)
            {
                begin = maxRotation;
                end = minRotation;
            }
            else
            {
                begin = minRotation;
                end = maxRotation;
            }
            float interval = GetBeatUnitDurationTime(bpm);
            StartSwing(begin, end, interval);
        }

        public override void Stop()
        {
            Line.DOKill();
            Line.rotation = Quaternion.Euler(Vector3.zero);
        }

        private void StartSwing(Vector3 begin, Vector3 end, float interval)
        {

            Line.rotation = Quaternion.Euler(begin);
            // A loop count of -1 with Yoyo swings back and forth forever, and each leg takes
            // interval seconds.
            Line.DORotate(end, interval).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
        }


        private float GetBeatUnitDurationTime(int bpm)
        {
            // One beat in seconds, for example 120 bpm gives 0.5 seconds per swing.
            return 60f / bpm;
        }
    }
}
