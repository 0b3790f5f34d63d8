/*
 * Vertical slider pointer that maps a BPM range onto Handle's anchored y between yMin and yMax,
 * with the minimum tempo at the top.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace DaldeZo.VelsaTec
{
    public class MetronomeDragPointer : MetronomeDragPointerBase, IDragHandler
    {
        public MetronomeUICtrl MetronomeUICtrl;
        public RectTransform Handle;
        private float yMax = 215;
        private float yMin;

        private float mMaxValue;
        private float mMinValue;
        private float valueOffset;
        private float onePosMoveOffset;
        public override void Init(float maxValue, float minValue)
        {
            mMaxValue = maxValue;
            mMinValue = minValue;
            valueOffset = Mathf.Abs(maxValue - minValue);
            // Value per unit of height: a range of 40 to 255 gives 215 / 215 = 1.
            onePosMoveOffset = valueOffset / yMax;
        }

        public override void SetBpm(int Bpm)
        {
            // Tempo 100 in that range gives 215 - 60 = 155, and the maximum tempo sits at yMin.
            float posValue = yMax - (Bpm - mMinValue) / onePosMoveOffset;
            Handle.anchoredPosition = new Vector2(Handle.anchoredPosition.x, posValue);
        }

        public void OnDrag(PointerEventData eventData)
        {
            float posY = yMin;
            posY = Handle.anchoredPosition.y + eventData.delta.y;
            // The drag moves the handle only along y and is clamped to the track before the tempo
            // is read back.
            if (posY <= yMin)
            {
                posY = yMin;
            }
            else if (posY >= yMax)
            {
                posY = yMax;
            }
            Handle.anchoredPosition = new Vector2(Handle.anchoredPosition.x, posY);
            float curValue = (yMax - posY) * onePosMoveOffset;
            this.MetronomeUICtrl.SetBpm((int)mMinValue + Mathf.RoundToInt(curValue));
        }
    }
}
