// Stand-in of UnityEngine.Canvas, CanvasGroup, UnityEngine.UI.CanvasScaler and GraphicRaycaster. A screen-space
// root canvas is sized to the screen (divided by the scaler's factor) and placed where its camera (or, for an
// overlay, the screen's pixels) sees it; this and the layout pass run once a frame after LateUpdate.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour, IEnableHandler, IDestroyHandler
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        /// <summary>
        /// The ID and the name are independent properties here, so setting one leaves the other
        /// unchanged. In Unity, sortingLayerID and sortingLayerName refer to the same sorting
        /// layer, and setting either one changes both.
        /// </summary>
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool pixelPerfect { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int targetDisplay { get; set; }
        float scale = 1f;
        public float scaleFactor { get => scale; set => scale = Mathf.Max(0.0001f, value); }

        public bool isRootCanvas
        {
            get
            {
                for (var p = transform.parent; p != null; p = p.parent)
                    if (p.GetComponent<Canvas>() is Canvas c && c.enabled) return false;
                return true;
            }
        }
        public Canvas rootCanvas => UIGeometry.RootCanvas(transform) ?? this;
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);

        /// <summary>Runs the canvas pass now: root canvases placed, pending layouts rebuilt.</summary>
        public static void ForceUpdateCanvases() => CanvasUpdate.Run();

        void IEnableHandler.OnEnabledChanged(bool on)
        {
            if (on) { CanvasUpdate.Register(this); if (isRootCanvas) CanvasUpdate.PlaceRoot(this); }
            else CanvasUpdate.Unregister(this);
        }

        void IDestroyHandler.OnDestroyed() => CanvasUpdate.Unregister(this);
    }

    public sealed class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;
        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public float scaleFactor = 1f;
        /// <summary>
        /// The canvas never receives this value or defaultSpriteDPI in this stub. In Unity, the
        /// scaler also sets the canvas's referencePixelsPerUnit; in ConstantPhysicalSize mode it
        /// scales that value by the target DPI over defaultSpriteDPI.
        /// </summary>
        public float referencePixelsPerUnit = 100f;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight;
        public Unit physicalUnit = Unit.Points;
        public float fallbackScreenDPI = 96f;
        public float defaultSpriteDPI = 96f;

        /// <summary>The factor the canvas gets for the current screen size.</summary>
        internal float ComputeScale()
        {
            float w = Screen.width, h = Screen.height;
            switch (uiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                    if (referenceResolution.x <= 0f || referenceResolution.y <= 0f) return 1f;
                    float sx = w / referenceResolution.x, sy = h / referenceResolution.y;
                    switch (screenMatchMode)
                    {
                        case ScreenMatchMode.Expand: return Mathf.Min(sx, sy);
                        case ScreenMatchMode.Shrink: return Mathf.Max(sx, sy);
                        default:
                            // Blend in log space, so matching halfway between a 2x and a 0.5x axis gives 1.
                            float lw = Mathf.Log(sx, 2f), lh = Mathf.Log(sy, 2f);
                            return Mathf.Pow(2f, Mathf.Lerp(lw, lh, matchWidthOrHeight));
                    }
                case ScaleMode.ConstantPhysicalSize:
                    float dpi = Screen.dpi > 0 ? Screen.dpi : fallbackScreenDPI;
                    float perInch = physicalUnit switch { Unit.Centimeters => 2.54f, Unit.Millimeters => 25.4f, Unit.Inches => 1f, Unit.Points => 72f, _ => 6f };
                    return dpi / perInch;
                default:
                    return scaleFactor;
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }
        public bool ignoreReversedGraphics = true;
        public BlockingObjects blockingObjects = BlockingObjects.None;
    }

    /// <summary>The per-frame canvas pass: places root canvases and rebuilds layouts whose inputs changed.</summary>
    internal static class CanvasUpdate
    {
        static readonly List<Canvas> canvases = new List<Canvas>();
        static readonly List<UIBehaviour> controllers = new List<UIBehaviour>();
        static readonly Dictionary<UIBehaviour, int> lastHash = new Dictionary<UIBehaviour, int>();

        static CanvasUpdate()
        {
            PlayerLoop.OnFrame += Run;
            PlayerLoop.ResetHandlers += () => { canvases.Clear(); controllers.Clear(); lastHash.Clear(); };
        }

        public static void Register(Canvas c) { if (!canvases.Contains(c)) canvases.Add(c); }
        public static void Unregister(Canvas c) => canvases.Remove(c);
        public static void Register(UIBehaviour c) { if (!controllers.Contains(c)) controllers.Add(c); }
        public static void Unregister(UIBehaviour c) { controllers.Remove(c); lastHash.Remove(c); }

        /// <summary>Makes the layout roots at or above this node rebuild on the next pass.</summary>
        public static void MarkDirty(Transform t)
        {
            foreach (var c in controllers)
                if (c != null && c.transform != null && (t.IsChildOf(c.transform) || c.transform.IsChildOf(t))) lastHash.Remove(c);
        }

        public static void Run()
        {
            foreach (var c in canvases.ToArray())
                if (c != null && c.isActiveAndEnabled && c.isRootCanvas) PlaceRoot(c);
            foreach (var c in controllers.ToArray())
            {
                if (c == null || !c.isActiveAndEnabled || !LayoutRebuilder.IsLayoutRoot(c.transform)) continue;
                var rt = (RectTransform)c.transform;
                int h = LayoutRebuilder.InputHash(rt);
                if (lastHash.TryGetValue(c, out var old) && old == h) continue;
                LayoutRebuilder.Rebuild(rt);
                lastHash[c] = LayoutRebuilder.InputHash(rt);
            }
        }

        public static void PlaceRoot(Canvas c)
        {
            if (!(c.transform is RectTransform rt)) return;
            var scaler = c.GetComponent<CanvasScaler>();
            if (c.renderMode == RenderMode.WorldSpace)
            {
                if (scaler != null && scaler.enabled) c.scaleFactor = 1f;
                return;
            }
            if (scaler != null && scaler.enabled) c.scaleFactor = scaler.ComputeScale();
            float s = c.scaleFactor, w = Screen.width, h = Screen.height;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / s, h / s);
            var cam = c.renderMode == RenderMode.ScreenSpaceCamera ? c.worldCamera : null;
            if (cam == null)
            {
                rt.localScale = new Vector3(s, s, s);
                rt.position = new Vector3(w / 2f, h / 2f, 0f);
                rt.rotation = Quaternion.identity;
                return;
            }
            float worldPerPixel = cam.orthographic ? 2f * cam.orthographicSize / h
                : 2f * c.planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / h;
            float k = worldPerPixel * s;
            rt.localScale = new Vector3(k, k, k);
            // A camera inside the canvas would move with it: then the canvas stays where it is.
            if (cam.transform.IsChildOf(rt)) return;
            rt.rotation = cam.transform.rotation;
            rt.position = cam.transform.position + cam.transform.forward * c.planeDistance;
        }
    }
}
