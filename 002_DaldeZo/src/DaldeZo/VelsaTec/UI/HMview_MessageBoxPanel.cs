/*
 * Provides one reusable message box with three layouts: a single confirm button, a yes/no pair,
 * and a timed box with no buttons that closes itself. The static Show methods pack a
 * MessageBoxData and pass it to UIManager. OnShow switches panels, stores the callbacks and, for
 * the timed type, arms the countdown that OnUpdate advances each frame. Both closing paths hide
 * the panel and then run their stored callback once.
 */
using System;
using LightKit.UI;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI {
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_MessageBoxPanel.prefab")]
    public class HMview_MessageBoxPanel : ViewBase {

        /// <summary>
        /// With None, OnShow leaves both button panels as they were and only replaces the text and
        /// callbacks.
        /// </summary>
        public enum MessageBoxType {
            None=0,
            Yes=1,
            YesNo=2,
            Time=3,
        }

        #region Propeties

        [TransformPath("contentPanel/YesNo/okButton")] private Button yesBtn;
        [TransformPath("contentPanel/YesNo/cancelButton")] private Button noBtn;
        [TransformPath("contentPanel/OK/okButton")] private Button confimBtn;
        [TransformPath("contentPanel/content")] private TextMeshProUGUI conten;

        [TransformPath("contentPanel/YesNo")] private RectTransform yesNoParent;
        [TransformPath("contentPanel/OK")] private RectTransform confimParent;

        /// <summary>
        /// Callbacks for the current box. Each is cleared when it is taken, so a click runs it at
        /// most once.
        /// </summary>
        private Action yesAc;
        private Action noAc;
        

        #endregion


        #region 计时补丁相关

        // 是否激活计时器
        private bool isActiveTimer;
        // 计时器
        private float timer;
        // 时长
        private float time;

        #endregion


        /// <summary>
        /// time is in seconds, counted with Time.deltaTime. On expiry the box closes through the no
        /// path, which has no callback here.
        /// </summary>
        public static void ShowTimeMessage(string content,float time){
            UIManager.Show<HMview_MessageBoxPanel>(new MessageBoxData
            {
                Content=content,
                YesCb=null,
                NoCb=null,
                MessageBoxType=MessageBoxType.Time,
                ShowTimeCount=time
            });
        }
        public static void ShowYesNoMessage(string content, Action yesCb = null, Action noCb = null) {
            UIManager.Show<HMview_MessageBoxPanel>(new MessageBoxData
            {
                Content=content,
                YesCb=yesCb,
                NoCb=noCb,
                MessageBoxType=MessageBoxType.YesNo
            });
        }
        /// <summary>
        /// Shows the single confirm button, whose click goes through the same YesBtnClick path as
        /// the yes button.
        /// </summary>
        public static void ShowNoMessage(string content,Action yesCb=null){
            UIManager.Show<HMview_MessageBoxPanel>(new MessageBoxData
            {
                Content=content,
                YesCb=yesCb,
                MessageBoxType=MessageBoxType.Yes
            });
        }


        protected override void OnAwake(object data) {
            yesBtn.onClick.AddListener(YesBtnClick);
            noBtn.onClick.AddListener(NoBtnClick);
            // Both confirm-style buttons share YesBtnClick, so the one-button layout runs YesCb.
            confimBtn.onClick.AddListener(YesBtnClick);
        }

        protected override void OnShow(object data) {
            MessageBoxData param = data as MessageBoxData;
            // A show without MessageBoxData keeps the previous box's layout, text, callbacks and
            // timer. With data, the timer is reset first so an earlier timed box cannot close this
            // one.
            if (param != null) {

                // 计时补丁

                // 先重置计时器
                isActiveTimer = false;
                // 计时器
                timer = 0f;
                // 时长
                time = 0f;

                if (param.MessageBoxType==MessageBoxType.Yes){

                    confimParent.gameObject.SetActive(true);
                    yesNoParent.gameObject.SetActive(false);
                    
                }else if(param.MessageBoxType==MessageBoxType.YesNo){

                    confimParent.gameObject.SetActive(false);
                    yesNoParent.gameObject.SetActive(true);

                }else if(param.MessageBoxType==MessageBoxType.Time){

                    confimParent.gameObject.SetActive(false);
                    yesNoParent.gameObject.SetActive(false);
                    // 激活计时器
                    isActiveTimer = true;
                    timer = 0f;
                    time = param.ShowTimeCount;

                }

                yesAc = param.YesCb;
                noAc = param.NoCb;
                conten.text = param.Content;
            }
        }

        protected override void OnUpdate() {
            base.OnUpdate();

            if (isActiveTimer) {		// 如果激活了计时器
                // 计时器开始计时
                timer += Time.deltaTime;
                // A duration of 0 or less closes the box on the first update: with 0.016 elapsed
                // and time 0, timer >= time already holds.
                if (timer >= time) {	 // 如果计时器的计时时间达到了实际时间
                    // 计时补丁使用
                    isActiveTimer = false;  // 禁用计时器
                    timer = 0f;            // 计时器归零
                    time = 0f;             // 时长设置为0

                    // 失活面板
                    NoBtnClick();
                }
            }
        }


        /// <summary>
        /// 点击确定的按钮事件
        /// </summary>
        private void YesBtnClick() {
            // The callback is cleared and the box hidden before it runs, so it cannot fire twice
            // and a box it shows stays open with its own callbacks.
            Action ac = yesAc;
            yesAc = null;
            UIManager.Hide<HMview_MessageBoxPanel>();
            ac?.Invoke();
        }

        /// <summary>
        /// 没点击确定的按钮事件
        /// </summary>
        private void NoBtnClick() {
            // A timed box also ends here, so on expiry its NoCb runs, and ShowTimeMessage passes
            // null for it.
            Action ac = noAc;
            noAc = null;
            UIManager.Hide<HMview_MessageBoxPanel>();
            ac?.Invoke();
        }
    }

    /// <summary>
    /// ShowTimeCount is read only for the Time type; the callbacks are for the Yes and YesNo
    /// layouts.
    /// </summary>
    public class MessageBoxData {
        public Action YesCb;
        public Action NoCb;
        public string Content;
        public HMview_MessageBoxPanel.MessageBoxType MessageBoxType;
        public float  ShowTimeCount;
    }
}
