/*
 * Shows the end-of-activity results screen. OnShow reads an ActivitySettlementInfo and uses its
 * rank to pick the description text, spine animation, background and rank and voice clips.
 * ShowFinalSettlement then turns the score into fill targets for three stars and starts the
 * timeline and audio. Next it requests recommendations for the final-settlement scene, waits three
 * seconds and shows the ad panel if DataManager already caches one for that scene. The OK and
 * retry buttons broadcast Exit, release this view and hide the menu and per-round settlement
 * views. Release frees the audio sources loaded in OnAwake and SetRankBG.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using LightKit.UI;
using UnityEngine;
using UnityEngine.Playables;
using MoreMountains.Feedbacks;
using TMPro;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Constant;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Audio;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Net;

namespace DaldeZo.VelsaTec.UI {
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/SettlementView/HMView_FinalSettlementView.prefab")]
    public class HMView_FinalSettlementView : ViewBase {
        public PlayableDirector PlayableDirector;
        public MMFeedbackImageFillAmount[] StarFillupFeedbacks;
        public MMFeedbacks[] starFeedbacks;
        public AudioClip[] starClips;
        public AudioClip[] starVoidceClips;
        /// <summary>
        /// Holds one source per starClips entry, created in OnAwake. ShowFinalSettlement asks for
        /// sound indexes up to 2, so a three-star result needs at least three star clips.
        /// </summary>
        private TeltavikAudioSource[] starAudioSources;
        private TeltavikAudioSource starVoiceAudioSource;
        public MMFeedbackSpineMix spineMix;

        public TextMeshProUGUI descText;
        public TextMeshProUGUI okBtnDesc;
        public List<string> spineAnimationName;
        public MMFeedbacks feedbacks;
        private MMFeedbackSetActive setActiveFeedback;
        public TextMeshProUGUI[] rankTexts;
        public GameObject[] rankBG;
        public AudioClip[] rankAudios;
        private TeltavikAudioSource rankAudioSource;

        /// <summary>
        /// Reused for every ad request; ReqAd overwrites each of its fields before showing the
        /// panel.
        /// </summary>
        private HMView_VelsaTecADPanel.Domain hMView_VelsaTecADPanelDomain = new HMView_VelsaTecADPanel.Domain();

        // 结算界面信息
        private ActivitySettlementInfo settlementInfo;

        /// <summary>
        /// Feed播放星星音效
        /// </summary>
        /// <param name="index"></param>
        public void PlayStarAudio(int index) {
            starAudioSources[index].Play();
        }

        /// <summary>
        /// 设置星星动画事件监听
        /// </summary>
        private void SetPlayStarAudioEvent(int feedbackIndex, int audioIndex) {
            // Adds a listener without removing earlier ones, so each call attaches one more sound
            // to that star feedback's OnPlay.
            starFeedbacks[feedbackIndex].Events.OnPlay
                .AddListener(() => { PlayStarAudio(audioIndex); });
        }

        /// <summary>
        /// Splits a 0 to 3 score across three stars, each taking at most one unit of fill. For 2.4
        /// the stars get 1, 1 and 0.4; for 1.5 they get 1, 0.5 and 0. Only stars that receive some
        /// fill get a sound listener, so at exactly 0 none does.
        /// </summary>
        public void ShowFinalSettlement(float totalScore) {
            gameObject.SetActive(true);

            // Scores above 3 are clamped so the third star never receives more than a full fill.
            if (totalScore > 3) {
                totalScore = 3;
            }

            if (totalScore <= 1) {
                if (totalScore > 0) {
                    SetPlayStarAudioEvent(0, 0);
                }

                StarFillupFeedbacks[0].endValue = totalScore;
                StarFillupFeedbacks[1].endValue = 0;
                StarFillupFeedbacks[2].endValue = 0;
            } else if (totalScore <= 2) {
                SetPlayStarAudioEvent(0, 0);
                SetPlayStarAudioEvent(1, 1);
                StarFillupFeedbacks[0].endValue = 1;
                StarFillupFeedbacks[1].endValue = totalScore - 1;
                StarFillupFeedbacks[2].endValue = 0;
            } else if (totalScore <= 3) {
                SetPlayStarAudioEvent(0, 0);
                SetPlayStarAudioEvent(1, 1);
                SetPlayStarAudioEvent(2, 2);
                StarFillupFeedbacks[0].endValue = 1;
                StarFillupFeedbacks[1].endValue = 1;
                StarFillupFeedbacks[2].endValue = totalScore - 2;
            }

            // The director may be unassigned, and then no timeline plays.
            if (PlayableDirector != null) {
                PlayableDirector.Play();
            }

            Debug.Log("Settlement ShowFinalSettlement");
            // These sources are created in SetRankBG; without settlement data no rank was applied
            // and there is none to play.
            rankAudioSource?.Play();
            starVoiceAudioSource?.Play();
        }



        /// <summary>
        /// Leaves the activity. After the UI teardown and showing the default layer, HMGameManager
        /// is told to exit only when the settlement data carried an ActivityInfo.
        /// </summary>
        public void OnOkButtonClicked() {
            Singleton<EventCenter>.Instance.Broadcast(EventCenter.EventType.Exit);
            UIManager.Release<HMView_FinalSettlementView>();
            UIManager.Hide<HMView_MenuView>();
            UIManager.Hide<HMView_SettlementView>();
            // 创建并且显示default层
            UIManager.ShowLayer<DefaultLayer>();


            if (settlementInfo != null && settlementInfo.ActivityInfo != null) {
                Singleton<HMGameManager>.Instance.ExitActivity(settlementInfo.ActivityInfo);
            }
        }

        /// <summary>
        /// Tears down the same views as OK. It then reopens the free-mode game view on the finished
        /// activity's section so the round can be played again, instead of returning to the default
        /// layer.
        /// </summary>
        public void OnClickRetryBtn() {
            // 先销毁所有的UI
            Singleton<EventCenter>.Instance.Broadcast(EventCenter.EventType.Exit);

            UIManager.Release<HMView_FinalSettlementView>();
            UIManager.Hide<HMView_MenuView>();
            UIManager.Hide<HMView_SettlementView>();
            UIManager.Show<HMView_FreeModeGameView, TimelineUILayer>(new HMView_FreeModeGameView.Domain
            {
                info=settlementInfo.ActivityInfo.section
            });


        }

        /// <summary>
        /// Caches the set-active feedback that InitDescText retargets and preloads one audio source
        /// per star clip.
        /// </summary>
        protected override void OnAwake(object data) {
            setActiveFeedback = feedbacks.GetComponent<MMFeedbackSetActive>();

            int count = starClips.Length;
            starAudioSources = new TeltavikAudioSource[count];
            for (int i = 0; i < count; i++) {
                starAudioSources[i] = Singleton<AudioManager>.Instance.LoadAudio(starClips[i], 1f);
            }
        }

        /// <summary>
        /// Because this is async void, the code after the await runs later on the main loop,
        /// detached from the show call.
        /// </summary>
        protected override async void OnShow(object data) {
            UIManager.Hide<HMView_FreeModeGameView>();
            UIManager.Release<HMView_VelsaTecADPanel>();
            // Cleared first so that data from an earlier show is not reused when this show brings
            // none.
            this.settlementInfo = null;
            float score = 0;
            if (data is ActivitySettlementInfo) {
                this.settlementInfo = (ActivitySettlementInfo)data;

                InitDescText(settlementInfo);

                score = settlementInfo.score;

                // rank is 1-based. Rank 1 uses entry 0 of spineAnimationName, rankBG, rankAudios,
                // starVoidceClips and rankTexts.
                int index = settlementInfo.rank - 1;
                spineMix.MixList[0].animName = spineAnimationName[index];
                SetRankBG(index);
            }

            if (this.settlementInfo != null && this.settlementInfo.ActivityInfo != null)
            {
                Singleton<HMGameManager>.Instance.EndGameTrackEvent(this.settlementInfo.ActivityInfo);
            }
            
           
            // Runs after SetRankBG, so the rank and voice sources it plays already exist. Without
            // settlement data the score is 0 and every star stays empty.
            ShowFinalSettlement(score);                             //   执行结算动画

            // 获取推荐位置信息
            Singleton<NetManager>.Instance.Post<RecommendScene, List<RecommendInfo>>("recommend/gets_by_scene", new NetReq<RecommendScene>(new RecommendScene()
            {
                scene = (int)RecommendSceneEnum.APP_FINAL_SETTLEMENT
            }), GetRecommendListByScene_APP_FINAL_SETTLEMENT, null);

            // The recommendation response is not awaited. After three seconds ReqAd reads whatever
            // list the cache holds, which may come from an earlier request.
            await Awaiters.Seconds(3f);
            // OK or retry may have released the view during the wait.
            if (this == null) return;

            // Activity id 0 is passed when no settlement data or activity is known.
            ReqAd(this.settlementInfo?.ActivityInfo?.activityId ?? 0);
        }

        private void ReqAd(long activityId)
        {
            DataManager instance = Singleton<DataManager>.Instance;
            if (instance.RecommendInfoDict.ContainsKey(RecommendSceneEnum.APP_FINAL_SETTLEMENT))
            {
                // Only the first recommendation in the cached list is shown.
                hMView_VelsaTecADPanelDomain.RecommendInfo = instance.RecommendInfoDict[RecommendSceneEnum.APP_FINAL_SETTLEMENT][0];
                hMView_VelsaTecADPanelDomain.CloseCB = null;
                hMView_VelsaTecADPanelDomain.FormViewType = this.GetType().Name;
                hMView_VelsaTecADPanelDomain.Scene = RecommendSceneEnum.APP_FINAL_SETTLEMENT;

                hMView_VelsaTecADPanelDomain.CourseId = AppConfig.MetronomeGames;
                hMView_VelsaTecADPanelDomain.ActivityId = activityId;

                UIManager.Show<HMView_VelsaTecADPanel, TimelineUILayer>(hMView_VelsaTecADPanelDomain);
            }

        }

        /// <summary>
        /// Stores a successful, non-empty result under the final-settlement scene, replacing any
        /// earlier list. Failed or empty responses leave the cache as it was.
        /// </summary>
        private void GetRecommendListByScene_APP_FINAL_SETTLEMENT(NetRet<List<RecommendInfo>> info)
        {
            if (info.Success() && info.data is not null && info.data.Count > 0)
            {
                DataManager instance = Singleton<DataManager>.Instance;
                if (instance.RecommendInfoDict.ContainsKey(RecommendSceneEnum.APP_FINAL_SETTLEMENT))
                {
                    instance.RecommendInfoDict[RecommendSceneEnum.APP_FINAL_SETTLEMENT] = info.data;
                }
                else
                {
                    instance.RecommendInfoDict.Add(RecommendSceneEnum.APP_FINAL_SETTLEMENT, info.data);
                }
            }
        }

        /// <summary>
        /// Activates only this rank's background, then loads the matching rank and voice clips that
        /// ShowFinalSettlement plays.
        /// </summary>
        private void SetRankBG(int index) {
            // 优化切换逻辑
            for (int i = 0, length = rankBG.Length; i < length; i++) {
                rankBG[i].SetActive(false);
            }
            rankBG[index].SetActive(true);

            Debug.Log("Settlement SetRankBG");
            rankAudioSource = Singleton<AudioManager>.Instance.LoadAudio(rankAudios[index], 1f);
            starVoiceAudioSource = Singleton<AudioManager>.Instance.LoadAudio(starVoidceClips[index], 1f);
        }

        /// <summary>
        /// When rank texts are configured, descText is switched to this rank's text. The set-active
        /// feedback then targets that object, so the feedback reveals the rank-specific text.
        /// </summary>
        private void InitDescText(ActivitySettlementInfo settlementInfo) {
            if (rankTexts.Length != 0) {
                descText = rankTexts[settlementInfo.rank - 1];
            }
            setActiveFeedback.TargetGameObject = descText.gameObject;
        }

        /// <summary>
        /// Frees the audio sources this view loaded and the ad panel before the base release. The
        /// rank and voice sources are null when no settlement data was shown.
        /// </summary>
        public override void Release() {
            rankAudioSource?.Release();
            foreach (var source in starAudioSources)
            {
                source.Release();
            }

            starVoiceAudioSource?.Release();

            // 页面释放的时候，一定要把管理器销毁，否则会有异常
            UIManager.Release<HMView_VelsaTecADPanel>();

            base.Release();
        }
    }
}
