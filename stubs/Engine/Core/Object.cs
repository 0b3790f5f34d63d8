// Stand-in of UnityEngine.Object: the base of every engine object. Destroyed objects compare equal to null.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine object base. Each instance takes an id from a static counter, and
    /// objects flagged destroyed compare equal to null and convert to false. Cloning goes through
    /// Cloner and delayed destruction through PlayerLoop. The Find methods walk every root's
    /// hierarchy depth first and skip inactive objects and disabled behaviours unless
    /// includeInactive is set.
    /// </summary>
    public class Object
    {
        static int nextId = 1;
        internal bool destroyed;
        internal readonly int instanceId = nextId++;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => instanceId;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = (T)Cloner.Clone(original, null, false);
            Cloner.TransformOf(clone).position = position;
            Cloner.TransformOf(clone).rotation = rotation;
            return clone;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = (T)Cloner.Clone(original, parent, false);
            Cloner.TransformOf(clone).position = position;
            Cloner.TransformOf(clone).rotation = rotation;
            return clone;
        }
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float delay)
        {
            if (obj == null) return;
            if (delay > 0f) PlayerLoop.Schedule(delay, () => Destroy(obj, 0f));
            else PlayerLoop.DestroyNow(obj);
        }
        public static void DestroyImmediate(Object obj) => Destroy(obj, 0f);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Destroy(obj, 0f);
        /// <summary>
        /// The body is empty, so nothing is marked, unlike Unity, which keeps the target alive
        /// across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Find(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Find(type, false).ToArray();

        static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var go in GameObject.Roots.ToArray())
            {
                foreach (var t in go.transform.DepthFirst())
                {
                    if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                    if (type.IsInstanceOfType(t.gameObject)) yield return t.gameObject;
                    foreach (var c in t.gameObject.components)
                    {
                        if (!type.IsInstanceOfType(c)) continue;
                        if (!includeInactive && c is Behaviour b && !b.enabled) continue;
                        yield return c;
                    }
                }
            }
        }
    }

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }
}
