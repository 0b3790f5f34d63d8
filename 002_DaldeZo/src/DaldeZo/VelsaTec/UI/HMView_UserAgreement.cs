/*
 * Shows the user agreement in portrait. Agreeing hides the agreement panel, attaches a
 * DeviceInfoBehaviour and initialises the plugin helper. Cancelling opens a hint panel, whose
 * agree button returns to the agreement and whose cancel button quits the application. Clicking a
 * link inside the agreement text opens its link ID as a URL in HMView_UIWeb.
 */
using LightKit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.Plugins;

namespace DaldeZo.VelsaTec.UI{
    [ViewPath("Assets/Resource/RuntimeRes/Preload/Prefabs/HMView/UserAgreementView/HMView_UserAgreement_NewUI.prefab")]
    public class HMView_UserAgreement:ViewBase,IPointerClickHandler{
        [TransformPath("BG/SafeAreaRoot/Agreement")]
        private Transform agreementPanel;
        [TransformPath("BG/SafeAreaRoot/Agreement/AgreeBtn")]
        private Button agreenBtn;
        [TransformPath("BG/SafeAreaRoot/Agreement/CancelBtn")]
        private Button cancelBtn;
        [TransformPath("BG/SafeAreaRoot/Agreement/Content")]
        private TextMeshProUGUI contentText;

        [TransformPath("BG/SafeAreaRoot/HintPanel")]
        private Transform hintPanel;
        [TransformPath("BG/SafeAreaRoot/HintPanel/AgreeBtn")]
        private Button hintAgreenBtn;
        [TransformPath("BG/SafeAreaRoot/HintPanel/CancelBtn")]
        private Button hintCancelBtn;

        [TransformPath("BG/SafeAreaRoot")] private RectTransform safeAreaRoot;

        protected override void OnAwake(object data){
            agreenBtn.onClick.AddListener(AgreenBtnClick);
            cancelBtn.onClick.AddListener(CcancelBtnClick);
            
            hintAgreenBtn.onClick.AddListener(HintAgreenBtnClick);
            hintCancelBtn.onClick.AddListener(HintCcancelBtnClick);
        }

        /// <summary>
        /// Each show starts on the agreement panel with the hint panel hidden.
        /// </summary>
        protected override void OnShow(object data){
            UIManager.ChangeOrientation(isLandScape: false, null);
            hintPanel.gameObject.SetActive(false);
            agreementPanel.gameObject.SetActive(true);
            // 不能放在awake里面，因为在awake里面执行了一次后就会失活和隐藏，后续就不会走这个函数了
            safeAreaRoot.NotchUISafeAreaSize();
        }

        /// <summary>
        /// Only the agreement panel is hidden, not this view. The device-info and plugin steps run
        /// only once consent is given.
        /// </summary>
        private void AgreenBtnClick(){
            agreementPanel.gameObject.SetActive(false);
            // 获取并上报设备信息
            gameObject.AddComponent<DeviceInfoBehaviour>();
            // 埋点监控
            BuglyPluginHelper.Init(true);
        }

        /// <summary>
        /// The agreement panel is left active while the hint panel is shown.
        /// </summary>
        private void CcancelBtnClick(){
            hintPanel.gameObject.SetActive(true);
        }

        private void HintAgreenBtnClick(){
            agreementPanel.gameObject.SetActive(true);
            hintPanel.gameObject.SetActive(false);
        }

        private void HintCcancelBtnClick(){
            Application.Quit();
        }

        // 实现 IPointerClickHandler 接口
        public void OnPointerClick(PointerEventData eventData){
            // 获取鼠标点击的位置（点击事件发生时的坐标）
            Vector3 mousePosition = new Vector3(eventData.position.x, eventData.position.y, 0);

            // 调用 TMP 工具函数来检测点击的链接
            int linkIndex = TMPro.TMP_TextUtilities.FindIntersectingLink(contentText, mousePosition, UIManager.GetUICamera());
            // FindIntersectingLink returns -1 when the click hits no link. Otherwise the index
            // selects the link's entry in the text's link info.
            if (linkIndex > -1){
                // 获取点击链接的文本（链接的 URL）
                TMP_LinkInfo linkInfo = contentText.textInfo.linkInfo[linkIndex];

                UIWebViewData uiWebViewData = new UIWebViewData();
                // The link ID from the text markup is used directly as a remote URL. Setting
                // isLoca to false keeps it from being treated as a streaming-asset path.
                uiWebViewData.url = linkInfo.GetLinkID();
                uiWebViewData.isLoca = false;
                uiWebViewData.immediately = true;
                uiWebViewData.closeText="关闭";
                UIManager.Show<HMView_UIWeb>(uiWebViewData);
            }
        }
    }
}
