/*
 * Shows web pages in one UniWebView kept under a root object that survives scene loads. Init
 * builds that root. ShowWeb then creates the content object and the web view on first use, reuses
 * them later, and stores the current WebViewDomain for the event handlers. A page appears at once
 * when immediate is set; otherwise it slides in from the bottom once loading starts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/******
* 2019/8/22
* WebView管理器
* 加载网页*/

namespace DaldeZo.VelsaTec.Common.Manager
{
    public class WebViewManager : Singleton<WebViewManager>
    {
        /// <summary>
        /// web and webContent are built on the first ShowWeb and reused afterwards, so the rect of
        /// that first domain sets the layout.
        /// </summary>
        UniWebView web;
        Transform webRoot;
        RectTransform webContent;

        //记录信息
        private WebViewDomain webViewDomain;

        /// <summary>
        /// 初始化Web，先创建一个root节点用于保存
        /// </summary>
        public override void Init()
        {
            CreateWebRoot();
        }
        private void CreateWebRoot()
        {
            webRoot = new GameObject("WebViewRoot").transform;
            // The content object and web view hang under this root, so they also survive scene
            // loads.
            UnityEngine.Object.DontDestroyOnLoad(webRoot.gameObject);
            webRoot.localScale = Vector3.one;
            webRoot.localPosition = Vector3.zero;
        }
        private void CreateWebContent()
        {
            var go = new GameObject("WebContent");
            webContent = go.AddComponent<RectTransform>();
            webContent.SetParent(webRoot);
            webContent.localScale = Vector3.one;
            webContent.localPosition = Vector3.zero;
        }
        void CreateWeb(RectTransform rect)
        {
            // The component goes on webContent, not on webRoot. Layout comes either from the
            // caller's rect or from a full-screen frame.
            web = webContent.gameObject.AddComponent<UniWebView>();
            if (rect != null)
            {
                web.ReferenceRectTransform = rect;
            }
            else
            {
                // With no reference rect (one would override Frame), the frame is the whole screen in
                // pixels, starting at the origin.
                web.ReferenceRectTransform = null;
                web.Frame = new Rect(0, 0, Screen.width, Screen.height);
            }
        }



        /// <summary>
        /// 加载URL，连接打开成功后设置成功UI显示
        /// </summary>
        /// <param name="domain"></param>
        public void ShowWeb(WebViewDomain domain)
        {
            // It is stored before loading because the handlers run later and read this domain's
            // callbacks.
            webViewDomain = domain;
            if (webContent == null)
            {
                CreateWebContent();
            }
            if (web == null)
            {
                CreateWeb(domain.rect);
            }
            web.SetBackButtonEnabled(domain.backButtonEnabled);
            web.Load(webViewDomain.url, false, null);


            // Removing before adding keeps one subscription when ShowWeb runs more than once.
            web.OnShouldClose -= Web_OnShouldClose;
            web.OnShouldClose += Web_OnShouldClose;

            if (webViewDomain.immediately)
            {
                web.Show(false);
            }
            else
            {
                // This handler is not removed afterwards, so it keeps running on later page
                // starts.
                web.OnPageStarted -= Web_OnPageStarted;
                web.OnPageStarted += Web_OnPageStarted;
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void HideWeb()
        {
            // Hides without animation and, unlike the close handler, keeps the domain, its
            // callbacks and the cache. It needs an earlier ShowWeb to have created web.
            web.Hide(false);
        }

        bool Web_OnShouldClose(UniWebView webView)
        {
            // Slides out to the bottom over 0.35 seconds, then clears the cache, runs the close
            // callback and drops the domain so its callbacks stop firing.
            webView.Hide(true, UniWebViewTransitionEdge.Bottom, 0.35f);
            webView.CleanCache();
            webViewDomain?.onCloseAct?.Invoke();
            webViewDomain = null;
            // Returning true lets the close go ahead.
            return true;
        }

        void Web_OnPageStarted(UniWebView webView, string url)
        {
            // Slides in from the bottom over 0.35 seconds as soon as loading starts, before the
            // page finishes.
            webView.Show(true, UniWebViewTransitionEdge.Bottom, 0.35f);
            webViewDomain?.onStartAct?.Invoke();
        }

        void Web_OnPageFinished(UniWebView webView, int statusCode, string url)
        {
            webView.Show(false, UniWebViewTransitionEdge.None, 0.40f);
        }
        public class WebViewDomain
        {
            //显示RT
            public RectTransform rect;
            //URL地址
            public string url;
            //立即显示，就不加延迟
            public bool immediately;
            //返回是否打开
            public bool backButtonEnabled;
            //关闭时的操作
            public Action onCloseAct;
            //启动时的操作
            public Action onStartAct;
            /// <summary>
            /// Only the URL and the immediate flag are required; a null rect means a full-screen
            /// frame, and the back button stays off unless asked for.
            /// </summary>
            public WebViewDomain(string webURL, bool isImmediately, RectTransform r = null, Action startAct = null, Action closeAct = null, bool isBackButtonEnabled = false)
            {
                rect = r;
                url = webURL;
                immediately = isImmediately;
                onStartAct = startAct;
                onCloseAct = closeAct;
                backButtonEnabled = isBackButtonEnabled;
            }
        }
    }
}
