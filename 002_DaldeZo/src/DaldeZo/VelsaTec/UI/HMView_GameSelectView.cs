/*
 * Lists game lessons as pooled GameSelectItem entries, taken from the first unit of the cached
 * course info. Each show refreshes user info, re-shows the bottom bar without the agreement check,
 * and builds one entry per lesson in alternating red and blue. When hiding completes, the entries
 * go back to the pool. The parent center opens only when user info is present.
 */
using System.Collections.Generic;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using LightKit.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath(
        "Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_GameSelectView/HMView_GameSelectView.prefab"
    )]
    public class HMView_GameSelectView : ViewBase
    {
        private string gameItemPath =
            "Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_GameSelectView/GameSelectItem.prefab";


        private ObjectPoolData gameItemPool;

        [TransformPath("Panels/Scroll View/Viewport/Content")]
        private Transform content;

        [TransformPath("SafeArea/ParentCenterBtn")]
        private Button userBtn;

        private HMView_BottomBtns.Domain domain = new HMView_BottomBtns.Domain();

        private bool metronomeIsPause;

        public override RectTransform SafeRect => transform.Find("SafeArea").GetComponent<RectTransform>();

        protected override void OnAwake(object data)
        {
            SafeRect.NotchUISafeAreaSize();
            // Items come from the pool named GameSelectItem, built from gameItemPath.
            gameItemPool = ObjectPoolManager.Instance.TryGetPool("GameSelectItem", gameItemPath, 0f, 3, 20);

            userBtn.onClick.AddListener(ParentCenterBtnBtnClick);
        }

        protected override void OnShow(object data)
        {
            NetManager.Instance.Post<UserInfo, UserInfo>("user/get",
                new NetReq<UserInfo>(null), GetUserCallBack, null);

            // The bar is hidden, then shown again with IsCheckUserAgreement false. Its OnShow
            // therefore neither hides its buttons nor schedules the login check.
            UIManager.Hide<HMView_BottomBtns>();
            domain.IsCheckUserAgreement = false;
            UIManager.Show<HMView_BottomBtns>(domain);
            
            
            // Uses the CourseInfo stored by the bottom bar's course request, and lists only the
            // first unit's lessons.
            CreateItem(DataManager.Instance.CourseInfo.units[0].lessons);
        }

        private void GetUserCallBack(NetRet<UserInfo> result)
        {
            // UserInfo is replaced only on success with data. Otherwise the earlier value stays,
            // which ParentCenterBtnBtnClick checks.
            if (result.Success())
            {
                if (result.data != null)
                {
                    DataManager.Instance.UserInfo = result.data;
                }
            }
        }

        protected override void OnHideOver()
        {
            base.OnHideOver();
            // CreateItem appends new entries on every show, so returning them here keeps them from
            // piling up in content.
            Extension.PutBackPool(content, gameItemPool);
        }

        void CreateItem(List<LessonInfo> info)
        {
            int lengt = info.Count;
            for (int i = 0; i < lengt; i++)
            {
                // Each lesson contributes only its first section.
                SectionInfo sectionInfo = info[i].sections[0];
                var item = gameItemPool.GetObject().GetComponent<GameSelectItem>();
                // Even rows use Red and odd use Blue, for example rows 0, 1, 2 give Red, Blue,
                // Red.
                GameSelectItemTypeEnum itemType = i % 2 == 0 ? GameSelectItemTypeEnum.Red : GameSelectItemTypeEnum.Blue;
                item.Init(sectionInfo, itemType);
                var tr = item.transform;
                // Passing false keeps the item's local layout values under content, and its scale
                // is then reset to one.
                tr.SetParent(content, false);
                tr.localScale = Vector3.one;
            }
        }


        private void ParentCenterBtnBtnClick()
        {
            // Without user info the button does nothing.
            if(DataManager.Instance.UserInfo == null)
            {
                return;
            }
            UIManager.Show<HMView_ParentsCenter>();
        }


    }
}
