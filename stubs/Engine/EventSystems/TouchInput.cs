// Stand-in of Unity's EventSystem + touch input module, for the host (start program and tests): a touch on a
// node is dispatched the way the EventSystem does it. The node must be active and hit-testable (not under a
// CanvasGroup that blocks raycasts or interaction, not shown only by graphics with raycastTarget off); pointer
// events then go to the first node from it up its parents that handles them (ExecuteEvents.GetEventHandler),
// to every enabled handler component there. A press and release on the same node is a click; a move past the
// drag threshold starts a drag (begin, drag with delta, end) and cancels the click.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class TouchInput
    {
        sealed class Touch
        {
            public PointerEventData data;
            public GameObject node;
        }

        static Touch current;
        static float lastClickTime = -10f;
        static GameObject lastClickNode;
        static int lastClickCount;

        static TouchInput()
        {
            PlayerLoop.ResetHandlers += () => { current = null; Position = Vector2.zero; lastClickNode = null; lastClickTime = -10f; lastClickCount = 0; };
        }

        /// <summary>Where the pointer is, in screen pixels; Input.mousePosition follows it.</summary>
        public static Vector2 Position
        {
            get => position;
            private set
            {
                position = value;
                Input.mousePosition = new Vector3(value.x, value.y, 0f);
            }
        }
        static Vector2 position;
        /// <summary>True while a touch is held (between Press and Release, and during a Drag).</summary>
        public static bool IsPressed => current != null;
        /// <summary>The node the held touch went down on.</summary>
        public static GameObject PressedNode => current?.node;

        /// <summary>Why the last touch was refused, or null when it was delivered.</summary>
        public static string LastRefusal { get; private set; }

        /// <summary>The screen point a touch on this node lands on: the centre of its rect.</summary>
        public static Vector2 ScreenPoint(GameObject go) => UIGeometry.ScreenPoint(go.transform);

        /// <summary>Whether a touch can reach this node, as a raycast would find it; sets LastRefusal when not.</summary>
        public static bool CanTouch(GameObject go)
        {
            LastRefusal = Refusal(go);
            if (LastRefusal != null) Debug.Log($"[touch] {(go == null ? "(none)" : go.name)} refused: {LastRefusal}");
            return LastRefusal == null;
        }

        static string Refusal(GameObject go)
        {
            if (go == null) return "no such node";
            if (!go.activeInHierarchy) return "node is inactive";
            if (!UIGeometry.GroupsAllow(go.transform, false, true)) return "a CanvasGroup above blocks raycasts";
            if (!UIGeometry.GroupsAllow(go.transform, true, false)) return "a CanvasGroup above is not interactable";
            var graphics = go.GetComponentsInChildren<Graphic>().Where(g => g.isActiveAndEnabled).ToList();
            if (graphics.Count > 0 && !graphics.Any(g => g.raycastTarget)) return "no graphic on it is a raycast target";
            return null;
        }

        static PointerEventData NewData(GameObject go, Vector2 pos)
        {
            var data = new PointerEventData(EventSystem.current)
            {
                position = pos, pressPosition = pos, delta = Vector2.zero, button = PointerEventData.InputButton.Left,
                eligibleForClick = true, useDragThreshold = true, pointerId = 0
            };
            var hit = new RaycastResult { gameObject = go, screenPosition = pos, worldPosition = go.transform.position };
            data.pointerCurrentRaycast = hit;
            data.pointerPressRaycast = hit;
            return data;
        }

        static void Enter(PointerEventData data, GameObject go)
        {
            data.pointerEnter = go;
            for (var t = go.transform; t != null; t = t.parent)
            {
                data.hovered.Add(t.gameObject);
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            }
        }

        static void Exit(PointerEventData data)
        {
            foreach (var h in data.hovered.ToArray())
                if (h != null) ExecuteEvents.Execute(h, data, ExecuteEvents.pointerExitHandler);
            data.hovered.Clear();
            data.pointerEnter = null;
        }

        /// <summary>Touch down on the node: enter, select, pointer down, and a potential drag.</summary>
        public static bool Press(GameObject go) => Press(go, null);

        public static bool Press(GameObject go, Vector2? at)
        {
            if (current != null) Release(current.node);
            if (!CanTouch(go)) return false;
            var pos = at ?? ScreenPoint(go);
            Position = pos;
            var data = NewData(go, pos);
            data.rawPointerPress = go;
            Enter(data, go);
            var es = EventSystem.current;
            if (es != null) es.SetSelectedGameObject(ExecuteEvents.GetEventHandler<ISelectHandler>(go), data);
            var press = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            if (press == null) press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            data.pointerPress = press;
            data.pointerClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            current = new Touch { data = data, node = go };
            return true;
        }

        /// <summary>Moves the held touch by (dx, dy) screen pixels: starts the drag past the threshold, then drags.</summary>
        public static bool Move(float dx, float dy)
        {
            if (current == null) return false;
            var data = current.data;
            var delta = new Vector2(dx, dy);
            data.position += delta;
            data.delta = delta;
            Position = data.position;
            if (data.pointerDrag == null) return true;
            if (!data.dragging)
            {
                float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10f;
                bool past = !data.useDragThreshold || (data.position - data.pressPosition).sqrMagnitude >= threshold * threshold;
                if (!past) return true;
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
                data.eligibleForClick = false;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            return true;
        }

        /// <summary>Lifts the held touch over the node: pointer up, a click if it is where the press went, drop and end drag.</summary>
        public static bool Release(GameObject go)
        {
            if (current == null) { LastRefusal = "no touch is held"; return false; }
            var data = current.data;
            current = null;
            go ??= data.rawPointerPress;
            data.delta = Vector2.zero;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickHandler = go != null && go.activeInHierarchy ? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) : null;
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
            {
                float now = Time.unscaledTime;
                data.clickCount = lastClickCount = lastClickNode == clickHandler && now - lastClickTime < 0.3f ? lastClickCount + 1 : 1;
                lastClickNode = clickHandler;
                lastClickTime = now;
                data.clickTime = now;
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            }
            if (data.dragging && go != null) ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.dropHandler);
            if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.dragging = false;
            data.pointerDrag = null;
            data.pointerPress = null;
            data.rawPointerPress = null;
            Exit(data);
            return true;
        }

        /// <summary>Press, release and click on the node.</summary>
        public static bool Tap(GameObject go)
        {
            if (!Press(go)) return false;
            return Release(go);
        }

        /// <summary>A tap on the node at a given screen point (e.g. on one word of a text).</summary>
        public static bool TapAt(GameObject go, Vector2 screenPoint)
        {
            if (!Press(go, screenPoint)) return false;
            return Release(go);
        }

        /// <summary>A tap on the first character of the TextMeshPro link with this id, as a finger on a link would.</summary>
        public static bool TapLink(GameObject go, string linkId)
        {
            var text = go == null ? null : go.GetComponent<TMP_Text>();
            var point = text == null ? null : TMP_TextUtilities.LinkScreenPoint(text, linkId);
            if (point == null) { LastRefusal = $"no link \"{linkId}\" on it"; return false; }
            return TapAt(go, point.Value);
        }

        /// <summary>
        /// A drag of (dx, dy) screen pixels starting on the node: press, then the move in steps with a frame of the
        /// player loop run after each (so Update sees the held pointer moving), then release where it ends.
        /// </summary>
        public static bool Drag(GameObject go, float dx, float dy) => Drag(go, dx, dy, 6);

        public static bool Drag(GameObject go, float dx, float dy, int steps)
        {
            if (!Press(go)) return false;
            PlayerLoop.Step(Frame);
            var total = new Vector2(dx, dy);
            float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10f;
            if (total.magnitude > threshold)
            {
                // A finger first crosses the drag threshold, then carries on: the drag starts near the press point.
                var first = total.normalized * threshold;
                Move(first.x, first.y);
                PlayerLoop.Step(Frame);
                total -= first;
            }
            steps = Math.Max(1, steps);
            for (int i = 0; i < steps; i++)
            {
                Move(total.x / steps, total.y / steps);
                PlayerLoop.Step(Frame);
            }
            return Release(go);
        }

        /// <summary>A drag from one node onto another (the distance between their screen points).</summary>
        public static bool DragTo(GameObject go, GameObject target)
        {
            if (target == null) { LastRefusal = "no such target node"; return false; }
            var d = ScreenPoint(target) - ScreenPoint(go);
            return Drag(go, d.x, d.y);
        }

        const float Frame = 1f / 60f;

        /// <summary>Types into the input field on (or above) the node: its text is replaced character by character.</summary>
        public static bool Type(GameObject go, string text)
        {
            if (!CanTouch(go)) return false;
            var field = go.GetComponent<TMP_InputField>() ?? go.GetComponentInParent<TMP_InputField>();
            if (field == null) { LastRefusal = "no input field on it"; return false; }
            if (!field.Type(text, true)) { LastRefusal = "the input field is not interactable"; return false; }
            return true;
        }

        /// <summary>What the `screen` command prints for a node: text, toggle, slider, input, image, Spine animations per track, video, or null.</summary>
        public static string Describe(GameObject go)
        {
            if (go == null) return null;
            var parts = new List<string>();
            string Quote(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\"", "\\\"") + "\"";
            var input = go.GetComponent<TMP_InputField>();
            if (input != null && input.enabled) parts.Add("input=" + Quote(input.text));
            var tmp = go.GetComponent<TMP_Text>();
            if (tmp != null && tmp.enabled && input == null) parts.Add("text=" + Quote(tmp.GetParsedText()));
            var mesh = go.GetComponent<TextMesh>();
            if (mesh != null) parts.Add("text=" + Quote(mesh.text));
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null && toggle.enabled) parts.Add("toggle=" + (toggle.isOn ? "on" : "off") + (toggle.IsInteractable() ? "" : " (disabled)"));
            var slider = go.GetComponent<Slider>();
            if (slider != null && slider.enabled) parts.Add("slider=" + slider.value.ToString("0.###", CultureInfo.InvariantCulture));
            var button = go.GetComponent<Button>();
            if (button != null && (!button.enabled || !button.IsInteractable())) parts.Add("button (disabled)");
            else if (button != null) parts.Add("button");
            var image = go.GetComponent<Image>();
            if (image != null && image.enabled && image.sprite != null)
                parts.Add("image=" + image.sprite.name + (image.type == Image.Type.Filled ? " fill=" + image.fillAmount.ToString("0.###", CultureInfo.InvariantCulture) : ""));
            var sliced = go.GetComponent<SlicedFilledImage>();
            if (sliced != null && sliced.enabled) parts.Add("fill=" + sliced.fillAmount.ToString("0.###", CultureInfo.InvariantCulture));
            var raw = go.GetComponent<RawImage>();
            if (raw != null && raw.enabled && raw.texture != null) parts.Add("image=" + raw.texture.name);
            var spine = go.GetComponent<Spine.Unity.SkeletonAnimation>();
            var tracks = spine != null && spine.enabled ? spine.state?.Tracks : null;
            if (tracks != null && tracks.Count > 0)
                parts.Add("spine=" + string.Join("+", tracks.Items.Take(tracks.Count).Select(e => e == null || e.IsEmptyAnimation ? "-" : e.Animation.Name)));
            var video = go.GetComponent<Video.VideoPlayer>();
            if (video != null && video.clip != null)
                parts.Add("video=" + video.clip.name + (video.isPlaying ? " playing " : " stopped ") + video.time.ToString("0.0", CultureInfo.InvariantCulture) + "/" + video.length.ToString("0.0", CultureInfo.InvariantCulture));
            if (parts.Count == 0) return null;
            if (UIGeometry.Alpha(go.transform) <= 0f) parts.Add("(invisible)");
            return string.Join(" ", parts);
        }
    }
}
