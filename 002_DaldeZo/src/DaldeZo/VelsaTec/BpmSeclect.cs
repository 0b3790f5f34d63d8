/*
 * Lets the user step or hold-change the tempo. It keeps an int curBpm and a float curBpmF that
 * adds up long-press changes, and sends every change straight to MetronomeUICtrl.SetBpm. Init
 * wires the buttons, and Show resets both values and the long-press flags each time the panel
 * opens. A long press sets longPressTriggered on its controller, and the click that ends that
 * press is swallowed and clears the flag. OkBtn only hides the panel, since changes are already
 * applied.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DaldeZo.VelsaTec.UI;

namespace DaldeZo.VelsaTec
{
    public class BpmSeclect : MonoBehaviour
    {
        public Image Bg;
        public Color32[] Colors;
        public Button OkBtn;
        public Button BpmAdd;
        public Button BpmReduce;
        public TextMeshProUGUI BtmText;
        public TextMeshProUGUI TitleText;
        public MetronomeUICtrl MetronomeUICtrl;
        public float longPressedChangeValueSpeed = 10;
        public LongTimePressedButtonController AddLongTimePressedButtonController;
        public LongTimePressedButtonController ReduceLongTimePressedButtonController;
        private int curBpm;
        private float curBpmF;


        /// <summary>
        /// Removing listeners first lets Init run more than once without a handler firing twice per
        /// press.
        /// </summary>
        public void Init()
        {
            BpmAdd.onClick.RemoveAllListeners();
            BpmReduce.onClick.RemoveAllListeners();
            OkBtn.onClick.RemoveAllListeners();
            ReduceLongTimePressedButtonController.onLongPress.RemoveAllListeners();
            AddLongTimePressedButtonController.onLongPress.RemoveAllListeners();
            BpmAdd.onClick.AddListener(BpmAddClick);
            BpmReduce.onClick.AddListener(BpmReduceClick);
            OkBtn.onClick.AddListener(BtnGoClick);
            ReduceLongTimePressedButtonController.onLongPress.AddListener(ReduceLongTimePressed);
            AddLongTimePressedButtonController.onLongPress.AddListener(AddLongTimePressed);
        }

        public void Show(int bpm, string title, int themeIndex)
        {
            AddLongTimePressedButtonController.longPressTriggered = false;
            ReduceLongTimePressedButtonController.longPressTriggered = false;
            // An index past the palette falls back to its last color, e.g. 5 with three colors
            // uses Colors[2].
            if (themeIndex >= Colors.Length)
            {
                themeIndex = Colors.Length - 1;
            }
            Bg.color = Colors[themeIndex];
            this.gameObject.SetActive(true);
            BtmText.text = bpm.ToString();
            TitleText.text = title;
            curBpm = bpm;
            curBpmF = curBpm;
        }

        private void BpmAddClick()
        {
            if (AddLongTimePressedButtonController.longPressTriggered)
            {
                AddLongTimePressedButtonController.longPressTriggered = false;
                return;
            }
            curBpm++;
            // Clamped to mMaxBpm: with a maximum of 240, 240 steps to 241 and is set back to 240.
            curBpm = curBpm >= this.MetronomeUICtrl.mMaxBpm ? (int)this.MetronomeUICtrl.mMaxBpm : curBpm;
            BtmText.text = curBpm.ToString();
            // curBpmF follows each click so a later long press continues from the clicked value.
            curBpmF = curBpm;
            TitleText.text = this.MetronomeUICtrl.GetBPMName(curBpm);
            SetBpm();
        }

        private void AddLongTimePressed()
        {
            // Grows by longPressedChangeValueSpeed times the frame time per call. With 10 and a
            // 0.02 s frame that is 0.2, which moves curBpm only once the float crosses a rounding
            // point.
            curBpmF += Time.deltaTime * longPressedChangeValueSpeed;
            curBpmF = curBpmF >= this.MetronomeUICtrl.mMaxBpm ? (int)this.MetronomeUICtrl.mMaxBpm : curBpmF;
            curBpm = Mathf.RoundToInt(curBpmF);
            BtmText.text = curBpmF.ToString("F0");
            // The name is looked up for the rounded tempo that is set, so at 99.6 the label and
            // the name are both for 100.
            TitleText.text = this.MetronomeUICtrl.GetBPMName(curBpm);
            SetBpm();
        }

        private void BpmReduceClick()
        {
            if (ReduceLongTimePressedButtonController.longPressTriggered)
            {
                ReduceLongTimePressedButtonController.longPressTriggered = false;
                return;
            }
            curBpm--;
            curBpm = curBpm <= this.MetronomeUICtrl.mMinBpm ? (int)this.MetronomeUICtrl.mMinBpm : curBpm;
            BtmText.text = curBpm.ToString();
            curBpmF = curBpm;
            TitleText.text = this.MetronomeUICtrl.GetBPMName(curBpm);
            SetBpm();
        }

        private void ReduceLongTimePressed()
        {
            curBpmF -= Time.deltaTime * longPressedChangeValueSpeed;
            // Same as the add path, but clamped at mMinBpm instead of the maximum.
            curBpmF = curBpmF <= this.MetronomeUICtrl.mMinBpm ? (int)this.MetronomeUICtrl.mMinBpm : curBpmF;
            curBpm = Mathf.RoundToInt(curBpmF);
            BtmText.text = curBpmF.ToString("F0");
            TitleText.text = this.MetronomeUICtrl.GetBPMName(curBpm);
            SetBpm();
        }

        private void BtnGoClick()
        {
            this.gameObject.SetActive(false);
        }

        private void SetBpm()
        {
            // During a long press, curBpm is taken again from the float accumulator before it is
            // sent.
            if (AddLongTimePressedButtonController.longPressTriggered || ReduceLongTimePressedButtonController.longPressTriggered)
            {
                curBpm = Mathf.RoundToInt(curBpmF);
            }
            this.MetronomeUICtrl.SetBpm(curBpm);
        }
    }
}
