// Stand-in of UnityEngine.GameObject, Component, Behaviour and MonoBehaviour: the object model and its messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] types) : this(name, false)
        {
            foreach (var t in types) AddComponent(t);
        }

        internal GameObject(string name, bool asAsset, bool rect = false)
        {
            isAsset = asAsset;
            this.name = name;
            var tr = rect ? new RectTransform() : new Transform();
            tr.gameObject = this;
            components.Add(tr);
            if (!isAsset) Roots.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string can be set as the tag here, whereas Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !isAsset && !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        /// <summary>
        /// Every object reports the same default Scene, and its name is always "Main" (see Scene
        /// below), unlike Unity, where an object gives the scene it belongs to.
        /// </summary>
        public Scene scene => default;
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (was != now) Lifecycle.ActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(components[0] is RectTransform)) Lifecycle.UpgradeToRect(this);
                return components[0];
            }
            foreach (var req in type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
            {
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Lifecycle.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => transform.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => transform.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored: a message that no component receives passes
            // silently, whereas Unity logs an error for it when RequireReceiver is given.
            foreach (var c in components.OfType<MonoBehaviour>().ToArray()) Messages.Call(c, methodName, value);
        }
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var t in transform.DepthFirst().ToArray()) t.gameObject.SendMessage(methodName, value, options);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in Roots.ToArray())
                {
                    if (root.name != parts[0] || !root.activeInHierarchy) continue;
                    var t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var root in Roots.ToArray())
                foreach (var t in root.transform.DepthFirst())
                    if (t.name == name && t.gameObject.activeInHierarchy) return t.gameObject;
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        /// <summary>
        /// A tag that is not defined yields an empty array here, and null from FindWithTag, whereas
        /// Unity throws for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Roots.ToArray().SelectMany(r => r.transform.DepthFirst()).Select(t => t.gameObject).Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public struct Scene
    {
        public string name => "Main";
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        GameObject owner;
        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner.tag == t;

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public Component GetComponent(string type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => owner.GetComponents(results);
        public Component[] GetComponents(Type type) => owner.GetComponents(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => transform.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => owner.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => owner.GetComponentsInChildren(false, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => transform.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => transform.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.BroadcastMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                Lifecycle.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => enabledValue && gameObject != null && gameObject.activeInHierarchy && !destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<PlayerLoop.Timer> invokes = new List<PlayerLoop.Timer>();

        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            // A coroutine is started even when the GameObject is inactive, whereas Unity logs an
            // error in that case and starts nothing.
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName, object value = null) => StartCoroutine((IEnumerator)Messages.Call(this, methodName, value));
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.ToArray()) if (c.routine == routine) c.Stop();
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in coroutines.ToArray()) if (c.methodName == methodName) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var c in coroutines.ToArray()) c.Stop();
        }

        public void Invoke(string methodName, float time) => invokes.Add(PlayerLoop.Schedule(time, () => Messages.Call(this, methodName, null), this, methodName));
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            invokes.Add(PlayerLoop.Schedule(time, () => Messages.Call(this, methodName, null), this, methodName, repeatRate));
        public void CancelInvoke()
        {
            foreach (var t in invokes) t.cancelled = true;
            invokes.Clear();
        }
        public void CancelInvoke(string methodName)
        {
            foreach (var t in invokes.Where(i => i.methodName == methodName).ToArray()) { t.cancelled = true; invokes.Remove(t); }
        }
        public bool IsInvoking() => invokes.Any(t => !t.cancelled && !t.done);
        public bool IsInvoking(string methodName) => invokes.Any(t => t.methodName == methodName && !t.cancelled && !t.done);

        public static void print(object message) => Debug.Log(message);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }
}
