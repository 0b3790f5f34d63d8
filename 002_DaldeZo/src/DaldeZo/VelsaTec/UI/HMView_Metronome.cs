/*
 * Runs the metronome screen. On show it fits both safe-area rects to the notch and opens the
 * bottom button bar with the agreement-check flag set. The metronome controller is initialized
 * only after the entry animation ends, and it is released once hiding is over. While listeners are
 * registered, pause-state, theme-change and logout events from the shared event center are
 * forwarded to the controller. Logout also reopens the bottom bar and sends the controller back to
 * its zero theme.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Util;
using LightKit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VEngine;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_Metronome/HMView_Metronome.prefab")]

    public class HMView_Metronome : ViewBase
    {
      
        /// <summary>
        /// One Domain instance is reused for every showing of the bottom bar, so the flag is set
        /// again just before each Show call.
        /// </summary>
        HMView_BottomBtns.Domain domain = new HMView_BottomBtns.Domain();
        public MetronomeUICtrl MetronomeUICtrl;
        public RectTransform SafeArea0;
        public RectTransform SafeArea1;
        public Button ParentCenterBtn;
        /// <summary>
        /// Only wires the parents-center button; the event subscriptions live in AddListeners and
        /// are undone in RemoveListeners.
        /// </summary>
        protected override void OnAwake(object data)
        {
            ParentCenterBtn.onClick.AddListener(ParentCenterBtnBtnClick);
        }


        protected override void AddListeners()
        {
            EventCenter.Instance.AddListener<bool>(EventCenter.EventType.MetronomeSetIsPuase, SetMetronomeState);
            EventCenter.Instance.AddListener(EventCenter.EventType.MetronomeLoginOut, LoginOut);
            EventCenter.Instance.AddListener(EventCenter.EventType.MetronomeThemeIndexChange, OnThemeIndexChange);
            base.AddListeners();
        }

        protected override void RemoveListeners()
        {
            EventCenter.Instance.RemoveListener<bool>(EventCenter.EventType.MetronomeSetIsPuase, SetMetronomeState);
            EventCenter.Instance.RemoveListener(EventCenter.EventType.MetronomeLoginOut, LoginOut);
            EventCenter.Instance.RemoveListener(EventCenter.EventType.MetronomeThemeIndexChange, OnThemeIndexChange);
            base.RemoveListeners();
        }

        protected override void OnShow(object data)
        {
            // Two separate roots are fitted, so each must be passed here for its content to stay
            // out of the notch area.
            Extension.NotchUISafeAreaSize(SafeArea0);
            Extension.NotchUISafeAreaSize(SafeArea1);

            domain.IsCheckUserAgreement = true;
            UIManager.Show<HMView_BottomBtns>(domain);
        }
        protected override void AnimateInFinish()
        {
            base.AnimateInFinish();
            // Init waits for the entry animation rather than running in OnShow; OnHideOver calls
            // Release to pair with it.
            MetronomeUICtrl.Init();

        }

        protected override void AnimateOutFinish()
        {
            base.AnimateOutFinish();
        }

        protected override void OnHideOver()
        {
            MetronomeUICtrl.Release();
            base.OnHideOver();
        }

        private void ParentCenterBtnBtnClick()
        {
            // With no user info loaded, the click does nothing and the parents center stays
            // closed.
            if (DataManager.Instance.UserInfo == null)
            {
                return;
            }
            UIManager.Show<HMView_ParentsCenter>();
        }

        private void SetMetronomeState(bool isPause)
        {
            MetronomeUICtrl.SetMetronomeState(isPause);
        }
        private void LoginOut()
        {
            domain.IsCheckUserAgreement = true;

            // The bar is hidden and shown again so that it goes back through its show path with
            // the domain whose flag was just set.
            UIManager.Hide<HMView_BottomBtns>();
            UIManager.Show<HMView_BottomBtns>(domain);

            // After logout the controller is reset to the first theme, not left on the theme that
            // was chosen before.
            MetronomeUICtrl.GoToZeroTheme();
        }

        private void OnThemeIndexChange()
        {
            MetronomeUICtrl.OnThemeIndexChange();
        }


    }
}
