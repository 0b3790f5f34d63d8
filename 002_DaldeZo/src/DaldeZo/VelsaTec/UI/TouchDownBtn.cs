/*
 * Turns pointer down and up on a UI Image into tap and long-press events. OnPointerDown starts
 * timing, and Update counts frame time while the pointer is held. Once that time reaches
 * LongPressDecideTime, it fires LongPressEventStart once and LongPressEvent once, or every frame
 * if IsUpdateTriggerLongPressCallBack is set. OnPointerUp always fires OnPointerUpEvent, then
 * either LongPressEventEnd or OnPointerUpEvent_NotLongPress, and resets all state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace DaldeZo.VelsaTec.UI
{
    /// <summary>
    /// The Image is a Graphic that receives UI raycasts, which the pointer handlers need.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class TouchDownBtn : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public UnityEvent OnPointerDownEvent;
        public UnityEvent OnPointerUpEvent;
        public UnityEvent OnPointerUpEvent_NotLongPress;
        public UnityEvent LongPressEvent;
        public UnityEvent LongPressEventStart;
        public UnityEvent LongPressEventEnd;
        public bool IsUpdateTriggerLongPressCallBack = false;

        public float LongPressDecideTime = 0.2f; // pointer down 多少秒以上判定为长按
        bool isTriggered = false;
        bool isLongPress = false;
        bool isDown = false;
        float timer;

        private void Update()
        {
            if (isDown)
            {
                timer += Time.deltaTime;
                // Example: with 0.2 s at 60 frames per second, the long press starts on about the
                // twelfth frame held.
                if (timer >= LongPressDecideTime)
                {
                    if (!isTriggered || IsUpdateTriggerLongPressCallBack)
                    {
                        if (!isTriggered)
                        {
                            LongPressEventStart?.Invoke();
                        }
                        LongPressEvent?.Invoke();
                        isLongPress = true;
                        isTriggered = true;
                    }
                }
            }
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            isDown = true;
            OnPointerDownEvent?.Invoke();
        }
        public void OnPointerUp(PointerEventData eventData)
        {
            OnPointerUpEvent?.Invoke();
            if (isLongPress)
            {
                LongPressEventEnd?.Invoke();
            }
            else
            {
                OnPointerUpEvent_NotLongPress?.Invoke();
            }
            timer = 0;
            isDown = false;
            isLongPress = false;
            isTriggered = false;
        }
    }
}
