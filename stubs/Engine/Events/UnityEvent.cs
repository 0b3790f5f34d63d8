// Stand-in of UnityEngine.Events: UnityAction and UnityEvent with runtime listeners and the persistent
// listeners that prefabs wire (Prefab.cs), called by method name on their target as the editor wires them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string argumentText;
        [NonSerialized] internal GameObject root;

        internal void Invoke(object[] dynamicArgs)
        {
            if (target == null) return;
            var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == methodName).ToArray();
            MethodInfo method;
            object[] args;
            if (argumentText != null)
            {
                method = methods.First(m => m.GetParameters().Length == 1);
                args = new[] { new Prefab.ValueReader(argumentText, root).Read(method.GetParameters()[0].ParameterType) };
            }
            else
            {
                method = methods.FirstOrDefault(m => m.GetParameters().Length == dynamicArgs.Length) ?? methods.First(m => m.GetParameters().Length == 0);
                args = method.GetParameters().Length == 0 ? null : dynamicArgs;
            }
            // An exception from a persistent call is logged and the next listener still runs,
            // while in Unity it propagates out of Invoke; exceptions from runtime listeners here
            // still propagate.
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistentListener(PersistentCall call) => m_PersistentCalls.Add(call);
        public int GetPersistentEventCount() => m_PersistentCalls.Count;
        public string GetPersistentMethodName(int index) => m_PersistentCalls[index].methodName;
        public Object GetPersistentTarget(int index) => m_PersistentCalls[index].target;

        protected void InvokePersistent(params object[] args)
        {
            foreach (var c in m_PersistentCalls.ToArray()) c.Invoke(args);
        }

        public abstract void RemoveAllListeners();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();
        List<UnityAction> L => listeners ??= new List<UnityAction>();
        public void AddListener(UnityAction call) => L.Add(call);
        /// <summary>
        /// Removes only the first matching registration, whereas Unity removes every registration
        /// of the same delegate.
        /// </summary>
        public void RemoveListener(UnityAction call) => L.Remove(call);
        public override void RemoveAllListeners() => L.Clear();
        public void Invoke()
        {
            InvokePersistent();
            foreach (var l in L.ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        List<UnityAction<T0>> L => listeners ??= new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => L.Add(call);
        public void RemoveListener(UnityAction<T0> call) => L.Remove(call);
        public override void RemoveAllListeners() => L.Clear();
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var l in L.ToArray()) l(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();
        List<UnityAction<T0, T1>> L => listeners ??= new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) => L.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => L.Remove(call);
        public override void RemoveAllListeners() => L.Clear();
        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(arg0, arg1);
            foreach (var l in L.ToArray()) l(arg0, arg1);
        }
    }
}
