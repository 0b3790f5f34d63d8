/*
 * Plays one section in free mode, stepping through its Guide, Try and Normal activities. OnShow
 * subscribes to PlayNextMode, applies Normal, and with a Domain maps each activity by its mode. It
 * then shows the loading view, whose callback picks the first mode present and hands the lesson's
 * sections, with this section's index, to TimelineManager. FreedomStatusHandler stores the current
 * mode, writes it to FreeModeData, and sets the buttons, the status frame and the blinking red
 * dot. The Try and official-play buttons, and PlayNextMode events, go through PlayByMode, which
 * also asks the timeline to play that mode. OnHideOver unsubscribes.
 */
using System.Collections.Generic;
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Timeline;
using LightKit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assert = UnityEngine.Assertions.Assert;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/FreeModeGameView/HMView_FreeModeGameView.prefab")]
    public class HMView_FreeModeGameView : ViewBase
    {
        public CanvasGroup menuCanvasGroup;
        public Image frameImg;
        public Image redDot;
        public TextMeshProUGUI statusText;
        public Button tryItBtn;
        public Button officalPlayBtn;
        private Domain _domain;
        private string guideStatus = "示范中";
        private string tryStatus = "试玩中";
        /// <summary>
        /// This is red with zero alpha, so the dot starts invisible each time the frame is reset.
        /// </summary>
        private Color redDotDefaultColor = new Color(1, 0, 0, 0);

        /// <summary>
        /// Holds one activity per mode and is rebuilt on each show.
        /// </summary>
        private Dictionary<ActivityInfo.ActivityModeEnum, ActivityInfo> sectionDic =
            new Dictionary<ActivityInfo.ActivityModeEnum, ActivityInfo>();

        /// <summary>
        /// Gives the order in which GetFirstTimeStatus looks for a starting mode.
        /// </summary>
        private ActivityInfo.ActivityModeEnum[] activityModeEnum =
        {
            ActivityInfo.ActivityModeEnum.Guide,
            ActivityInfo.ActivityModeEnum.Try,
            ActivityInfo.ActivityModeEnum.Normal
        };

        private ActivityInfo.ActivityModeEnum curMode;
        private HMView_HakLoading.LoadingDomain loadingDomain = new HMView_HakLoading.LoadingDomain();


        /// <summary>
        /// The rect is looked up by path on every access.
        /// </summary>
        public override RectTransform SafeRect => transform.Find("Menu/SafeRect").GetComponent<RectTransform>();

        protected override void OnAwake(object data)
        {
            tryItBtn.AddListener(OnClickTryItBtn);
            officalPlayBtn.AddListener(OnClickOfficalPlayBtn);
        }

        protected override void OnShow(object data)
        {
            Extension.NotchUISafeAreaSize(SafeRect);
            EventCenter.Instance.AddListener(EventCenter.EventType.PlayNextMode, PlayNext);
            // Normal hides the buttons and frame, so the view shows neither while loading.
            FreedomStatusHandler(ActivityInfo.ActivityModeEnum.Normal);
            _domain = null;
            sectionDic.Clear();
            if (data is Domain domain)
            {
                _domain = domain;
            }

            if (_domain != null)
            {
                DomainHandler(_domain);
            }
        }

        private void DomainHandler(Domain domain)
        {
            for (int i = 0, len = domain.info.activities.Count; i < len; i++)
            {
                var info = domain.info.activities[i];
                // The activity's mode value is cast to the enum. Two activities with the same mode
                // make Dictionary.Add throw.
                sectionDic.Add((ActivityInfo.ActivityModeEnum)info.activityMode, info);
            }


            // Runs once the loading screen is done, starting from the earliest mode the section
            // provides and then showing its timeline among its lesson's sections (a lesson plays on into the next).
            loadingDomain.act = () =>
            {
                FreedomStatusHandler(GetFirstTimeStatus());
                TimelineManager.Instance.ShowTimeline(domain.info.lesson.sections, domain.info.lesson.sections.IndexOf(domain.info));
            };
            // loadingDomain is one reused field, so each show overwrites its act.
            UIManager.Show<HMView_HakLoading, LoadingLayer>(loadingDomain);
        }

        /// <summary>
        /// For example, a section with Try and Normal starts at Try. A section with none of the
        /// three gives None.
        /// </summary>
        private ActivityInfo.ActivityModeEnum GetFirstTimeStatus()
        {
            for (int i = 0, len = activityModeEnum.Length; i < len; i++)
            {
                var e = activityModeEnum[i];
                if (sectionDic.TryGetValue(e, out var _))
                {
                    return e;
                }
            }

            return ActivityInfo.ActivityModeEnum.None;
        }

        private void FreedomStatusHandler(ActivityInfo.ActivityModeEnum status)
        {
            curMode = status;
            DataManager.Instance.FreeModeData.SetMode(status);
            // None, or any other unlisted value, matches no case, so the buttons, frame and
            // raycast keep their previous state while curMode and FreeModeData still change.
            switch (status)
            {
                case ActivityInfo.ActivityModeEnum.Guide:
                    SetBtnStatus(true, true);
                    SetFrameStatus(true, guideStatus);
                    // The frame catches pointer raycasts only in Guide mode.
                    frameImg.raycastTarget = true;
                    break;
                case ActivityInfo.ActivityModeEnum.Normal:
                    SetBtnStatus(false, false);
                    SetFrameStatus(false, "");
                    frameImg.raycastTarget = false;
                    break;
                case ActivityInfo.ActivityModeEnum.Try:
                    SetBtnStatus(false, true);
                    SetFrameStatus(true, tryStatus);
                    frameImg.raycastTarget = false;
                    break;
            }
        }


        private void SetBtnStatus(bool isOpenTryIt, bool isOpenOfficalPlay)
        {
            tryItBtn.gameObject.SetActive(isOpenTryIt);
            officalPlayBtn.gameObject.SetActive(isOpenOfficalPlay);
        }

        private void SetFrameStatus(bool isOpenFrame, string status)
        {
            statusText.text = status;
            frameImg.gameObject.SetActive(isOpenFrame);
            // Pauses the running blink before resetting the colour, so the old fade loop does not
            // keep changing it.
            redDot.DOPause();
            redDot.color = redDotDefaultColor;
            if (isOpenFrame)
            {
                SetRedDotDoFade(true);
            }
        }

        private void SetRedDotDoFade(bool open)
        {
            // Each completed fade starts the opposite one, which makes an endless blink of 0.5 s
            // per half-cycle. SetFrameStatus pauses it.
            redDot.DOFade(open ? 1 : 0, 0.5f).OnComplete(() => { SetRedDotDoFade(!open); });
        }

        public void OnClickTryItBtn()
        {
            PlayByMode(ActivityInfo.ActivityModeEnum.Try);
        }

        public void OnClickOfficalPlayBtn()
        {
            PlayByMode(ActivityInfo.ActivityModeEnum.Normal);
        }

        private void PlayByMode(ActivityInfo.ActivityModeEnum mode)
        {
            FreedomStatusHandler(mode);
            TimelineManager.Instance.PlayNextByModeEnum(mode);
        }

        /// <summary>
        /// Guide is followed by Try, and Try by Normal; from Normal or None nothing plays. If the
        /// next mode is missing, playback also stops. For example, a Guide-and-Normal section does
        /// nothing after Guide instead of skipping to Normal.
        /// </summary>
        private void PlayNext()
        {
            ActivityInfo.ActivityModeEnum playMode = ActivityInfo.ActivityModeEnum.None;
            if (curMode == ActivityInfo.ActivityModeEnum.Guide)
            {
                playMode = ActivityInfo.ActivityModeEnum.Try;
            }
            else if (curMode == ActivityInfo.ActivityModeEnum.Try)
            {
                playMode = ActivityInfo.ActivityModeEnum.Normal;
            }

            if (!sectionDic.ContainsKey(playMode))
            {
                playMode = ActivityInfo.ActivityModeEnum.None;
            }

            if (playMode != ActivityInfo.ActivityModeEnum.None)
            {
                PlayByMode(playMode);
            }
        }

        #region 操作菜单界面

        public void SetMenuStatus(bool isOpen)
        {
            menuCanvasGroup.SetStatus(isOpen);
        }

        #endregion

        protected override void OnHideOver()
        {
            base.OnHideOver();
            // Pairs with the AddListener in OnShow. Without it, a hidden view would still react to
            // PlayNextMode.
            EventCenter.Instance.RemoveListener(EventCenter.EventType.PlayNextMode, PlayNext);
            _domain = null;
        }

        public class Domain
        {
            public SectionInfo info;
        }
    }
}
