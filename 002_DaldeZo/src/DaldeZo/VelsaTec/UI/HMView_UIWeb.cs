/*
 * Shows a web page inside a fixed content area with a close button. OnShow reads a UIWebViewData,
 * turns a local path into a streaming-asset URL when isLoca is set, and asks WebViewManager to
 * display the page in webContent. The close button runs any caller callback first, then hides the
 * web view and this view.
 */
using LightKit.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DaldeZo.VelsaTec.Common.Manager;
using TMPro;

namespace DaldeZo.VelsaTec.UI{
    [ViewPath("Assets/Resource/RuntimeRes/Preload/Prefabs/HMView/UIWebView/HMView_UIWeb.prefab")]
    public class HMView_UIWeb:ViewBase
    {
        [TransformPath("SafeAreaRoot/WebContent")]
        private RectTransform webContent;

        [TransformPath("SafeAreaRoot/BtnPanel/Button")]
        private Button btn;
        [TransformPath("SafeAreaRoot/BtnPanel/Button/Text (TMP)")]
        private TextMeshProUGUI closeBtnText;
        [TransformPath("SafeAreaRoot")] private RectTransform safeAreaRoot;
        

        protected override void OnAwake(object data)
        {
            // 暂时无其它初始化
        }

        protected override void OnShow(object data){
            // 不能放在awake里面，因为在awake里面执行了一次后就会失活和隐藏，后续就不会走这个函数了
            safeAreaRoot.NotchUISafeAreaSize();
            // Listeners are cleared on each show so callbacks from an earlier page don't pile up.
            // The caller's callback is added before HideBtnClick, so it runs first.
            btn.onClick.RemoveAllListeners();
            UIWebViewData uiWebViewData = data as UIWebViewData;
            if (uiWebViewData != null) {
                if (uiWebViewData.isLoca) {
                    string locaUrl = UniWebViewHelper.StreamingAssetURLForPath(uiWebViewData.url);
                    Singleton<WebViewManager>.Instance.ShowWeb(new WebViewManager.WebViewDomain(locaUrl,uiWebViewData.immediately,webContent,null,null));
                }else{
                    Singleton<WebViewManager>.Instance.ShowWeb(new WebViewManager.WebViewDomain(uiWebViewData.url,uiWebViewData.immediately,webContent,null,null));
                }
                
                closeBtnText.text=uiWebViewData.closeText;
                if(uiWebViewData.closeBtnCallBack!=null){
                    btn.onClick.AddListener(uiWebViewData.closeBtnCallBack);
                }
            }
            // Added even when no data was passed, so the button can always close the view.
            btn.onClick.AddListener(HideBtnClick);
        }

        private void HideBtnClick(){
            Singleton<WebViewManager>.Instance.HideWeb();
            Hide();
        }
    }
    
    /// <summary>
    /// Arguments for HMView_UIWeb. url is a streaming-assets path when isLoca is true and is used
    /// as given otherwise; closeText labels the close button.
    /// </summary>
    public class UIWebViewData{
        public string url;
        public bool isLoca;
        public bool immediately;
        public string closeText;
        public UnityAction closeBtnCallBack=null;
    }
}
