/*
 * Represents one note icon, used both as a drag source and as a drop slot. It stores an integer
 * value and caches its "Icon" and "Frame" child images and its RectTransform on first access.
 * SetInfo always stores the value, but shows a sprite only for 1 or 2, using sprs[value - 1], so 2
 * shows sprs[1].
 */
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec
{
    public class MusicCreationDragIconItem : MonoBehaviour
    {
        /// <summary>
        /// 图标
        /// </summary>
        public Image Icon
        {
            get
            {
                if (icon == null)
                {
                    icon = transform.Find("Icon").GetComponent<Image>();
                }
                return icon;
            }
        }
        private Image icon;
        public Image FrameImage
        {
            get
            {
                if (frameImage == null)
                {
                    frameImage = transform.Find("Frame").GetComponent<Image>();
                }
                return frameImage;
            }
        }
        private Image frameImage;

        public RectTransform RectTransform
        {
            get
            {
                if (rtTrans == null)
                {
                    rtTrans = transform as RectTransform;
                }
                return rtTrans;
            }
        }
        private RectTransform rtTrans;
        private int info;
        public bool IsAllowDrag { get; set; }
        public int GetInfo()
        {
            return info;
        }

        public void SetInfo(int info, Sprite[] sprs)
        {
            this.info = info;
            // Values outside 1 and 2, including 0, are stored but leave the current sprite in
            // place, so resetting to 0 does not blank the image.
            if (info <= 0 || info > 2)
            {
                return;
            }
            Icon.sprite = sprs[info - 1];
        }
    }
}
