using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DaldeZo.VelsaTec.UI
{
    /// <summary>
    /// Horizontal pager: content holds the pages side by side, each content.sizeDelta.x / page
    /// count wide, anchored at the content's left edge, so page i shows when content sits at
    /// x = -i * width. A drag moves the content with the finger; on release it settles on the
    /// nearest page, or the next one when the drag went past switchRatio of a page.
    /// CheckIsAllowMove may redirect a swipe: it gets the target page and returns the page to
    /// settle on instead, or -1 to allow it. OnPageChanged reports each new page.
    /// </summary>
    public class PageView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public float smoothing = 10f;
        public float switchRatio = 0.2f;

        public Action<int> OnPageChanged;
        public Func<int, int> CheckIsAllowMove;

        private int pageCount;
        private float pageWidth;
        private int curIndex;
        private bool isDragging;
        private bool isMoving;
        private float dragStartX;
        private float targetX;

        public void Init()
        {
            pageCount = Mathf.Max(1, content.childCount);
            pageWidth = content.sizeDelta.x / pageCount;
            curIndex = Mathf.Clamp(curIndex, 0, pageCount - 1);
            isMoving = false;
        }

        /// <summary>
        /// Jumps to the page at once and always reports it.
        /// </summary>
        public void pageTo(int index)
        {
            index = Mathf.Clamp(index, 0, pageCount - 1);
            isMoving = false;
            SetContentX(PageX(index));
            curIndex = index;
            OnPageChanged?.Invoke(index);
        }

        /// <summary>
        /// Slides to the page; reports it only when it differs from the current one.
        /// </summary>
        public void SetIndexMove(int index)
        {
            MoveTo(Mathf.Clamp(index, 0, pageCount - 1));
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (pageCount == 0)
                return;
            isDragging = true;
            isMoving = false;
            dragStartX = content.anchoredPosition.x;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!isDragging)
                return;
            // Half a page of give past either end.
            float x = content.anchoredPosition.x + eventData.delta.x;
            x = Mathf.Clamp(x, PageX(pageCount - 1) - pageWidth / 2, pageWidth / 2);
            SetContentX(x);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!isDragging)
                return;
            isDragging = false;
            float x = content.anchoredPosition.x;
            float moved = x - dragStartX;
            int index = pageWidth > 0 ? Mathf.RoundToInt(-x / pageWidth) : curIndex;
            if (index == curIndex && Mathf.Abs(moved) >= pageWidth * switchRatio)
            {
                index += moved < 0 ? 1 : -1;
            }
            index = Mathf.Clamp(index, 0, pageCount - 1);
            if (index != curIndex && CheckIsAllowMove != null)
            {
                int allowed = CheckIsAllowMove(index);
                if (allowed >= 0)
                {
                    index = Mathf.Clamp(allowed, 0, pageCount - 1);
                }
            }
            MoveTo(index);
        }

        private void MoveTo(int index)
        {
            targetX = PageX(index);
            isMoving = true;
            if (index != curIndex)
            {
                curIndex = index;
                OnPageChanged?.Invoke(index);
            }
        }

        private void Update()
        {
            if (!isMoving || isDragging)
                return;
            float x = content.anchoredPosition.x;
            x = Mathf.Lerp(x, targetX, Mathf.Clamp01(smoothing * Time.unscaledDeltaTime));
            if (Mathf.Abs(x - targetX) < 0.5f)
            {
                x = targetX;
                isMoving = false;
            }
            SetContentX(x);
        }

        private float PageX(int index)
        {
            return -index * pageWidth;
        }

        private void SetContentX(float x)
        {
            content.anchoredPosition = new Vector2(x, content.anchoredPosition.y);
        }
    }
}
