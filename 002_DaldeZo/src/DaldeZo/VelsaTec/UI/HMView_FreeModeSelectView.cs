/*
 * Runs the free-mode entry screen, which lists the course's units as pooled FreeModeSelectPanel
 * objects. OnShow refreshes the cached user info. AnimateInFinish builds one panel per unit from
 * DataManager's CourseInfo once the intro animation ends. If FreeModeData still holds a lesson
 * domain from an earlier launch, it reopens the activity select view on top. Back clears that
 * stored domain and releases the panels' icons, then swaps to the store only after the orientation
 * change completes. OnHideOver returns the panels to the pool.
 */
using System.Collections.Generic;
using DG.Tweening;
using DaldeZo.VelsaTec;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Logs;
using DaldeZo.VelsaTec.Net;
using DaldeZo.VelsaTec.Model;
using LightKit.UI;
using UnityEngine;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/FreeModeSelectView/HMView_FreeModeSelectView.prefab")]
    public class HMView_FreeModeSelectView : ViewBase
    {
        public Transform selectPanelContent;
        public override RectTransform SafeRect
        {
            // The safe-area rect is looked up by path on every access.
            get { return transform.Find("Panels/PanelTitle/SafeArea").GetComponent<RectTransform>(); }
        }


        private string selectPanelPath =
            "Assets/Resource/RuntimeRes/Common/Prefabs/HMView/FreeModeSelectView/FreeModeSelectPanel.prefab";

        private ObjectPoolData poolData;
        /// <summary>
        /// Replaced in AnimateInFinish by whatever FreeModeData holds, which may be null.
        /// </summary>
        private HMView_FreeModeActivitySelectView.HMView_FreeModeActivitySelectViewDomain freeModeActivitySelectViewDomain = new HMView_FreeModeActivitySelectView.HMView_FreeModeActivitySelectViewDomain();

        protected override void OnAwake(object data)
        {
            // The pool is obtained once, when the view awakes, and reused across shows.
            poolData = Singleton<ObjectPoolManager>.Instance.TryGetPool(
                "freeModeSelectPanel", selectPanelPath, 0f, 10, 20);
        }

        protected override void OnShow(object data)
        {
            SafeRect.NotchUISafeAreaSize();
            Singleton<NetManager>.Instance.Post<UserInfo,UserInfo>(
                "user/get", new NetReq<UserInfo>(null), GetUserCallBack);
        }

        private void GetUserCallBack(NetRet<UserInfo> result)
        {
            if (result.Success())
            {
                if (result.data != null)
                {
                    Singleton<DataManager>.Instance.UserInfo = result.data;
                }
            }
        }

        private void OpenActivitySelectView(HMView_FreeModeActivitySelectView.HMView_FreeModeActivitySelectViewDomain domain)
        {
            // Resets the free-mode activity mode to None before the lesson view opens.
            Singleton<DataManager>.Instance.FreeModeData.SetMode(ActivityInfo.ActivityModeEnum.None);
            UIManager.Show<HMView_FreeModeActivitySelectView>(domain);
        }

        public void OnClickBackBtn()
        {
            // Clearing the stored domain stops the next entry into this view from reopening the
            // lesson view.
            Singleton<DataManager>.Instance.FreeModeData.SetCurActivitySelectViewDomain(null);
            int count = selectPanelContent.childCount;
            for (int i = 0; i < count; i++)
            {
                selectPanelContent.GetChild(i).GetComponent<FreeModeSelectPanel>().ClearIconRes();
            }

            // Hiding this view and showing the store wait for the orientation change to finish.
            UIManager.ChangeOrientation(false, () =>
            {
                UIManager.Hide<HMView_FreeModeSelectView>();
                UIManager.Show<HMView_Store>();
            });
        }

        protected override void AnimateInFinish()
        {
            base.AnimateInFinish();
            // With no units, no panels are built and no stored lesson view is reopened.
            if (Singleton<DataManager>.Instance.CourseInfo.units is null)
            {
                return;
            }
            // Panels are built after the intro animation, not in OnShow.
            CreateSelectPanel(Singleton<DataManager>.Instance.CourseInfo.units);
            freeModeActivitySelectViewDomain = Singleton<DataManager>.Instance.FreeModeData.GetCurActivitySelectViewDomain();
            if (freeModeActivitySelectViewDomain!=null)
            {
                OpenActivitySelectView(freeModeActivitySelectViewDomain);
            }
        }

        private void CreateSelectPanel(List<UnitInfo> info)
        {
            int count = info.Count;
            for (int i = 0; i < count; i++)
            {
                var unit = info[i];

                //item
                GameObject item = poolData.GetObject();
                item.transform.SetParent(selectPanelContent);
                item.transform.localScale = Vector3.one;
                item.gameObject.SetActive(true);
                item.GetComponent<FreeModeSelectPanel>().Init(unit);
            }
        }

        protected override void OnHideOver()
        {
            // Returning the panels on hide means the next AnimateInFinish builds a fresh set
            // rather than appending to old ones.
            ClearContent();
            base.OnHideOver();
        }

        void ClearContent()
        {
            selectPanelContent.PutBackPool(poolData);
        }

        /// <summary>
        /// 行为记录
        /// </summary>
        protected override void GetTrackInfo(TrackEventActionTypeEnum typeEnum, ref TrackEventInfo info, long lastTime)
        {
            base.GetTrackInfo(typeEnum, ref info, lastTime);
            // The show event gets "CourseId=…", and any other event gets "&CourseId=…" appended.
            string courseId = $"CourseId={Singleton<DataManager>.Instance.CourseInfo.courseId}";

            // The show event gets no leading separator; other events get '&' first.
            if (typeEnum == TrackEventActionTypeEnum.show)
            {
                info.detail += courseId;
            }
            else
            {
                info.detail += "&" + courseId;
            }
        }
    }
}
