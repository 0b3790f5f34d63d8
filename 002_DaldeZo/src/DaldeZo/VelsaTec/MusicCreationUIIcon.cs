/*
 * Single icon holding a text key that is shown in its child label. MusicCreationUIMgr uses
 * draggable copies as the palette and non-draggable copies as slots. Rest slots show and keep the
 * rest mark.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DaldeZo.VelsaTec
{
    public class MusicCreationUIIcon: MonoBehaviour
    {
        private Image image;
        private TextMeshProUGUI textMeshProUgui;
        private RectTransform rtTrans;
        
        public Image Image
        {
            get { return image; }
        }

        public RectTransform RectTransform
        {
            get
            {
                // Cached on first use; the cast gives null if the transform is not a
                // RectTransform.
                if (this.rtTrans == null)
                {
                    this.rtTrans = transform as RectTransform;
                }
                return this.rtTrans;
            }
        }

        /// <summary>
        /// Set only through SetIsRest. Rest slots count as complete and refuse dropped keys.
        /// </summary>
        public bool IsRest { get; private set; }

        private string strInfo;

        /// <summary>
        /// True for palette icons; the manager only picks up icons with this flag set.
        /// </summary>
        public bool IsAllowDrag
        {
            get;
            set;
        }


        private void Awake()
        {
            this.image = GetComponent<Image>();
            // Needs a child named exactly Text (TMP) that has a TextMeshProUGUI. SetInfo uses this
            // label, so it only works after Awake has run.
            this.textMeshProUgui = transform.Find("Text (TMP)").GetComponent<TextMeshProUGUI>();
        }
        
        public string GetInfo()
        {
            return strInfo;
        }

        public void SetInfo(string strInfo)
        {
            // The stored key and the shown text stay the same, so GetInfo returns what the player
            // sees.
            this.strInfo = strInfo;
            textMeshProUgui.text = strInfo;
        }


        /// <summary>
        /// A rest slot shows and holds the rest mark, the key GameMusicCreation plays as silence.
        /// </summary>
        public void SetIsRest(bool b)
        {
            this.IsRest = b;
            // Clearing the flag leaves the current text in place.
            if (IsRest)
            {
                SetInfo(GameMusicCreation.StrRestNote);
            }
        }
    }
}
