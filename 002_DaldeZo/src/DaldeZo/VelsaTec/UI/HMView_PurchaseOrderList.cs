/*
 * Lists the purchase orders handed in through Domain: each PaymentInfo gets a pooled
 * PurchaseOrderItem under ItemParent, and the title says whether there are any orders. Disabling
 * the view returns the items to the pool.
 */
using System.Collections.Generic;
using LightKit.UI;
using UnityEngine;
using DaldeZo.VelsaTec.Common.Manager;
using TMPro;
using UnityEngine.UI;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_PurchaseOrderList/HMView_PurchaseOrderList.prefab")]
    public class HMView_PurchaseOrderList : ViewBase
    {
        public Button BackBtn;
        public TextMeshProUGUI ContentTitleText;
        public Transform ItemParent;

        /// <summary>
        /// Prefab path for the pool that OnAwake fetches under the name "PurchaseOrderItem".
        /// </summary>
        string PurchaseOrderItemPath = "Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_PurchaseOrderList/PurchaseOrderItem.prefab";

        ObjectPoolData poolData;

        /// <summary>
        /// Looks up the child on every access.
        /// </summary>
        public override RectTransform SafeRect => transform.Find("BG/SafeAreaRoot").GetComponent<RectTransform>();

        protected override void OnAwake(object data)
        {
            poolData = Singleton<ObjectPoolManager>.Instance.TryGetPool("PurchaseOrderItem",PurchaseOrderItemPath);
            this.BackBtn.onClick.AddListener(this.BackBtnClick);
        }

        private void OnDisable()
        {
            // Returning the rows here means the next show starts empty instead of adding to the
            // old rows.
            ItemParent.PutBackPool(poolData);
        }

        protected override void OnShow(object data)
        {
            this.SafeRect.NotchUISafeAreaSize();
            // Any other kind of data leaves the list and the title unchanged; infos must not be
            // null.
            if (data is Domain)
            {
                Domain domain = data as Domain;

                if (domain.infos.Count > 0)
                {
                    for (int i = 0; i < domain.infos.Count; i++)
                    {
                        GameObject item = poolData.GetObject();
                        item.transform.SetParent(ItemParent);
                        // SetParent keeps the world position by default, so the local scale and
                        // position are reset after reparenting.
                        item.transform.localScale = Vector3.one;
                        item.transform.localPosition = Vector3.zero;

                        item.GetComponent<PurchaseOrderItem>().Init(domain.infos[i]);

                    }

                    ContentTitleText.text = " 已购买";

                }
                else
                {
                    ContentTitleText.text = "无订单记录";
                }


            }
            
            
        }

        void BackBtnClick()
        {
            UIManager.Hide<HMView_PurchaseOrderList>();
        }

        public class Domain
        {
            public List<PaymentInfo> infos;
        }
    }
}
