/*
 * Runs the store screen. Each time it is shown, it requests the user with "user/get" and records
 * the metronome's pause state. The parent-centre button hides the store and resumes the metronome
 * if it was running. The free-mode button loads course data and then opens game selection.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Constant;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using LightKit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/StoreView/HMView_StoreView.prefab")]
    public class HMView_Store : ViewBase
    {

        public Button BtnParentsCenter;
        public Button BtnFreeMode;

        //节拍器是否是暂停的
        bool metronomeIsPause;

        protected override void OnAwake(object data)
        {
            this.BtnParentsCenter.onClick.AddListener(BtnParentsCenterClick);
            this.BtnFreeMode.onClick.AddListener(this.BtnFreeModeClick);
        }

        protected override void OnShow(object data)
        {
            // The request carries a null body, and the reply goes to GetUserCallBack.
            Singleton<NetManager>.Instance.Post<UserInfo, UserInfo>("user/get", new NetReq<UserInfo>(null), GetUserCallBack);

            //记录节拍器是否暂停
            metronomeIsPause = Singleton<DataManager>.Instance.MetronomeData.IsPause;
        }

        private void GetUserCallBack(NetRet<UserInfo> result)
        {
            // Replaces the stored user only on success with data; a failure keeps the old user.
            if (result.Success() && result.data != null)
            {
                Singleton<DataManager>.Instance.UserInfo = result.data;
            }
        }

        void MetronomeBtnClick()
        {
            UIManager.Hide<HMView_Store>();
            UIManager.Show<HMView_Metronome>();
        }

        private void BtnParentsCenterClick()
        {

            if (!metronomeIsPause)
            {
                Singleton<EventCenter>.Instance.Broadcast(EventCenter.EventType.MetronomeSetIsPuase,false);
            }

            UIManager.Hide<HMView_Store>();
        }

        void BtnFreeModeClick()
        {
            // Course info and level status come back through separate callbacks, and only the
            // level-status callback switches views.
            Singleton<NetManager>.Instance.CourseGet.GetInfo(AppConfig.MetronomeGames, this.OnGetCourseInfo, this.OnGetCourseLevelStatus);

        }

        private void OnGetCourseInfo(NetRet<CourseInfo> info)
        {
            if (info.Success())
            {
                Singleton<DataManager>.Instance.CourseInfo = info.data;
            }
        }

        private void OnGetCourseLevelStatus(NetRet<CourseLevelStatus> info)
        {
            if (info.Success())
            {
                // The view switch happens only on success, so a failure leaves the store open.
                Singleton<DataManager>.Instance.CourseLevel = info.data;
                UIManager.Show<HMView_GameSelectView>();
                UIManager.Hide<HMView_Store>();
            }
        }
    }
}
