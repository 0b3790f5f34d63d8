/*
 * Shows a recommendation panel for another app, in a portrait layout and a landscape layout.
 * OnShow only stores the Domain. AnimateIn loads the image and title, picks the layout by
 * orientation, and scales it up from zero with an overshoot. The market button posts a click track
 * event and then jumps to the market. The back buttons hide the panel and run the domain's close
 * callback. The show track event gets course, scene and, from the final settlement view, activity
 * fields. The loaded sprite asset is released once hiding is over.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using LightKit;
using LightKit.UI;
using System;
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VEngine;
using Random = System.Random;


namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_VelsaTecADPanel/HMView_VelsaTecADPanel.prefab")]
    public class HMView_VelsaTecADPanel : ViewBase
    {
        private string adRootPath = "Assets/Resource/RuntimeRes/Common/Textures/UI/GameIcon";
        private string[] iconNames = { "uptomountain", "rhythmtrainer", "musiccreate", "fruitfactory" };
        private string[] iconTitles = { "稳定的节拍", "节奏训练", "创编", "果汁工厂" };
        
        /// <summary>
        /// Handle to the loaded ad sprite; OnHideOver releases it.
        /// </summary>
        Asset adAr;
        public Image adImage;
        public Button GoToAppMarketBtn;
        public Button BackBtn0;
        public Button BackBtn1;
        public TextMeshProUGUI iconTitle;

        public RectTransform FrameParent;
        
        
        public RectTransform FrameParentL;
        public TextMeshProUGUI iconTitleL;
        public Button GoToAppMarketBtnL;
        public Image adImageL;

        private Domain domain;

        float dur = 0.5f;
        protected override void OnAwake(object data)
        {
            GoToAppMarketBtn.onClick.AddListener(GoToAppMarketBtnClick);
            GoToAppMarketBtnL.onClick.AddListener(GoToAppMarketBtnClick);
            BackBtn0.onClick.AddListener(BackBtnClick);
            BackBtn1.onClick.AddListener(BackBtnClick);
        }

        protected override void OnShow(object data)
        {
            if (data is Domain)
            {
                // If data is not a Domain, the domain from the previous showing stays in use.
                domain = data as Domain;
            }
        }


        private void LoadAdImg()
        {
            if (domain == null)
                return;

            RecommendInfo detail = domain.RecommendInfo;
            
            if (detail == null) return;

            var imgPath = domain.RecommendInfo.introImg;
            // The sprite loads only when the asset exists; otherwise adAr keeps its previous
            // value.
            if (ResManager.Instance.IsAssetExist(imgPath))
            {
                adAr = ResManager.Instance.LoadSpriteAR(imgPath);
            }

            if (adAr != null)
            {
                // Both layouts get the same sprite, but the title goes only to the layout for the
                // current orientation.
                adImage.sprite = adAr.asset as Sprite;
                adImageL.sprite = adAr.asset as Sprite;
            }


            if (Extension.CheckIsLandscape())
            {
                iconTitleL.text = detail.title;
            }
            else
            {
                iconTitle.text = detail.title;
            }
        }


        protected override void AnimateIn(Action finish)
        {
            // Loaded before a layout is chosen, so the image is in place when the frame starts
            // growing.
            LoadAdImg();
            if (Extension.CheckIsLandscape())
            {
                FrameParent.gameObject.SetActive(false);
                FrameParentL.gameObject.SetActive(true);
                // Starting at zero scale lets the OutBack tween grow the frame to full size with a
                // brief overshoot; the base completes 0.5 s later.
                FrameParentL.localScale = Vector3.zero;
                FrameParentL.DOScale(Vector3.one, dur).SetEase(Ease.OutBack).onComplete = () => { base.AnimateIn(finish); };
            }
            else
            {
                FrameParent.gameObject.SetActive(true);
                FrameParentL.gameObject.SetActive(false);
                FrameParent.localScale = Vector3.zero;
                FrameParent.DOScale(Vector3.one, dur).SetEase(Ease.OutBack).onComplete = () => { base.AnimateIn(finish); };
            }
        }
        protected override void AnimateOut(Action finish)
        {
            // base.AnimateOut runs from the tween's completion, so hiding finishes after the 0.5 s
            // shrink.
            FrameParent.DOScale(Vector3.zero, dur).SetEase(Ease.InBack).onComplete = () => { base.AnimateOut(finish); };
        }

        public void GoToAppMarketBtnClick()
        {
            if (domain != null)
            {
                // The track event is posted before the jump leaves the app.
                SendTrackEvent(domain.RecommendInfo, domain.FormViewType);
                Extension.JumpToMarket(domain.RecommendInfo.jumpUrl,domain.RecommendInfo.marketPackage);
            }
        }
        
        private void SendTrackEvent(RecommendInfo info,string formView)
        {
            // One TrackEventInfo instance is reused, and each click overwrites all four fields.
            trackEventInfo.time = TimeHelper.GetCurUnixTimeMS();
            trackEventInfo.type = "click";
            trackEventInfo.target = "APP_ADVIEW_BTN";

            // The enum is written by name and the course id is fixed. For example, directJump true
            // and formView "X" give
            // "CourseId=16&scene=APP_HOME_BUTTON&directJump=True&formView=X".
            trackEventInfo.detail = $"CourseId=16&scene={RecommendSceneEnum.APP_HOME_BUTTON}&directJump={info.directJump}&formView={formView}";
            NetManager.Instance.PostTrackEvent(trackEventInfo);
        }

        protected override void GetTrackInfo(TrackEventActionTypeEnum typeEnum, ref TrackEventInfo info, long lastTime)
        {
            base.GetTrackInfo(typeEnum, ref info, lastTime);
            // Only the show event gets the extra fields; other event types keep the base detail.
            if (TrackEventActionTypeEnum.show != typeEnum)
                return;

            if (domain != null)
            {
                StringBuilder sb = new StringBuilder();
                // The separator is added only if the base detail has content. For example, base
                // "a=1" with CourseId 5 and scene 2 becomes "a=1&CourseId=5&scene=2"; here the
                // scene is written as a number.
                if (info.detail.Length > 0)
                {
                    sb.Append("&");
                }
                sb.Append("CourseId=" + domain.CourseId);
                sb.Append("&scene=" + (int)domain.Scene);
                
                // The activity id is added only when the panel was opened from the final
                // settlement view.
                if (domain.FormViewType == nameof(HMView_FinalSettlementView))
                {
                    sb.Append("&activityId=" + domain.ActivityId);
                }
                
                info.detail += sb.ToString();
            }
        }

        public void BackBtnClick()
        {
            UIManager.Hide<HMView_VelsaTecADPanel>();
            // The callback runs after the hide request; a null domain or callback is skipped.
            domain?.CloseCB?.Invoke();
        }

        public class Domain
        {
            public string FormViewType;
            public RecommendInfo RecommendInfo;
            public Action CloseCB;
            public RecommendSceneEnum Scene;
            public long CourseId;
            public long ActivityId;
        }


        protected override void OnHideOver()
        {
            base.OnHideOver();
            // Released after the base hide handling, so the image is not freed while the base is
            // still finishing the hide.
            adAr?.Release();
        }
        private TrackEventInfo trackEventInfo = new TrackEventInfo();
        private Random r = new Random();
    }
}
