/*
 * Runs the account cancellation screen. The Next button works only while the agreement toggle is
 * on; until then a tip button shows a tip that scales in, stays one second and scales out. Next
 * opens a confirm panel, and Yes posts user/cancel. On success local data is deleted and a success
 * panel shown, and its button hides this view and broadcasts MetronomeLoginOut.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using LightKit.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_CancelTheAccount/HMView_CancelTheAccount.prefab")]
    public class HMView_CancelTheAccount : ViewBase
    {
        public Button BackBtn;

        public Button NextBtn;
        public Button TipNextBtn;

        public RectTransform TipRt;

        public Toggle AgreenToggle;
        public Button NoBtm;
        public Button YesBtn;
        public RectTransform CancelSuccesePanel;
        public Button CancelSucceseBtn;
        public RectTransform ConfirmPanel;
        public RectTransform SafeAreaRoot;

        /// <summary>
        /// The pending delayed-hide coroutine. It is cleared once the tip finishes scaling out, and
        /// stopped if the tip is tapped again or the toggle turned on.
        /// </summary>
        private Coroutine hideTipCoroutine;
        /// <summary>
        /// Duration in seconds of both the scale-in and the scale-out of the tip.
        /// </summary>
        private float tipTweenDur = 0.25f;
        protected override void OnAwake(object data)
        {
            BackBtn.onClick.AddListener(BackBtnClick);
            NextBtn.onClick.AddListener(NextBtnClick);
            TipNextBtn.onClick.AddListener(TipNextBtnClick);
            NoBtm.onClick.AddListener(NoBtnClick);
            YesBtn.onClick.AddListener(YesBtnClick);
            AgreenToggle.onValueChanged.AddListener(AgreenToggleChange);
            CancelSucceseBtn.onClick.AddListener(CancelSucceseBtnClick);
        }

        protected override void OnShow(object data)
        {
            // Each show resets the panels and the toggle, so reopening starts with Next disabled
            // and the tip button active.
            SafeAreaRoot.NotchUISafeAreaSize();
            ConfirmPanel.gameObject.SetActive(false);
            CancelSuccesePanel.gameObject.SetActive(false);
            NextBtn.interactable = false;
            TipNextBtn.interactable = true;
            TipNextBtn.gameObject.SetActive(true);
            AgreenToggle.isOn = false;
        }

        void BackBtnClick()
        {
            Hide();
            UIManager.Show<HMView_SystemSetting>();
        }
        void NextBtnClick()
        {
            ConfirmPanel.gameObject.SetActive(true);
        }

        private void TipNextBtnClick()
        {
            TipRt.gameObject.SetActive(true);
            // A second tap stops the pending hide and kills running tweens. The tip then scales
            // back to full and waits another full second.
            if (hideTipCoroutine != null)
            {
                StopCoroutine(hideTipCoroutine);
            }
            TipRt.DOKill();
            TipRt.DOScaleX(1, tipTweenDur).onComplete=()=>
            {
                hideTipCoroutine = StartCoroutine(DalayHideTip());
            };
        }
        private IEnumerator DalayHideTip()
        {
            // The tip stays for one second after fully scaling in, then scales out.
            yield return new WaitForSeconds(1.0f);
            HideTip();
        }
        private void HideTip()
        {
            TipRt.transform.DOScaleX(0, tipTweenDur).onComplete = () =>
             {
                 TipRt.gameObject.SetActive(false);
                 hideTipCoroutine = null;
             };
        }
        void YesBtnClick()
        {
            // The request has a null body and no error callback, so a failure leaves the screen
            // unchanged.
            NetManager.Instance.Post<UserInfo, UserInfo>("user/cancel", new NetReq<UserInfo>(null), OnCancel, null);
        }

        void OnCancel(NetRet<UserInfo> result)
        {
            // Local data is deleted only when the server reports success.
            if (result.Success())
            {
                LoginOut();
            }
        }

        void LoginOut()
        {
            DataManager.Instance.DeletLocaData();
            CancelSuccesePanel.gameObject.SetActive(true);
        }

        void NoBtnClick()
        {
            ConfirmPanel.gameObject.SetActive(false);
        }
        void AgreenToggleChange(bool isOn)
        {
            if (isOn)
            {
                TipNextBtn.interactable = false;
                TipNextBtn.gameObject.SetActive(false);
                NextBtn.interactable = true;
                TipRt.gameObject.SetActive(false);
                // A pending hide is stopped, but the scale-out still runs so its completion clears
                // hideTipCoroutine.
                if (hideTipCoroutine != null)
                {
                    StopCoroutine(hideTipCoroutine);
                    HideTip();
                }
            }
            else 
            {
                // Turning the toggle off restores the tip button and disables Next again.
                TipNextBtn.interactable = true;
                TipNextBtn.gameObject.SetActive(true);
                NextBtn.interactable = false;
            }
        }

        void CancelSucceseBtnClick()
        {
            UIManager.Hide<HMView_CancelTheAccount>();
            EventCenter.Instance.Broadcast(EventCenter.EventType.MetronomeLoginOut);
        }

        
    }
}
