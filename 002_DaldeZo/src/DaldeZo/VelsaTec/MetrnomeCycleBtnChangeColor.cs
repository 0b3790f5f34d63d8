/*
 * Button that toggles the saved BeatTheStress setting. It repaints its images and two labels for
 * the on or off state and calls a callback supplied by the caller after each click.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DaldeZo.VelsaTec.Common.Manager;
using System;

namespace DaldeZo.VelsaTec
{
    public class MetrnomeCycleBtnChangeColor : MonoBehaviour
    {
        public Button Btn;
        public Image[] Images;
        public Color[] OnColors;
        public Color[] OffColors;
        public TextMeshProUGUI Text;
        public TextMeshProUGUI Text1;
        public Color TxtOnColor;
        public Color TxtOffColor;

        private bool isOn;
        private Action mBtnClickCb;
        private DataManager dm;

        /// <summary>
        /// Setting the property always repaints, so assigning the value it already has still
        /// refreshes the visuals.
        /// </summary>
        public bool IsOn
        {
            get { return isOn; }
            set
            {
                isOn = value;
                if (isOn)
                {
                    ImagesSetColor(OnColors);
                    Text.color = TxtOnColor;
                    Text1.color = TxtOnColor;
                    Text1.text = "开";
                }
                else
                {
                    ImagesSetColor(OffColors);
                    Text.color = TxtOffColor;
                    Text1.color = TxtOffColor;
                    Text1.text = "关";
                }
            }
        }

        public void Init(Action btnClickCb)
        {
            dm = Singleton<DataManager>.Instance;
            Btn.onClick.AddListener(BtnClick);
            // Reads the saved state through the setter so the visuals match it from the start.
            IsOn = dm.MetronomeData.BeatTheStress;
            mBtnClickCb = btnClickCb;
        }

        public void Release()
        {
            Btn.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Flips the state, writes it to MetronomeData and saves at once, then calls the callback.
        /// </summary>
        private void BtnClick()
        {
            IsOn = !IsOn;
            dm.MetronomeData.BeatTheStress = IsOn;
            dm.SaveMetronomeData();
            mBtnClickCb?.Invoke();
        }

        /// <summary>
        /// OnColors and OffColors are matched to Images by index and need at least as many entries
        /// as Images.
        /// </summary>
        private void ImagesSetColor(Color[] colors)
        {
            for (int i = 0; i < Images.Length; i++)
            {
                Images[i].color = colors[i];
            }
        }
    }
}
