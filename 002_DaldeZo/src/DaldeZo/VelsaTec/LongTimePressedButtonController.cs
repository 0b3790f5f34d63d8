using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DaldeZo.VelsaTec.UI
{
    /// <summary>
    /// Sits beside a Button. Once the pointer has been held down for longPressTime seconds,
    /// onLongPress fires every frame until release, and longPressTriggered turns true. The flag
    /// stays set after release, so the Button's click that follows a hold can be told apart from a
    /// tap; whoever handles that click clears it.
    /// </summary>
    public class LongTimePressedButtonController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public float longPressTime = 0.5f;
        public UnityEvent onLongPress = new UnityEvent();
        [System.NonSerialized]
        public bool longPressTriggered;

        private bool isPointerDown;
        private float pressedTime;

        public void OnPointerDown(PointerEventData eventData)
        {
            isPointerDown = true;
            pressedTime = 0;
            longPressTriggered = false;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isPointerDown = false;
        }

        private void OnDisable()
        {
            isPointerDown = false;
        }

        private void Update()
        {
            if (!isPointerDown)
                return;
            pressedTime += Time.unscaledDeltaTime;
            if (pressedTime >= longPressTime)
            {
                longPressTriggered = true;
                onLongPress.Invoke();
            }
        }
    }
}
