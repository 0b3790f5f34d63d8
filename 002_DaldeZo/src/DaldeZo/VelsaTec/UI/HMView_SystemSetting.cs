/*
 * Runs the settings screen: it shows the version, goes back to the parent centre, opens account
 * cancellation, and logs out after a yes/no prompt. Taps on links inside AgreementTexts open the
 * link target in the web view.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Constant;
using DaldeZo.VelsaTec.Model;
using DaldeZo.VelsaTec.Net;
using LightKit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DaldeZo.VelsaTec.UI
{
    [ViewPath("Assets/Resource/RuntimeRes/Common/Prefabs/HMView/HMView_SystemSetting/HMView_SystemSetting.prefab")]
    public class HMView_SystemSetting : ViewBase, IPointerClickHandler
    {

        public Button BackBtn;

        //注销账户
        public Button CancelTheAccountBtn;

        public Button LoginOutBtn;

        public TextMeshProUGUI VersionNumber;
        public RectTransform SafeAreaRoot;

        public TextMeshProUGUI AgreementTexts;

        protected override void OnAwake(object data)
        {
            this.BackBtn.onClick.AddListener(this.BackBtnClick);
            this.CancelTheAccountBtn.onClick.AddListener(this.CancelTheAccountBtnClick);
            this.LoginOutBtn.onClick.AddListener(this.LoginOutBtnClick);
        }

        protected override void OnShow(object data)
        {
            this.SafeAreaRoot.NotchUISafeAreaSize();

            this.VersionNumber.text = $"V {Application.version}.{AppConfig.BuildNumber}";
        }

        void BackBtnClick()
        {
            UIManager.Hide<HMView_SystemSetting>();
            UIManager.Show<HMView_ParentsCenter>();
        }

        void LoginOutBtnClick()
        {
            // LoginOut is the callback handed to the yes/no box.
            HMview_MessageBoxPanel.ShowYesNoMessage("退出登录？",LoginOut);
        }

        void CancelTheAccountBtnClick()
        {
            UIManager.Hide<HMView_SystemSetting>();
            UIManager.Show<HMView_CancelTheAccount>();
        }

        /// <summary>
        /// On a successful result, runs the same logout as the button.
        /// </summary>
        void OnCancel(NetRet<UserInfo> result)
        {
            if (result.Success())
            {
                this.LoginOut();
            }
        }

        /// <summary>
        /// The network logout goes out while the user's token is still there, then local data is
        /// cleared, the view closes and the metronome is told about the logout.
        /// </summary>
        void LoginOut()
        {
            Singleton<NetManager>.Instance.Logout();
            Singleton<DataManager>.Instance.DeletLocaData();


            UIManager.Hide<HMView_SystemSetting>();
            Singleton<EventCenter>.Instance.Broadcast(EventCenter.EventType.MetronomeLoginOut);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The tap's screen position, with z set to zero, as FindIntersectingLink expects.
            Vector3 screenSpaceWorldPoint = new Vector3(eventData.position.x,eventData.position.y,0);
            // Returns -1 when no link is under the tap; the UI camera is needed to map the screen
            // point onto the text.
            int linkTagIndex = TMP_TextUtilities.FindIntersectingLink(this.AgreementTexts,screenSpaceWorldPoint, UIManager.GetUICamera());
            if (linkTagIndex > -1)
            {
                // The link's ID is used directly as the URL to open remotely.
                TMP_LinkInfo mClickedLink = this.AgreementTexts.textInfo.linkInfo[linkTagIndex];

                UIManager.Show<HMView_UIWeb>(new UIWebViewData()
                {
                    url = mClickedLink.GetLinkID(),
                    isLoca = false,
                    immediately = true,
                    closeText = "关闭",
                    closeBtnCallBack = null
                });
            }
        }
    }
}
