// Stand-in of Unity's Instantiate: a deep copy of the hierarchy and of the serialized fields, with references
// inside the copy pointing into the copy. Serialized: public fields and [SerializeField] ones, as Unity has it;
// for the engine stand-in's own components, every field not marked [NonSerialized].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly HashSet<Type> baseTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

        public static Transform TransformOf(Object o) => o is GameObject g ? g.transform : ((Component)o).transform;

        public static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                // Objects that are neither a GameObject nor a Component are copied field by field
                // with every instance field, serialized or not, carried over and no constructor
                // run; Unity's Instantiate copies only the serialized fields of such an object.
                var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var srcRoot = TransformOf(original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var clone = CopyTree(srcRoot, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map, false);
            clone.name = srcRoot.name + "(Clone)";
            foreach (var t in clone.transform.DepthFirst()) t.gameObject.isAsset = false;
            if (parent != null)
            {
                clone.transform.parentValue = parent;
                parent.children.Add(clone.transform);
                if (worldPositionStays)
                {
                    var src = srcRoot.transform;
                    clone.transform.position = src.position;
                    clone.transform.rotation = src.rotation;
                }
            }
            else GameObject.Roots.Add(clone);
            if (clone.activeInHierarchy) Lifecycle.ActiveChanged(clone, true);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true, src.transform is RectTransform);
            go.activeSelfValue = src.activeSelfValue;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            CopyTransform(src.transform, go.transform);
            foreach (var c in src.components.Skip(1))
            {
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CopyTree(child.gameObject, map);
                cc.transform.parentValue = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyTransform(Transform s, Transform d)
        {
            d.localPosition = s.localPosition;
            d.localRotation = s.localRotation;
            d.localScale = s.localScale;
            if (s is RectTransform rs && d is RectTransform rd)
            {
                rd.anchorMin = rs.anchorMin;
                rd.anchorMax = rs.anchorMax;
                rd.pivot = rs.pivot;
                rd.sizeDelta = rs.sizeDelta;
            }
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type, bool all)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached) && !all) return cached;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(Transform)) continue;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly && !all && t.Assembly != engine) continue;
                        if (f.IsDefined(typeof(NonSerializedAttribute)) && !all) continue;
                        bool ok = all || t.Assembly == engine || f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference))
                            || f.GetCustomAttributes().Any(a => a.GetType().Name == "OdinSerializeAttribute" || a.GetType().Name == "ShowInInspectorAttribute");
                        if (ok && typeof(Delegate).IsAssignableFrom(f.FieldType) && t.Assembly != engine) ok = false;
                        if (ok) list.Add(f);
                    }
                }
                var result = list.ToArray();
                if (!all) fieldCache[type] = result;
                return result;
            }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, bool all)
        {
            foreach (var f in SerializedFields(src.GetType(), all))
            {
                var v = CopyValue(f.GetValue(src), f.FieldType, map);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static readonly object Skip = new object();

        static object Keep(object v) => v == Skip ? null : v;

        static object CopyValue(object v, Type declared, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || t.IsPointer) return v;
            if (t.IsValueType && t.Namespace == "UnityEngine") return v;
            // A plain object reached twice, whether shared or in a cycle, becomes one copy that is
            // shared the same way in the clone; Unity's serializer copies such fields by value,
            // giving each field its own copy unless it is marked [SerializeReference].
            if (map.TryGetValue(v, out var seen)) return seen;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++) na.SetValue(Keep(CopyValue(arr.GetValue(i), t.GetElementType(), map)), i);
                return na;
            }
            // Dictionaries are deep-copied with their entries, where Unity does not serialize
            // dictionaries at all, so in Unity the clone keeps whatever its own field initializer
            // produced.
            if (v is IDictionary dict)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[CopyValue(e.Key, null, map)] = Keep(CopyValue(e.Value, null, map));
                return nd;
            }
            if (v is IList list && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in list) nl.Add(Keep(CopyValue(e, null, map)));
                return nl;
            }
            if (t.IsValueType)
            {
                object boxed = v;
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) f.SetValue(copy, Keep(CopyValue(f.GetValue(boxed), f.FieldType, map)));
                return copy;
            }
            if (t.IsSerializable || t.Assembly == engine || t.IsDefined(typeof(SerializableAttribute)))
            {
                object copy;
                try { copy = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(t); }
                map[v] = copy;
                foreach (var f in SerializedFields(t, false))
                {
                    var fv = CopyValue(f.GetValue(v), f.FieldType, map);
                    if (fv != Skip) f.SetValue(copy, fv);
                }
                return copy;
            }
            return Skip;
        }
    }
}
