/*
 * Runs the bottom bar with a metronome tab, a games tab and a recommendation button, and pauses or
 * resumes the metronome through EventCenter broadcasts. Before pausing for the games tab or the
 * recommendation panel, it saves the metronome's pause state so it can resume later only if the
 * metronome was playing. When shown with IsCheckUserAgreement, it hides the recommendation and
 * games buttons and runs the agreement and login check two seconds later. A successful login, or
 * the GetRecommendListByScene_APP_HOME_BUTTON event, sends requests for recommendations, metronome
 * preference and course data. Their callbacks fill DataManager and reveal the buttons again.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Constant;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using LightKit;
using LightKit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_BottomBtns/HMView_BottomBtns.prefab")]
    public class HMView_BottomBtns : ViewBase
    {
        public Toggle MetronomeTog;
        public Toggle GamesTog;
        public Button ADTog;
        
        /// <summary>
        /// Holds the last Domain passed to OnShow. Data of any other type leaves it unchanged.
        /// </summary>
        private Domain domain;
        public class Domain
        {
            public bool IsCheckUserAgreement;
        }

        /// <summary>
        /// One panel domain is reused, and all its fields are overwritten on each recommendation
        /// click.
        /// </summary>
        private HMView_VelsaTecADPanel.Domain HmadpDomain = new HMView_VelsaTecADPanel.Domain();

        /// <summary>
        /// Pause state saved when the games tab is selected. Selecting the metronome tab again
        /// resumes playback only if this was false.
        /// </summary>
        private bool enterGameMetronomeIsPause;
        /// <summary>
        /// Pause state saved when the recommendation panel opens. The panel's close callback reads
        /// it.
        /// </summary>
        private bool metronomeIsPause;
        /// <summary>
        /// A single event object whose fields are overwritten before each post.
        /// </summary>
        private TrackEventInfo trackEventInfo = new TrackEventInfo();
        protected override void OnAwake(object data)
        {
            MetronomeTog.onValueChanged.AddListener(MetronomeTogChange);
            GamesTog.onValueChanged.AddListener(GamesTogChange);
            ADTog.onClick.AddListener(ADTogChange);
        }

        protected override void AddListeners()
        {
            // Lets other code trigger the same three data requests that a successful login sends.
            EventCenter.Instance.AddListener(EventCenter.EventType.GetRecommendListByScene_APP_HOME_BUTTON, RequestRecommendListByScene_APP_HOME_BUTTON);
            base.AddListeners();
        }
        
        protected override void RemoveListeners()
        {
            EventCenter.Instance.RemoveListener(EventCenter.EventType.GetRecommendListByScene_APP_HOME_BUTTON, RequestRecommendListByScene_APP_HOME_BUTTON);
            base.RemoveListeners();
        }

        protected override void OnShow(object data)
        {
            // A null argument or another type skips the agreement check entirely.
            if (data is Domain)
            {
                domain = data as Domain;
                if (domain.IsCheckUserAgreement)
                {
                    //检查用户协议及是否登录
                    ADTog.transform.parent.gameObject.SetActive(false);
                    GamesTog.transform.parent.gameObject.SetActive(false);
                    // Invoke finds the method by its name string, so this literal must change
                    // whenever CheckUserAgreement is renamed. It runs after 2 seconds of scaled
                    // time.
                    Invoke("CheckUserAgreement", 2.0f);
                }
            }
        }
        
        private void MetronomeTogChange(bool b)
        {
            // Only the switch to on matters; the false notification sent when the tab turns off is
            // ignored.
            if(b)
            {
                UIManager.Hide<HMView_GameSelectView>();
                // Resumes only if the metronome was playing when the games tab was entered. For
                // example, if it was already paused then, it stays paused.
                if (enterGameMetronomeIsPause == false)
                {
                    EventCenter.Instance.Broadcast(EventCenter.EventType.MetronomeSetIsPuase, false);
                }
            }
        }
        
        private void GamesTogChange(bool b)
        {
            if(b)
            {
                // Read before the pause broadcast below, so it records the state from before the
                // forced pause.
                enterGameMetronomeIsPause = DataManager.Instance.MetronomeData.IsPause;
                EventCenter.Instance.Broadcast(EventCenter.EventType.MetronomeSetIsPuase, true);
                UIManager.Show<HMView_GameSelectView>();
            }
        }
        
        private void ADTogChange()
        {
            DataManager dataManager = DataManager.Instance;
            // The button does nothing until a recommendation list for this scene has been stored.
            if (!dataManager.RecommendInfoDict.ContainsKey(RecommendSceneEnum.APP_HOME_BUTTON))
            {
              return;
            }
            // Only the first recommendation is used. The list is stored only when it is non-empty,
            // so index 0 exists.
            RecommendInfo info = dataManager.RecommendInfoDict[RecommendSceneEnum.APP_HOME_BUTTON][0];
            // A directJump of 1 goes straight to the market without pausing. Any other value opens
            // the recommendation panel.
            if (info.directJump == 1)
            {
                SendTrackEvent(info);
                Extension.JumpToMarket(info.jumpUrl, info.marketPackage);
            }
            else
            {
                // Saved so HMView_VelsaTecADPanelCloseCb resumes only a metronome that was playing
                // before the panel opened.
                metronomeIsPause = dataManager.MetronomeData.IsPause;
                if (metronomeIsPause == false)
                {
                    EventCenter.Instance.Broadcast(EventCenter.EventType.MetronomeSetIsPuase, true);
                }
                SendTrackEvent(info);
                HmadpDomain.RecommendInfo = info;
                HmadpDomain.CloseCB = HMView_VelsaTecADPanelCloseCb;
                HmadpDomain.FormViewType = GetType().Name;
                HmadpDomain.Scene = RecommendSceneEnum.APP_HOME_BUTTON;
                HmadpDomain.CourseId = 16;
                UIManager.Show<HMView_VelsaTecADPanel>(HmadpDomain);
            }
        }

        private void SendTrackEvent(RecommendInfo info)
        {
            trackEventInfo.time = TimeHelper.GetCurUnixTimeMS();
            trackEventInfo.type = "click";
            trackEventInfo.target = "APP_HOME_PR_BTN";
            // With directJump 1 the detail reads CourseId=16&scene=APP_HOME_BUTTON&directJump=1,
            // because string.Format writes the enum member's name.
            trackEventInfo.detail = string.Format("CourseId={0}&scene={1}&directJump={2}", 16, RecommendSceneEnum.APP_HOME_BUTTON, info.directJump);
            NetManager.Instance.PostTrackEvent(trackEventInfo);
        }
        
        /// <summary>
        /// Called when the recommendation panel closes, and mirrors the pause done in ADTogChange.
        /// </summary>
        void HMView_VelsaTecADPanelCloseCb()
        {
            if (metronomeIsPause == false)
            {
                EventCenter.Instance.Broadcast(EventCenter.EventType.MetronomeSetIsPuase, false);
            }
        }
        
        
        /// <summary>
        /// The checks run in order. Missing device info shows the agreement and stops. A stored
        /// user logs in by token. Otherwise a guest login is made.
        /// </summary>
        private void CheckUserAgreement()
        {
            if (DataManager.Instance.DeviceInfo == null)
            {
                // The metronome is paused while the agreement view is up.
                EventCenter.Instance.Broadcast(EventCenter.EventType.MetronomeSetIsPuase, true);
                UIManager.Show<HMView_UserAgreement>();
                return;
            }
            if (DataManager.Instance.UserInfo != null)
            {
                UseTokenAutoLogin();
                return;
            }
            OnLoginSkipBtnClick();
        }

        
        
        private void UseTokenAutoLogin()
        {
            UserInfo info = DataManager.Instance.UserInfo;
            NetReq<LoginInfo> req = new NetReq<LoginInfo>(new LoginInfo()
            {
                loginType = (int)LoginInfo.LoginTypeEnum.TOKEN,
                code = info.token,
                userId = info.userId
            });
            // No error callback is given, so a failed token login leaves the buttons hidden.
            NetManager.Instance.Post<LoginInfo, UserInfo>("user/login", req, OnLogin, null);
        }

        private void OnLogin(NetRet<UserInfo> ret)
        {
            // Only a successful login that returns data stores the user and starts the data
            // requests.
            if (ret.Success() && ret.data != null)
            {
                Log.Print("登录");
                DataManager.Instance.UserInfo = ret.data;
                RequestRecommendListByScene_APP_HOME_BUTTON();
            }
        }
        private void OnGetCourseInfo(NetRet<CourseInfo> info)
        {
            if (info.Success())
            {
                DataManager.Instance.CourseInfo = info.data;
            }
        }
        
        private void OnGetCourseLevelStatus(NetRet<CourseLevelStatus> info)
        {
            if (info.Success())
            {
                DataManager.Instance.CourseLevel = info.data;
                // The games button comes back only once the course level status has loaded.
                GamesTog.transform.parent.gameObject.SetActive(true);
            }
        }
        
        
        /// <summary>
        /// Sends three separate requests, and each callback writes its own DataManager field.
        /// </summary>
        private void RequestRecommendListByScene_APP_HOME_BUTTON()
        {
            RecommendScene param = new RecommendScene()
            {
                scene = (int)RecommendSceneEnum.APP_HOME_BUTTON
            };
            NetManager.Instance.Post<RecommendScene, List<RecommendInfo>>("recommend/gets_by_scene", new NetReq<RecommendScene>(param), GetRecommendListByScene_APP_HOME_BUTTON, null);
            NetManager.Instance.Post<NetManager.EmptyBody, MetronomePreferenceInfo>("metronome/get_preference", new NetReq<NetManager.EmptyBody>(), GetMetronomePreferenceCallBack, null);
            NetManager.Instance.CourseGet.GetInfo(AppConfig.MetronomeGames, OnGetCourseInfo, OnGetCourseLevelStatus);
        }
    
        
        /// <summary>
        /// 游客登录
        /// </summary>
        private void OnLoginSkipBtnClick()
        {
            // Reached only when device info exists but no user is stored. The response goes
            // through the same OnLogin as a token login.
            Log.Print("游客登录");
            NetManager.Instance.Post<LoginInfo, UserInfo>("user/login", new NetReq<LoginInfo>(new LoginInfo()
            {
                loginType = (int)LoginInfo.LoginTypeEnum.SKIP_LOGIN,
            }), (NetRet<UserInfo> ret) =>
            {
                OnLogin(ret);
            }, (NetErr netErr) =>
            {
               
            });
        }
    
        private void GetRecommendListByScene_APP_HOME_BUTTON(NetRet<List<RecommendInfo>> info)
        {
            // A failed or empty result hides the button. Because nothing is stored then,
            // ADTogChange can safely read index 0.
            if (info.Success() && info.data != null && info.data.Count > 0)
            {
                DataManager dataManager = DataManager.Instance;
                // Replaces the list if one is already stored, otherwise adds it.
                if (dataManager.RecommendInfoDict.ContainsKey(RecommendSceneEnum.APP_HOME_BUTTON))
                {
                    dataManager.RecommendInfoDict[RecommendSceneEnum.APP_HOME_BUTTON] = info.data;
                }
                else
                {
                    dataManager.RecommendInfoDict.Add(RecommendSceneEnum.APP_HOME_BUTTON, info.data);
                }
               ADTog.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                ADTog.transform.parent.gameObject.SetActive(false);
            }
        }
        
        private void GetMetronomePreferenceCallBack(NetRet<MetronomePreferenceInfo> result)
        {
            DataManager dataManager = DataManager.Instance;
            if (result.Success() && result.data != null)
            {
                dataManager.MetronomePreferenceInfo = result.data;
            }
            else
            {
                // A failed request clears any earlier preference, so none is left over.
                dataManager.MetronomePreferenceInfo = null;
            }
        }
    }

}
