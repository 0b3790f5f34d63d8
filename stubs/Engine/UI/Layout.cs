// Stand-in of Unity's auto layout (UnityEngine.UI): layout elements with min/preferred/flexible sizes,
// horizontal/vertical/grid layout groups, ContentSizeFitter, LayoutElement, LayoutUtility and LayoutRebuilder.
// Sizes are handed out as the Unity manual describes: minimum sizes first, then preferred sizes as space
// allows, then the rest by flexible weight. A layout root is rebuilt in the frame pass when one of its inputs
// (children, their active state and sizes, texts, sprites, the group's settings) changed, or at once by
// LayoutRebuilder.ForceRebuildLayoutImmediate.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        public override string ToString() => $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    /// <summary>What a layout reads from a component, hashed to tell when a layout must be rebuilt.</summary>
    internal interface ILayoutInput { int LayoutInputHash(); }

    public static class LayoutUtility
    {
        static bool Live(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        /// <summary>The value of the highest-priority layout element that sets one (>= 0); the largest on a tie.</summary>
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0f;
            float best = defaultValue;
            int bestPriority = int.MinValue;
            foreach (var c in rect.GetComponents<Component>())
            {
                if (!(c is ILayoutElement e) || !Live(c)) continue;
                if (c is ILayoutIgnorer ig && ig.ignoreLayout) continue;
                float v = property(e);
                if (v < 0f) continue;
                if (e.layoutPriority > bestPriority) { best = v; bestPriority = e.layoutPriority; }
                else if (e.layoutPriority == bestPriority && v > best) best = v;
            }
            return best;
        }

        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0f);
        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0f);
    }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer, ILayoutInput
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] int m_LayoutPriority = 1;

        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
        public virtual int layoutPriority { get => m_LayoutPriority; set => m_LayoutPriority = value; }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        int ILayoutInput.LayoutInputHash() => HashCode.Combine(enabled, m_IgnoreLayout, m_MinWidth, m_MinHeight, m_PreferredWidth, m_PreferredHeight, m_FlexibleWidth, HashCode.Combine(m_FlexibleHeight, m_LayoutPriority));
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup, ILayoutInput
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        /// <summary>
        /// Setters here only store the value, whereas Unity's mark the layout for rebuild when it
        /// changes; here a change shows only in LayoutInputHash.
        /// </summary>
        public RectOffset padding { get => m_Padding; set => m_Padding = value ?? new RectOffset(); }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
        protected RectTransform rectTransform => transform as RectTransform;

        /// <summary>Active RectTransform children that take part (not ignoring layout).</summary>
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                foreach (Transform t in transform)
                {
                    if (!(t is RectTransform rt) || !t.gameObject.activeInHierarchy) continue;
                    bool ignore = t.GetComponents<Component>().Any(c => c is ILayoutIgnorer ig && ig.ignoreLayout && (!(c is Behaviour b) || b.isActiveAndEnabled));
                    if (!ignore) list.Add(rt);
                }
                return list;
            }
        }

        internal abstract void Sizes(int axis, out float min, out float preferred, out float flexible);
        internal abstract void Arrange(int axis);
        internal abstract int SettingsHash();

        float Size(int axis, int which)
        {
            Sizes(axis, out var min, out var pref, out var flex);
            return which == 0 ? min : which == 1 ? pref : flex;
        }

        public virtual float minWidth => Size(0, 0);
        public virtual float preferredWidth => Size(0, 1);
        public virtual float flexibleWidth => Size(0, 2);
        public virtual float minHeight => Size(1, 0);
        public virtual float preferredHeight => Size(1, 1);
        public virtual float flexibleHeight => Size(1, 2);
        public virtual int layoutPriority => 0;
        /// <summary>
        /// Empty here; Unity's layout groups gather their children and cache min, preferred and
        /// flexible totals in these calls, while this stub recomputes them through Sizes on every
        /// size property read.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutHorizontal() => Arrange(0);
        public virtual void SetLayoutVertical() => Arrange(1);

        int ILayoutInput.LayoutInputHash() => HashCode.Combine(enabled, m_Padding.left, m_Padding.right, m_Padding.top, m_Padding.bottom, m_ChildAlignment, SettingsHash());

        protected override void OnEnable() => CanvasUpdate.Register(this);
        protected override void OnDisable() => CanvasUpdate.Unregister(this);

        protected float AlignmentOnAxis(int axis) => axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
        protected float PaddingStart(int axis) => axis == 0 ? m_Padding.left : m_Padding.top;
        protected float PaddingTotal(int axis) => axis == 0 ? m_Padding.horizontal : m_Padding.vertical;

        protected static float Along(Vector2 v, int axis) => axis == 0 ? v.x : v.y;

        /// <summary>Puts a child at pos (from the left, or down from the top) on the axis; size null keeps its size.</summary>
        protected void SetChildAlongAxis(RectTransform child, int axis, float pos, float? size = null)
        {
            float anchor = axis == 0 ? 0f : 1f;
            var amin = child.anchorMin; var amax = child.anchorMax;
            var sd = child.sizeDelta;
            float current = Along(child.rect.size, axis);
            if (axis == 0) { amin.x = anchor; amax.x = anchor; } else { amin.y = anchor; amax.y = anchor; }
            child.anchorMin = amin;
            child.anchorMax = amax;
            float s = size ?? current;
            if (axis == 0) sd.x = s; else sd.y = s;
            child.sizeDelta = sd;
            var ap = child.anchoredPosition;
            if (axis == 0) ap.x = pos + s * child.pivot.x;
            else ap.y = -pos - s * (1f - child.pivot.y);
            child.anchoredPosition = ap;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        /// <summary>
        /// The two scale flags are never read: sizes and positions ignore each child's localScale,
        /// unlike Unity, where they scale the child's sizes.
        /// </summary>
        [SerializeField] protected bool m_ChildScaleWidth;
        [SerializeField] protected bool m_ChildScaleHeight;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
        public bool childScaleWidth { get => m_ChildScaleWidth; set => m_ChildScaleWidth = value; }
        public bool childScaleHeight { get => m_ChildScaleHeight; set => m_ChildScaleHeight = value; }
        public bool reverseArrangement { get => m_ReverseArrangement; set => m_ReverseArrangement = value; }

        protected abstract bool Vertical { get; }

        internal override int SettingsHash() => HashCode.Combine(m_Spacing, m_ChildForceExpandWidth, m_ChildForceExpandHeight, m_ChildControlWidth, m_ChildControlHeight, m_ReverseArrangement, Vertical);

        List<RectTransform> Ordered()
        {
            var list = rectChildren;
            if (m_ReverseArrangement) list.Reverse();
            return list;
        }

        void ChildSizes(RectTransform child, int axis, out float min, out float pref, out float flex)
        {
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            if (control)
            {
                min = LayoutUtility.GetMinSize(child, axis);
                pref = LayoutUtility.GetPreferredSize(child, axis);
                flex = LayoutUtility.GetFlexibleSize(child, axis);
            }
            else
            {
                // Unity takes the child's sizeDelta here; this stub takes its rect size, which
                // differs when the child's anchors are stretched on the axis.
                min = pref = Along(child.rect.size, axis);
                flex = 0f;
            }
            if (expand) flex = Mathf.Max(flex, 1f);
        }

        bool MainAxis(int axis) => (axis == 1) == Vertical;

        internal override void Sizes(int axis, out float min, out float preferred, out float flexible)
        {
            bool main = MainAxis(axis);
            min = preferred = flexible = 0f;
            var children = Ordered();
            foreach (var c in children)
            {
                ChildSizes(c, axis, out var cmin, out var cpref, out var cflex);
                if (main) { min += cmin; preferred += cpref; flexible += cflex; }
                else { min = Mathf.Max(min, cmin); preferred = Mathf.Max(preferred, cpref); flexible = Mathf.Max(flexible, cflex); }
            }
            if (main && children.Count > 1) { min += m_Spacing * (children.Count - 1); preferred += m_Spacing * (children.Count - 1); }
            float pad = PaddingTotal(axis);
            min += pad;
            preferred = Mathf.Max(min, preferred + pad);
        }

        internal override void Arrange(int axis)
        {
            float size = Along(rectTransform.rect.size, axis);
            float inner = size - PaddingTotal(axis);
            float align = AlignmentOnAxis(axis);
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            var children = Ordered();
            if (!MainAxis(axis))
            {
                foreach (var c in children)
                {
                    ChildSizes(c, axis, out var cmin, out var cpref, out var cflex);
                    float current = Along(c.rect.size, axis);
                    float cell = control ? Mathf.Clamp(inner, cmin, cflex > 0f ? size : cpref) : (cflex > 0f ? Mathf.Max(inner, current) : current);
                    float start = PaddingStart(axis) + (inner - cell) * align;
                    if (control) SetChildAlongAxis(c, axis, start, cell);
                    else SetChildAlongAxis(c, axis, start + (cell - current) * align);
                }
                return;
            }
            Sizes(axis, out var totalMin, out var totalPref, out var totalFlex);
            float pos = PaddingStart(axis);
            float flexUnit = 0f;
            float surplus = size - totalPref;
            if (surplus > 0f)
            {
                if (totalFlex <= 0f) pos += surplus * align;
                else flexUnit = surplus / totalFlex;
            }
            float t = totalPref > totalMin ? Mathf.Clamp01((size - totalMin) / (totalPref - totalMin)) : 0f;
            foreach (var c in children)
            {
                ChildSizes(c, axis, out var cmin, out var cpref, out var cflex);
                float cell = Mathf.Lerp(cmin, cpref, t) + cflex * flexUnit;
                if (control) SetChildAlongAxis(c, axis, pos, cell);
                else
                {
                    float current = Along(c.rect.size, axis);
                    SetChildAlongAxis(c, axis, pos + (cell - current) * align);
                }
                pos += cell + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool Vertical => false;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool Vertical => true;
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        public Corner startCorner { get => m_StartCorner; set => m_StartCorner = value; }
        public Axis startAxis { get => m_StartAxis; set => m_StartAxis = value; }
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }

        internal override int SettingsHash() => HashCode.Combine(m_StartCorner, m_StartAxis, m_CellSize, m_Spacing, m_Constraint, m_ConstraintCount);

        float Span(int count, int axis) => count <= 0 ? 0f : count * Along(m_CellSize, axis) + (count - 1) * Along(m_Spacing, axis);

        /// <summary>How many cells fit across the given length on an axis (at least one).</summary>
        int Fit(float length, int axis)
        {
            float step = Along(m_CellSize, axis) + Along(m_Spacing, axis);
            return step <= 0f ? int.MaxValue : Math.Max(1, (int)Mathf.Floor((length - PaddingTotal(axis) + Along(m_Spacing, axis) + 0.001f) / step));
        }

        internal override void Sizes(int axis, out float min, out float preferred, out float flexible)
        {
            int n = rectChildren.Count;
            flexible = 0f;
            if (axis == 0)
            {
                int minCols, prefCols;
                if (m_Constraint == Constraint.FixedColumnCount) minCols = prefCols = m_ConstraintCount;
                else if (m_Constraint == Constraint.FixedRowCount) minCols = prefCols = Mathf.CeilToInt(n / (float)m_ConstraintCount);
                else { minCols = 1; prefCols = Mathf.CeilToInt(Mathf.Sqrt(n)); }
                min = PaddingTotal(0) + Span(minCols, 0);
                preferred = Mathf.Max(min, PaddingTotal(0) + Span(prefCols, 0));
                return;
            }
            int rows;
            if (m_Constraint == Constraint.FixedColumnCount) rows = Mathf.CeilToInt(n / (float)m_ConstraintCount);
            else if (m_Constraint == Constraint.FixedRowCount) rows = m_ConstraintCount;
            else rows = Mathf.CeilToInt(n / (float)Fit(rectTransform.rect.width, 0));
            min = preferred = PaddingTotal(1) + Span(rows, 1);
        }

        internal override void Arrange(int axis)
        {
            var children = rectChildren;
            int n = children.Count;
            if (n == 0) return;
            var size = rectTransform.rect.size;
            int cols, rows;
            if (m_Constraint == Constraint.FixedColumnCount) { cols = m_ConstraintCount; rows = Mathf.CeilToInt(n / (float)cols); }
            else if (m_Constraint == Constraint.FixedRowCount) { rows = m_ConstraintCount; cols = Mathf.CeilToInt(n / (float)rows); }
            else { cols = Fit(size.x, 0); rows = Fit(size.y, 1); }
            int perLine, usedCols, usedRows;
            if (m_StartAxis == Axis.Horizontal)
            {
                perLine = Math.Max(1, Math.Min(cols, n));
                usedCols = perLine;
                usedRows = Mathf.CeilToInt(n / (float)perLine);
            }
            else
            {
                perLine = Math.Max(1, Math.Min(rows, n));
                usedRows = perLine;
                usedCols = Mathf.CeilToInt(n / (float)perLine);
            }
            int used = axis == 0 ? usedCols : usedRows;
            float start = PaddingStart(axis) + (Along(size, axis) - PaddingTotal(axis) - Span(used, axis)) * AlignmentOnAxis(axis);
            for (int i = 0; i < n; i++)
            {
                int x = m_StartAxis == Axis.Horizontal ? i % perLine : i / perLine;
                int y = m_StartAxis == Axis.Horizontal ? i / perLine : i % perLine;
                if ((int)m_StartCorner % 2 == 1) x = usedCols - 1 - x;
                if ((int)m_StartCorner / 2 == 1) y = usedRows - 1 - y;
                int k = axis == 0 ? x : y;
                SetChildAlongAxis(children[i], axis, start + k * (Along(m_CellSize, axis) + Along(m_Spacing, axis)), Along(m_CellSize, axis));
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController, ILayoutInput
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }

        void Fit(int axis)
        {
            var mode = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (mode == FitMode.Unconstrained || !(transform is RectTransform rt)) return;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, size);
        }

        public virtual void SetLayoutHorizontal() => Fit(0);
        public virtual void SetLayoutVertical() => Fit(1);
        int ILayoutInput.LayoutInputHash() => HashCode.Combine(enabled, m_HorizontalFit, m_VerticalFit);

        protected override void OnEnable() => CanvasUpdate.Register(this);
        protected override void OnDisable() => CanvasUpdate.Unregister(this);
    }

    public static class LayoutRebuilder
    {
        static bool Live(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        static bool HasGroup(Transform t) => t != null && t.GetComponents<Component>().Any(c => c is ILayoutGroup && Live(c));

        internal static bool IsLayoutRoot(Transform t) => !HasGroup(t.parent);

        /// <summary>Sizes and places everything the layout controllers at and under this rect drive, now.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Rebuild(layoutRoot);
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect != null) CanvasUpdate.MarkDirty(rect);
        }

        internal static void Rebuild(RectTransform root)
        {
            if (!root.gameObject.activeInHierarchy) return;
            // Unity also runs CalculateLayoutInputHorizontal (and Vertical) bottom-up before each
            // axis's controller pass; this stub never calls them and reads sizes live instead.
            Control(root, 0);
            Control(root, 1);
        }

        static void Control(RectTransform rt, int axis)
        {
            var comps = rt.GetComponents<Component>().Where(c => c is ILayoutController && Live(c)).ToList();
            if (comps.Count == 0) return;
            foreach (var c in comps.Where(c => c is ILayoutSelfController).Concat(comps.Where(c => !(c is ILayoutSelfController))))
            {
                var lc = (ILayoutController)c;
                if (axis == 0) lc.SetLayoutHorizontal(); else lc.SetLayoutVertical();
            }
            foreach (Transform child in rt)
                if (child is RectTransform crt && child.gameObject.activeInHierarchy) Control(crt, axis);
        }

        /// <summary>A hash of everything the layout under this root reads (not the positions it writes).</summary>
        internal static int InputHash(RectTransform root)
        {
            var h = new HashCode();
            Hash(root, ref h, true);
            return h.ToHashCode();
        }

        static void Hash(Transform t, ref HashCode h, bool isRoot)
        {
            h.Add(t.GetInstanceID());
            h.Add(t.gameObject.activeSelf);
            if (t is RectTransform rt)
            {
                h.Add(rt.anchorMin); h.Add(rt.anchorMax); h.Add(rt.pivot); h.Add(rt.sizeDelta);
                if (isRoot) h.Add(rt.rect.size);
            }
            foreach (var c in t.GetComponents<Component>())
                if (c is ILayoutInput li) { h.Add(c.GetInstanceID()); h.Add(li.LayoutInputHash()); }
            if (!t.gameObject.activeInHierarchy) return;
            bool group = HasGroup(t);
            foreach (Transform child in t)
            {
                if (group) Hash(child, ref h, false);
                else if (child.GetComponents<Component>().Any(c => c is ILayoutController)) Hash(child, ref h, false);
            }
        }
    }
}
