/*
 * Holds one row of the date wheel: it caches the row's text and rect, shows a number and keeps
 * that number's index into the wheel's data array.
 */
using TMPro;
using UnityEngine;

namespace DaldeZo.VelsaTec.UI
{
    public class DateItem : MonoBehaviour
    {
        public TextMeshProUGUI Text { get; private set; }

        public RectTransform RectTransform { get; private set; }

        public int Index { get; private set; }

        /// <summary>
        /// Must run before SetInfo or SetColor, because both write through Text, which stays null
        /// until this call.
        /// </summary>
        public void Init()
        {
            this.Text = this.GetComponent<TextMeshProUGUI>();
            this.RectTransform = this.GetComponent<RectTransform>();
        }

        /// <summary>
        /// The value is zero-padded to two digits, so 7 shows as "07".
        /// </summary>
        public void SetInfo(int info, int index)
        {
            this.Text.text = info.ToString("D2");
            this.Index = index;
        }

        public void SetColor(Color color)
        {
            this.Text.color = color;
        }
    }
}
