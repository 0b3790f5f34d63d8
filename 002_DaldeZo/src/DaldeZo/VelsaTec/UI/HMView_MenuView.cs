/*
 * Runs the in-game pause menu for a section. OnShow records the optional SectionInfo, clears the
 * pause state without broadcasting, hides the menu group and subscribes to app pause and focus
 * events, so leaving the app opens the menu. The pause property broadcasts Pause or Resume only
 * when its value changes. Close broadcasts Exit, hides the related views and exits the recorded
 * section. Rewind broadcasts ReStart. The app-event subscriptions are removed in OnHideOver.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.MusicKit;
using LightKit;
using LightKit.UI;
using UnityEngine;
using UnityEngine.UI;
namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/MenuView/HMView_MenuView.prefab")]
    public class HMView_MenuView : ViewBase
    {
        /// <summary>
        /// Backing field. ResetStatus writes it directly so that no Resume broadcast is sent.
        /// </summary>
        private bool _pause;
        
        public CanvasGroup menuCanvasGroup;
        public Button      menuBtn;
        
        private SectionInfo fromSectionInfo;
        /// <summary>
        /// Looks the child up on every access, so the prefab must keep a direct child named
        /// "SafeArea".
        /// </summary>
        public override RectTransform SafeRect => transform.Find("SafeArea").GetComponent<RectTransform>();
        
        public bool pause
        {
            get => _pause;
            set
            {
                // Repeating the same value is ignored, so opening the menu twice, or pausing and
                // losing focus together, broadcasts Pause only once.
                if (_pause == value)
                {
                    return;
                }

                _pause = value;
                if (_pause)
                {
                    OnPause();
                }
                else
                {
                    OnResume();
                }
            }
        }

        private void ResetStatus()
        {
            _pause = false;
        }

        protected override void OnAwake(object data)
        {
        }

        protected override void OnShow(object data)
        {
            fromSectionInfo = null;
            // Any other data leaves fromSectionInfo null, which later stops the close button from
            // exiting a section.
            if (data is SectionInfo)
            {
                fromSectionInfo = data as SectionInfo;
            }
            
            SafeRect.NotchUISafeAreaSize();
            
            ResetStatus();
            menuCanvasGroup.SetStatus(false);
            
            RegistLifeFunc();
        }

        public void RegistLifeFunc()
        {
            GameLoop.Instance.appPause += OnAppPause;
            GameLoop.Instance.appFocus += OnAppFocus;
        }

        public void UnRegistLifeFunc()
        {
            GameLoop.Instance.appPause -= OnAppPause;
            GameLoop.Instance.appFocus -= OnAppFocus;
        }

        private void OnAppFocus(bool isFocus)
        {
            // Losing focus opens the menu, just like pressing the menu button.
            if (!isFocus)
            {
                OnClickMenuBtn();
            }
        }

        private void OnAppPause(bool isPause)
        {
            if (isPause)
            {
                OnClickMenuBtn();
            }
        }

        protected override void OnHideOver()
        {
            UnRegistLifeFunc();
            base.OnHideOver();
        }

        protected virtual void OnPause()
        {
            EventCenter.Instance.Broadcast(EventCenter.EventType.Pause);
        }

        protected virtual void OnResume()
        {
            EventCenter.Instance.Broadcast(EventCenter.EventType.Resume);
        }

        public void OnClickMenuBtn()
        {
            pause = true;
            menuCanvasGroup.SetStatusAnim(pause);
        }

        public void OnClickResumeBtn()
        {
            pause = false;
            menuCanvasGroup.SetStatusAnim(pause);
        }

        /// <summary>
        /// Order: Exit is broadcast before the views are hidden. The free-mode game view is hidden
        /// only for GameSuite sections, and ExitSection runs only when a section was passed in.
        /// </summary>
        public void OnClickCloseBtn()
        {
            EventCenter.Instance.Broadcast(EventCenter.EventType.Exit);
            UIManager.Hide<HMView_MenuView>();
            UIManager.Hide<HMView_SettlementView>();
            UIManager.ShowLayer<DefaultLayer>();
            if (fromSectionInfo != null  && fromSectionInfo.sectionType == (int)SectionInfo.SectionTypeEnum.GameSuite)
            {
                UIManager.Hide<HMView_FreeModeGameView>();
            }

            if (fromSectionInfo == null)
            {
                return;
            }
            HMGameManager.Instance.ExitSection(fromSectionInfo);
        }

        public void OnClickRewindBtn()
        {
            // Clears pause without a Resume broadcast; ReStart is broadcast instead.
            ResetStatus();
            
            UIManager.Hide<HMView_SettlementView>();
            EventCenter.Instance.Broadcast(EventCenter.EventType.ReStart);
            menuCanvasGroup.SetStatusAnim(false);
        }

        public void SetMenuBtnStatus(bool isOpen)
        {
            // A clear colour with raycasts off hides the button and makes it unclickable.
            menuBtn.targetGraphic.color = isOpen ? Color.white : Color.clear;
            menuBtn.targetGraphic.raycastTarget = isOpen;
        }
    }
}
