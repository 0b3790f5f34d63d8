// Stand-in of the UniWebView plug-in (a native web view): it reports the URL it loads and its showing and
// hiding; the page "starts" and "finishes" in the following frames. Close() is the phone's back button.
using System;
using UnityEngine;

public enum UniWebViewTransitionEdge { None, Top, Left, Bottom, Right }

public class UniWebView : MonoBehaviour
{
    public delegate void PageStartedDelegate(UniWebView webView, string url);
    public delegate void PageFinishedDelegate(UniWebView webView, int statusCode, string url);
    public delegate bool ShouldCloseDelegate(UniWebView webView);

    public event PageStartedDelegate OnPageStarted;
    public event PageFinishedDelegate OnPageFinished;
    public event ShouldCloseDelegate OnShouldClose;

    public RectTransform ReferenceRectTransform { get; set; }
    public Rect Frame { get; set; }
    public string Url { get; private set; }
    public bool Visible { get; private set; }
    public bool BackButtonEnabled { get; private set; } = true;

    public void SetBackButtonEnabled(bool enabled) => BackButtonEnabled = enabled;

    public void Load(string url, bool skipEncoding = false, string readAccessURL = null)
    {
        Url = url;
        Debug.Log($"[UniWebView] load {url}");
        PlayerLoop.Post(() =>
        {
            if (this == null) return;
            OnPageStarted?.Invoke(this, url);
            PlayerLoop.Post(() => { if (this != null) OnPageFinished?.Invoke(this, 200, url); });
        });
    }

    /// <summary>
    /// Fade, edge and duration are ignored and completionHandler runs at once, whereas UniWebView
    /// animates such a transition and calls the handler when it ends.
    /// </summary>
    public bool Show(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null)
    {
        Visible = true;
        Debug.Log($"[UniWebView] show {Url}");
        completionHandler?.Invoke();
        return true;
    }

    public bool Hide(bool fade = false, UniWebViewTransitionEdge edge = UniWebViewTransitionEdge.None, float duration = 0.4f, Action completionHandler = null)
    {
        Visible = false;
        Debug.Log($"[UniWebView] hide {Url}");
        completionHandler?.Invoke();
        return true;
    }

    /// <summary>
    /// Empty here; UniWebView clears the web view's cache.
    /// </summary>
    public void CleanCache() { }

    /// <summary>The back button: the view closes when OnShouldClose allows it.</summary>
    public void Close()
    {
        if (BackButtonEnabled && (OnShouldClose?.Invoke(this) ?? true)) Hide();
    }
}

public static class UniWebViewHelper
{
    public static string StreamingAssetURLForPath(string path) => "file://" + System.IO.Path.Combine(Application.streamingAssetsPath, path);
}
