// Stand-in helper of Unity's UI: where a UI node is on screen (through its root canvas and that canvas's camera)
// and the way back from a screen point to a rect's local space. Shared by the pointer dispatch, sliders,
// scroll views and TextMeshPro link tests.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    internal static class UIGeometry
    {
        /// <summary>False while a prefab asset is being read: its controls' setters then send no callbacks.</summary>
        public static bool InScene(Component c) => c.gameObject != null && !c.gameObject.isAsset;

        public static Canvas RootCanvas(Transform t)
        {
            Canvas found = null;
            for (var p = t; p != null; p = p.parent)
            {
                var c = p.GetComponent<Canvas>();
                if (c != null && c.enabled) found = c;
            }
            return found;
        }

        /// <summary>The camera events on this node are seen through: null for an overlay canvas.</summary>
        public static Camera EventCamera(Transform t)
        {
            var canvas = RootCanvas(t);
            if (canvas == null) return Camera.main;
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null) return null;
            return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
        }

        public static Vector2 WorldToScreen(Camera cam, Vector3 world)
        {
            if (cam == null) return new Vector2(world.x, world.y);
            var s = cam.WorldToScreenPoint(world);
            return new Vector2(s.x, s.y);
        }

        public static Vector3 ScreenToWorld(Camera cam, Vector2 screen, float worldZ)
        {
            if (cam == null) return new Vector3(screen.x, screen.y, worldZ);
            var w = cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0f));
            return new Vector3(w.x, w.y, worldZ);
        }

        public static Vector2 ScreenToLocal(RectTransform rt, Vector2 screen, Camera cam)
        {
            var local = rt.InverseTransformPoint(ScreenToWorld(cam, screen, rt.position.z));
            return new Vector2(local.x, local.y);
        }

        public static Vector2 ScreenToLocal(RectTransform rt, Vector2 screen) => ScreenToLocal(rt, screen, EventCamera(rt));

        /// <summary>The screen point of a node: its rect's centre, or its position for a plain Transform.</summary>
        public static Vector2 ScreenPoint(Transform t)
        {
            var world = t is RectTransform rt ? rt.TransformPoint(rt.rect.center) : t.position;
            return WorldToScreen(EventCamera(t), world);
        }

        public static Vector2 LocalToScreen(RectTransform rt, Vector2 local) => WorldToScreen(EventCamera(rt), rt.TransformPoint(local));

        /// <summary>CanvasGroups from the node up (stopping after one that ignores its parents) that allow it.</summary>
        public static bool GroupsAllow(Transform t, bool interaction, bool raycasts)
        {
            for (var p = t; p != null; p = p.parent)
            {
                bool ignoreParents = false;
                foreach (var g in p.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (interaction && !g.interactable) return false;
                    if (raycasts && !g.blocksRaycasts) return false;
                    ignoreParents |= g.ignoreParentGroups;
                }
                if (ignoreParents) break;
            }
            return true;
        }

        public static float Alpha(Transform t)
        {
            float a = 1f;
            for (var p = t; p != null; p = p.parent)
            {
                bool ignoreParents = false;
                foreach (var g in p.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    a *= g.alpha;
                    ignoreParents |= g.ignoreParentGroups;
                }
                if (ignoreParents) break;
            }
            return a;
        }
    }
}
