/*
 * Keeps two pressed states that can overlap: a real press in isDown and a timed demo press in
 * guideDownTimer. DownSprite shows while either holds, and whichever ends first hands the sprite
 * over to the other.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DaldeZo.VelsaTec.MusicKit
{
    /// <summary>
    /// A tap button on a Collider2D in the game's world: a press raises onTouchDown unless IsEnable
    /// is false or the collider is off; GuideSpriteDown shows the pressed sprite for a demo press.
    /// </summary>
    public class ColiderButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public UnityEvent onTouchDown = new UnityEvent();

        [Header("按钮图片，为空时取自身的SpriteRenderer")] public SpriteRenderer ButtonRenderer;
        public Sprite NormalSprite;
        public Sprite DownSprite;

        [Header("示范按下的显示时长")] public float GuideDownTime = 0.2f;

        private bool isEnable = true;
        private bool isDown;
        private float guideDownTimer;
        private Collider2D buttonCollider;

        public bool IsEnable
        {
            get => isEnable;
            set
            {
                isEnable = value;
                // Disabling mid-press ends the press and keeps the down sprite only while a demo
                // press is still running; enabling changes no sprite.
                if (!isEnable && isDown)
                {
                    isDown = false;
                    ShowDown(guideDownTimer > 0);
                }
            }
        }

        private void Awake()
        {
            buttonCollider = GetComponent<Collider2D>();
            if (ButtonRenderer == null)
            {
                ButtonRenderer = GetComponent<SpriteRenderer>();
            }
        }

        private void Update()
        {
            if (guideDownTimer <= 0)
            {
                return;
            }

            // Counts down only while a demo press runs; when it runs out the sprite follows the
            // real press, so a button still held stays down.
            guideDownTimer -= Time.deltaTime;
            if (guideDownTimer <= 0)
            {
                ShowDown(isDown);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // With no Collider2D on the object, only IsEnable gates the press.
            if (!isEnable || (buttonCollider != null && !buttonCollider.enabled))
            {
                return;
            }

            isDown = true;
            ShowDown(true);
            onTouchDown.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isDown = false;
            ShowDown(guideDownTimer > 0);
        }

        public void GuideSpriteDown()
        {
            guideDownTimer = GuideDownTime;
            ShowDown(true);
        }

        /// <summary>
        /// A missing sprite for the wanted state leaves the current sprite shown.
        /// </summary>
        private void ShowDown(bool down)
        {
            if (ButtonRenderer == null)
            {
                return;
            }

            Sprite sprite = down ? DownSprite : NormalSprite;
            if (sprite != null)
            {
                ButtonRenderer.sprite = sprite;
            }
        }
    }
}
