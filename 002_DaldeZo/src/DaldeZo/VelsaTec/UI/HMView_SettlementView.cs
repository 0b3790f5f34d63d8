/*
 * Shows per-round star progress. When an HMSettlementEvent arrives for an activity with
 * needSettlement 1, a flying star plays toward the first star image. Two seconds later the running
 * score is tweened upward, each star fills in turn and its shake feedback plays. totalScore
 * carries across events until Init resets it on show, and the event score is treated as the new
 * running total. The fly-star prefab is instantiated in OnAwake, kept across scene loads and
 * destroyed in Release.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using LightKit.UI;
using UnityEngine;
using UnityEngine.UI;
using DaldeZo.VelsaTec.MusicKit;
using DaldeZo.VelsaTec.Common.Manager;
using DG.Tweening;
using VEngine;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/SettlementView/HMView_SettlementView.prefab")]
    public class HMView_SettlementView : ViewBase, HMEventListener<HMSettlementEvent>
    {
        public MMFeedbacks[] StarShakes;
        /// <summary>
        /// 积分显示条
        /// </summary>
        public Image[] StarImags;
        /// <summary>
        /// Running fill total in stars, also returned by GetTotalScore; the tween writes it every
        /// frame.
        /// </summary>
        private float totalScore = 0;//总积分

        public RectTransform SafeAreaRoot;

        public ParticleSystem flyStarParticleSystem;
        private SettlementFlyStar star;
        private GameObject flyStarGo;
        private string flyStarPath = "Assets/Resource/RuntimeRes/Common/Prefabs/HMView/SettlementView/HMR_FX_FlyingStar.prefab";
        private Asset flyStarAsset;
        
        /// <summary>
        /// newTotalScore is a running total. With 1.2 already shown and 2.0 passed, the coroutine
        /// receives 0.8 and the tween ends at 2.0.
        /// </summary>
        public void ShowSettlement( float newTotalScore)
        {
            gameObject.SetActive(true);
            StartCoroutine(DoShowSettlement(newTotalScore - totalScore));
        }

        private IEnumerator DoShowSettlement(float newScore)
        {
            star.PlayFlyStar(StarImags[0].transform,2);
            yield return Awaiters.Seconds(2);
            PlayStarShakeFeedbacks(newScore);
            // After five more seconds the shakes are reset so they can play again on the next
            // event.
            yield return new WaitForSeconds(5);
            for (int i = 0; i < StarShakes.Length; i++)
            {
                StarShakes[i].ResetFeedbacks();
            }
        }

        private void PlayFlyFeedbacks()
        {
            flyStarParticleSystem.Stop();
        }
        
        private void PlayStarShakeFeedbacks(float newScore)
        {
            float total = totalScore + newScore;
            
            DOTween.To(() => totalScore, x => totalScore = x ,total,1)
                .onUpdate = () =>
                {
                    // The whole part picks the star being filled, clamped to the last image. At
                    // 1.7, star 0 is set full and star 1 gets 0.7; past the last index, the last
                    // image is given a value above 1.
                    int index = (int)totalScore;
                    index = Mathf.Min(StarImags.Length - 1, index);
                    // A crossed star is filled up, or it keeps the last partial fill it was given.
                    if (index > 0) StarImags[index - 1].fillAmount = 1;
                    StarImags[index].fillAmount = totalScore - index;
                    PlayFeedbacks(StarShakes[index]);
                };
        }

        /// <summary>
        /// Activates the feedback object if needed and starts it only when it is not already
        /// playing, so the calls from every tween update don't restart it.
        /// </summary>
        private void PlayFeedbacks(MMFeedbacks feedbacks)
        {
            if (null == feedbacks)
            {
                return;
            }
            
            if (!feedbacks.gameObject.activeInHierarchy)
            {
                feedbacks.gameObject.SetActive(true);
            }                    
            if (!feedbacks.IsPlaying)
            {
                feedbacks.PlayFeedbacks();
            }
        }

        public float GetTotalScore()
        {
            return totalScore;
        }

        private void CreateFlyStar()
        { 
            flyStarAsset = Singleton<ResManager>.Instance.LoadPrefabAR(flyStarPath);
            flyStarGo = Instantiate(flyStarAsset.asset as GameObject);
            star = flyStarGo.GetComponent<SettlementFlyStar>();
            // Kept across scene loads, so Release must destroy it and release the loaded asset.
            DontDestroyOnLoad(flyStarGo);
        }

        protected override void OnAwake(object data)
        {
            CreateFlyStar();
            for (int i = 0; i < StarShakes.Length; i++)
            {
                StarShakes[i].Initialization();
            }
        }

        protected override void OnShow(object data)
        {
            Init();
        }

        private void Init()
        {
            // 结算刘海屏适配 
            SafeAreaRoot.NotchUISafeAreaSize();

            // Each show starts from zero, so the next event's score counts as entirely new.
            totalScore = 0;
            for (int i = 0; i < StarShakes.Length; i++)
            {
                StarShakes[i].ResetFeedbacks();
            }

            for (int i = 0; i < StarImags.Length; i++)
            {
                StarImags[i].fillAmount = 0;
            }
        }
        
        /// <summary>
        /// Listens only while enabled, so a disabled view receives no settlement events.
        /// </summary>
        protected virtual void OnEnable()
        {
            EventRegister.HMEventStartListening<HMSettlementEvent>(this);
        }
        
        protected virtual void OnDisable()
        {
            EventRegister.HMEventStopListening<HMSettlementEvent>(this);
        }

        public void OnHMEvent(HMSettlementEvent eventType)
        {
            // Only activities flagged with needSettlement 1 advance the stars.
            if(eventType.ActivityInfo.needSettlement == 1)
                ShowSettlement(eventType.SettlementInfo.score);
        }

        public override void Release()
        {
            base.Release();
            Destroy(flyStarGo);
            flyStarAsset.Release();
        }
    }
}
