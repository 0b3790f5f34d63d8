/*
 * Dial pointer that maps a BPM range onto one full turn of Handle, both to show a tempo and to
 * turn drags into new tempos.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace DaldeZo.VelsaTec
{
    public class CyclePointer : MetronomeDragPointerBase, IDragHandler
    {
        public MetronomeUICtrl MetronomeUICtrl;
        public Transform Handle;

        private float mMaxValue;
        private float mMinValue;
        private float valueOffset;
        private float onePosMoveOffset;
        public override void Init(float maxValue, float minValue)
        {
            mMaxValue = maxValue;
            mMinValue = minValue;
            valueOffset = Mathf.Abs(maxValue - minValue);
            // Value per degree: a range of 40 to 220 gives 180 / 360 = 0.5.
            onePosMoveOffset = valueOffset / 360;
        }

        public override void SetBpm(int Bpm)
        {
            float eulerZ = (Bpm - mMinValue) / onePosMoveOffset;
            // Counting back from 360 makes a higher tempo a smaller z angle; 130 in that range
            // gives 360 - 90 / 0.5 = 180 degrees.
            eulerZ = 360 - eulerZ;
            Handle.rotation = Quaternion.AngleAxis(eulerZ, Vector3.forward);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // The handle turns by the angle that the pointer's latest delta sweeps around the
            // handle's screen position.
            Vector2 Direction = RectTransformUtility.WorldToScreenPoint(eventData.pressEventCamera, Handle.position) - eventData.position;
            Vector2 DirectionBefore = Direction - eventData.delta;
            Handle.rotation *= Quaternion.FromToRotation(Direction, DirectionBefore);

            // Reverses SetBpm: z 180 gives 180 × 0.5 = 90, sent as 40 + 90 = 130.
            float curValue = (360 - Handle.eulerAngles.z) * onePosMoveOffset;
            this.MetronomeUICtrl.SetBpm((int)mMinValue + Mathf.RoundToInt(curValue));
        }
    }
}
