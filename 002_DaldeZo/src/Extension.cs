using System;
using System.Globalization;
using DaldeZo.VelsaTec.Common.Manager;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VEngine;

/// <summary>
/// The app's shared helpers, written as extension methods where the callers use them so.
/// </summary>
public static class Extension
{
    /// <summary>
    /// Starts a size check of the given download groups; callback runs when it is done.
    /// </summary>
    public static void GetDownloadSize(out GetDownloadSize getDownloadSize, Action<Operation> callback, params string[] groups)
    {
        getDownloadSize = Versions.GetDownloadSizeAsync(GetDownloadSizeMode.Groups, groups);
        getDownloadSize.completed += callback;
    }

    public static void ChangeOrientation(bool isLandscape)
    {
        UnityEngine.Screen.orientation = isLandscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
    }

    public static bool CheckIsLandscape()
    {
        return UnityEngine.Screen.width > UnityEngine.Screen.height;
    }

    /// <summary>
    /// Fits the rect to the screen's safe area, so a notch covers none of its content.
    /// </summary>
    public static void NotchUISafeAreaSize(this RectTransform rect)
    {
        if (rect == null)
        {
            return;
        }
        var safeArea = UnityEngine.Screen.safeArea;
        rect.anchorMin = new Vector2(safeArea.xMin / UnityEngine.Screen.width, safeArea.yMin / UnityEngine.Screen.height);
        rect.anchorMax = new Vector2(safeArea.xMax / UnityEngine.Screen.width, safeArea.yMax / UnityEngine.Screen.height);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Returns every child of parent to the pool.
    /// </summary>
    public static void PutBackPool(this Transform parent, ObjectPoolData pool)
    {
        if (parent == null || pool == null)
        {
            return;
        }
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            pool.Recycle(parent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Opens the app-market page of the package, or the URL when no package is named.
    /// </summary>
    public static void JumpToMarket(string url, string marketPackage)
    {
        Application.OpenURL(string.IsNullOrEmpty(marketPackage) ? url : "market://details?id=" + marketPackage);
    }

    /// <summary>
    /// The text of the language table's entry, filled with the arguments.
    /// </summary>
    public static string GetLanguageById(this int id, params string[] args)
    {
        return Singleton<ConfigManager>.Instance.GetCurLan(id, args);
    }

    /// <summary>
    /// The component's own text, followed by the extra text.
    /// </summary>
    public static string GetLanguage(this TextMesh text, string extra)
    {
        return text.text + extra;
    }

    public static string GetLanguage(this TMPro.TextMeshProUGUI text, string extra)
    {
        return text.text + extra;
    }

    public static string FastEnumToString(this Enum value)
    {
        return Enum.GetName(value.GetType(), value) ?? value.ToString();
    }

    public static Color ToColor(string hex)
    {
        hex = hex.TrimStart('#');
        byte Part(int index) => index + 2 <= hex.Length ? byte.Parse(hex.Substring(index, 2), NumberStyles.HexNumber) : (byte)255;
        return new Color32(Part(0), Part(2), Part(4), Part(6));
    }

    /// <summary>
    /// The rect's corners on screen, as seen by the camera.
    /// </summary>
    public static Rect RectTransToScreenPos(this RectTransform rect, Camera camera)
    {
        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        Vector2 min = camera != null ? (Vector2)camera.WorldToScreenPoint(corners[0]) : (Vector2)corners[0];
        Vector2 max = camera != null ? (Vector2)camera.WorldToScreenPoint(corners[2]) : (Vector2)corners[2];
        return new Rect(min, max - min);
    }

    public static void AddListener(this Button button, UnityAction call)
    {
        button.onClick.AddListener(call);
    }

    public static void RemoveAllListeners(this Button button)
    {
        button.onClick.RemoveAllListeners();
    }

    public static T GetOrAddComponent<T>(this GameObject go) where T : Component
    {
        var component = go.GetComponent<T>();
        return component != null ? component : go.AddComponent<T>();
    }

    /// <summary>
    /// Shows or hides the group at once: visible groups also take touches.
    /// </summary>
    public static void SetStatus(this CanvasGroup group, bool open)
    {
        group.alpha = open ? 1 : 0;
        group.interactable = open;
        group.blocksRaycasts = open;
    }

    /// <summary>
    /// Fades the group in or out, then sets it as SetStatus does and calls done.
    /// </summary>
    public static void SetStatusAnim(this CanvasGroup group, bool open, float duration = 0.3f, bool ignoreTimeScale = true, Action done = null)
    {
        group.DOKill();
        group.interactable = false;
        group.blocksRaycasts = open;
        DOTween.To(() => group.alpha, alpha => group.alpha = alpha, open ? 1 : 0, duration).SetTarget(group).SetUpdate(ignoreTimeScale).OnComplete(() =>
        {
            group.SetStatus(open);
            done?.Invoke();
        });
    }

    /// <summary>
    /// Scales the full-screen video renderer (a unit quad) so a 16:9 video covers the screen.
    /// </summary>
    public static void SetVideoPlayerScale(this Transform render)
    {
        var camera = Camera.main;
        float height = camera != null ? camera.orthographicSize * 2 : 10;
        float width = height * UnityEngine.Screen.width / UnityEngine.Screen.height;
        float scale = Mathf.Max(width / 16f, height / 9f);
        render.localScale = new Vector3(16f * scale, 9f * scale, 1);
    }
}
