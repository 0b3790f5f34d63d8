// Stand-in of UnityEngine.Transform and RectTransform: the hierarchy, Find by path and plain 3D/2D placement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the hierarchy as parent links plus ordered child lists and stores only local position,
    /// rotation and scale, so every world value is recomputed up the parent chain on each read.
    /// SetParent moves the GameObject between GameObject.Roots and its new parent's children,
    /// copies the asset flag down the moved subtree, and keeps world placement when asked. When the
    /// move changes activeInHierarchy, SetParent sends the lifecycle messages through
    /// Lifecycle.ActiveChanged. RectTransform adds anchors, pivot and sizeDelta and derives rect
    /// and anchoredPosition from them and the parent's rect, computing nothing ahead of time.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal void CopyFrom(Transform other)
        {
            gameObject = other.gameObject;
            parentValue = other.parentValue;
            children.AddRange(other.children);
            foreach (var c in children) c.parentValue = this;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(other)] = this;
            localPos = other.localPos;
            localRot = other.localRot;
            localScl = other.localScl;
        }

        public Transform parent
        {
            get => parentValue;
            set => SetParent(value, true);
        }
        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;
        /// <summary>
        /// hasChanged changes only when assigned here, unlike Unity, which sets it to true whenever
        /// the transform is changed.
        /// </summary>
        public bool hasChanged { get; set; }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentValue) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool was = gameObject.activeInHierarchy;
            DetachFromParent();
            parentValue = p;
            if (p != null) p.children.Add(this);
            else if (!gameObject.isAsset && !GameObject.Roots.Contains(gameObject)) GameObject.Roots.Add(gameObject);
            if (p != null) GameObject.Roots.Remove(gameObject);
            if (p != null && p.gameObject.isAsset != gameObject.isAsset) MarkAsset(p.gameObject.isAsset);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            bool now = gameObject.activeInHierarchy;
            if (was != now) Lifecycle.ActiveChanged(gameObject, now);
        }

        void MarkAsset(bool asset)
        {
            foreach (var t in DepthFirst()) t.gameObject.isAsset = asset;
        }

        static float Div(float a, float b) => b == 0f ? a : a / b;

        internal void DetachFromParent()
        {
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = null;
        }

        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parentValue == null ? 0 : parentValue.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parentValue == null) return;
            var list = parentValue.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentValue) if (t == p) return true;
            return false;
        }
        public void DetachChildren()
        {
            foreach (var c in children.ToArray()) c.SetParent(null);
        }

        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                cur = cur.children.FirstOrDefault(c => c.name == part);
                if (cur == null) return null;
            }
            return cur;
        }
        public Transform FindChild(string path) => Find(path);

        internal IEnumerable<Transform> DepthFirst()
        {
            yield return this;
            foreach (var c in children.ToArray())
                foreach (var d in c.DepthFirst()) yield return d;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        // The searches Component and GameObject forward to: this object first, then down (or up) the hierarchy;
        // up the hierarchy, without includeInactive only active GameObjects are searched (in a prefab asset: active self and parents).
        static bool Searchable(Transform t) =>
            t.gameObject.isAsset ? t.gameObject.activeSelf && (t.parentValue == null || Searchable(t.parentValue)) : t.gameObject.activeInHierarchy;
        // Down the hierarchy, without includeInactive a GameObject is searched when it and every GameObject between it and
        // the one searched from are active themselves: the searched object's own state and its parents' do not count.
        IEnumerable<Component> Below(Type type, bool includeInactive)
        {
            foreach (var c in gameObject.GetComponents(type)) yield return c;
            foreach (var child in children.ToArray())
                if (includeInactive || child.gameObject.activeSelf)
                    foreach (var c in child.Below(type, includeInactive)) yield return c;
        }
        IEnumerable<Component> Above(Type type, bool includeInactive)
        {
            for (var t = this; t != null; t = t.parentValue)
                if (includeInactive || Searchable(t))
                    foreach (var c in t.gameObject.GetComponents(type)) yield return c;
        }
        public new T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public new Component GetComponentInChildren(Type type, bool includeInactive = false) => Below(type, includeInactive).FirstOrDefault();
        public new T[] GetComponentsInChildren<T>(bool includeInactive = false) => Below(typeof(T), includeInactive).Cast<T>().ToArray();
        public new Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Below(type, includeInactive).ToArray();
        public new T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)Above(typeof(T), includeInactive).FirstOrDefault();
        public new T[] GetComponentsInParent<T>(bool includeInactive = false) => Above(typeof(T), includeInactive).Cast<T>().ToArray();

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentValue == null ? localPos : parentValue.TransformPoint(localPos);
            set => localPos = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentValue == null ? localRot : parentValue.rotation * localRot;
            set => localRot = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 lossyScale => parentValue == null ? localScl : Vector3.Scale(parentValue.lossyScale, localScl);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => rotation * Vector3.Scale(lossyScale, v);
        public Vector3 InverseTransformVector(Vector3 v)
        {
            var s = lossyScale;
            var r = Quaternion.Inverse(rotation) * v;
            return new Vector3(Div(r.x, s.x), Div(r.y, s.y), Div(r.z, s.z));
        }

        public void Translate(Vector3 t) => localPos += rotation * t;
        public void Translate(Vector3 t, Space space)
        {
            if (space == Space.World) position += t; else Translate(t);
        }
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Rotate(Vector3 euler) => localRot = localRot * Quaternion.Euler(euler);
        public void Rotate(Vector3 euler, Space space)
        {
            if (space == Space.World) rotation = Quaternion.Euler(euler) * rotation; else Rotate(euler);
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) => localRot = localRot * Quaternion.AngleAxis(angle, axis);
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
    }

    public enum Space { World, Self }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        Vector2 ParentSize => parentValue is RectTransform p ? p.rect.size : Vector2.zero;

        /// <summary>The anchor reference point relative to the parent's pivot.</summary>
        Vector2 AnchorReference
        {
            get
            {
                if (!(parentValue is RectTransform p)) return Vector2.zero;
                var size = p.rect.size;
                var anchorCentre = new Vector2(Mathf.LerpUnclamped(anchorMin.x, anchorMax.x, pivot.x), Mathf.LerpUnclamped(anchorMin.y, anchorMax.y, pivot.y));
                return Vector2.Scale(anchorCentre - p.pivot, size);
            }
        }

        public Vector2 anchoredPosition
        {
            get { var lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference; }
            set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { var a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var s = sizeDelta;
            var parentSize = ParentSize;
            if (axis == Axis.Horizontal) s.x = size - parentSize.x * (anchorMax.x - anchorMin.x);
            else s.y = size - parentSize.y * (anchorMax.y - anchorMin.y);
            sizeDelta = s;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool horizontal = edge == Edge.Left || edge == Edge.Right;
            float anchor = edge == Edge.Left || edge == Edge.Bottom ? 0f : 1f;
            if (horizontal) { anchorMin = new Vector2(anchor, anchorMin.y); anchorMax = new Vector2(anchor, anchorMax.y); }
            else { anchorMin = new Vector2(anchorMin.x, anchor); anchorMax = new Vector2(anchorMax.x, anchor); }
            SetSizeWithCurrentAnchors(horizontal ? Axis.Horizontal : Axis.Vertical, size);
            var a = anchoredPosition;
            float sign = anchor == 0f ? 1f : -1f;
            float p = horizontal ? pivot.x : pivot.y;
            float pos = sign * (inset + size * (anchor == 0f ? p : 1f - p));
            anchoredPosition = horizontal ? new Vector2(pos, a.y) : new Vector2(a.x, pos);
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin);
            corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax);
            corners[3] = new Vector3(r.xMax, r.yMin);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which recalculates the rect transforms; here
        /// rect and anchoredPosition are computed from the stored values on each read, so nothing
        /// is pending.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
