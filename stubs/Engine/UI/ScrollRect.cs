// Stand-in of UnityEngine.UI.ScrollRect: the content moves with a drag inside the viewport, its normalized
// position is read from and written to where the content's rect lies against the viewport's, and after a drag
// an Elastic or Clamped view brings the content back inside its bounds. No inertia is simulated.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f;
        /// <summary>
        /// m_Inertia and m_DecelerationRate are stored but never read here: the content stops as
        /// soon as the drag ends, unlike Unity, which lets it coast on and slow down.
        /// </summary>
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        [NonSerialized] Vector2 pointerStart, contentStart, velocityValue;
        [NonSerialized] bool dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        /// <summary>
        /// velocity is only what was last assigned, or zero; Unity computes it each frame from the
        /// content's movement.
        /// </summary>
        public Vector2 velocity { get => velocityValue; set => velocityValue = value; }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        /// <summary>The content's rect in the view's local space; a content smaller than the view is widened around its pivot.</summary>
        void ContentBounds(out Vector2 min, out Vector2 max)
        {
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            foreach (var c in corners)
            {
                var l = viewRect.InverseTransformPoint(c);
                min = Vector2.Min(min, l);
                max = Vector2.Max(max, l);
            }
            var view = viewRect.rect.size;
            var size = max - min;
            for (int a = 0; a < 2; a++)
            {
                float excess = view[a] - size[a];
                if (excess <= 0f) continue;
                float p = m_Content.pivot[a];
                min[a] -= excess * p;
                max[a] += excess * (1f - p);
            }
        }

        float GetNormalized(int axis)
        {
            if (m_Content == null) return 0f;
            ContentBounds(out var cmin, out var cmax);
            var v = viewRect.rect;
            float vmin = axis == 0 ? v.xMin : v.yMin;
            float hidden = (cmax[axis] - cmin[axis]) - (axis == 0 ? v.width : v.height);
            if (hidden <= 0.0001f) return vmin > cmin[axis] + 0.0001f ? 1f : 0f;
            return (vmin - cmin[axis]) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            if (m_Content == null) return;
            ContentBounds(out var cmin, out var cmax);
            var v = viewRect.rect;
            float hidden = (cmax[axis] - cmin[axis]) - (axis == 0 ? v.width : v.height);
            float targetMin = (axis == 0 ? v.xMin : v.yMin) - value * hidden;
            float delta = targetMin - cmin[axis];
            if (Mathf.Abs(delta) < 0.001f) return;
            var move = axis == 0 ? new Vector2(delta, 0f) : new Vector2(0f, delta);
            MoveContent(move);
        }

        /// <summary>Moves the content by a distance given in the view's local space.</summary>
        void MoveContent(Vector2 viewDelta)
        {
            var world = viewRect.TransformVector(viewDelta);
            var parent = m_Content.parent;
            var local = parent != null ? parent.InverseTransformVector(world) : world;
            m_Content.localPosition += local;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        public void StopMovement() => velocityValue = Vector2.zero;

        /// <summary>How far the content (moved by delta) must go to sit inside the view on the scrolling axes.</summary>
        Vector2 OutOfBounds(Vector2 delta)
        {
            ContentBounds(out var cmin, out var cmax);
            var v = viewRect.rect;
            var offset = Vector2.zero;
            for (int a = 0; a < 2; a++)
            {
                if (a == 0 ? !m_Horizontal : !m_Vertical) continue;
                float lo = cmin[a] + delta[a], hi = cmax[a] + delta[a];
                float vlo = a == 0 ? v.xMin : v.yMin, vhi = a == 0 ? v.xMax : v.yMax;
                if (lo > vlo) offset[a] = vlo - lo;
                else if (hi < vhi) offset[a] = vhi - hi;
            }
            return offset;
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => velocityValue = Vector2.zero;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            pointerStart = UIGeometry.ScreenToLocal(viewRect, eventData.position, eventData.pressEventCamera);
            contentStart = Vector2.zero;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            var local = UIGeometry.ScreenToLocal(viewRect, eventData.position, eventData.pressEventCamera);
            var total = local - pointerStart;
            var step = total - contentStart;
            if (!m_Horizontal) step.x = 0f;
            if (!m_Vertical) step.y = 0f;
            // Elastic content follows the pointer past its bounds without resistance here, unlike
            // Unity, which damps the overshoot while dragging.
            if (m_MovementType == MovementType.Clamped) step += OutOfBounds(step);
            if (step.sqrMagnitude < 1e-8f) return;
            contentStart += step;
            MoveContent(step);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) dragging = false;
        }

        protected virtual void LateUpdate()
        {
            if (dragging || m_Content == null || m_MovementType == MovementType.Unrestricted) return;
            var offset = OutOfBounds(Vector2.zero);
            if (offset.sqrMagnitude < 0.0001f) return;
            float k = m_MovementType == MovementType.Clamped || m_Elasticity <= 0f ? 1f : Mathf.Clamp01(Time.unscaledDeltaTime / m_Elasticity);
            // The return here moves a fixed share of the offset each frame and snaps once the
            // offset is under one unit, rather than easing back with SmoothDamp as Unity does.
            MoveContent(offset.sqrMagnitude < 1f ? offset : offset * k);
        }

        protected override void OnDisable() => dragging = false;
    }
}
