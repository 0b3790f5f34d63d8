// Stand-in of Unity's player loop: messages found by name, object lifecycle, frames, timers, coroutines and
// a main-thread SynchronizationContext. The host (start program or a test) drives it with Step or Run.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Simulates the engine's frame loop for hosts that call Step, Run or RunRealTime. Each Step
    /// advances Time and runs posted work and due timers. It then sends Start to components that
    /// have woken but not started, then FixedUpdate, Update and LateUpdate with the coroutine
    /// phases between them, then the OnFrame handlers, and finally destroys the objects queued by
    /// DestroyNow. Lifecycle sends Awake, OnEnable, OnDisable and OnDestroy as GameObjects are
    /// added, switched on or off, reparented or destroyed, and Messages finds those methods by name
    /// through reflection, caching the result per type and name. Posts from any thread land in one
    /// shared queue that only Step drains, so continuations run on the stepping thread. Reset
    /// clears all of this static state between tests.
    /// </summary>
    internal static class Messages
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> cache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name) => cache.GetOrAdd((type, name), k =>
        {
            for (var t = k.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == k.Item2).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) return m;
            }
            return null;
        });

        public static bool Has(Component c, string name) => Find(c.GetType(), name) != null;

        public static object Call(Component c, string name, object arg)
        {
            var m = Find(c.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                var result = m.Invoke(c, args);
                if (result is IEnumerator e && m.ReturnType == typeof(IEnumerator) && c is MonoBehaviour mb && (name == "Start" || name == "OnEnable" || name == "Awake"))
                    mb.StartCoroutine(e);
                return result;
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
                return null;
            }
        }
    }

    internal static class Lifecycle
    {
        public static void Added(Component c)
        {
            if (c.gameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Messages.Call(mb, "Awake", null);
                }
                if (mb.enabledValue && !mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnEnable", null);
            }
            else if (c is IEnableHandler h && (!(c is Behaviour b) || b.enabledValue)) h.OnEnabledChanged(true);
        }

        public static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var t in go.transform.DepthFirst().ToArray())
            {
                if (t.gameObject != go && !t.gameObject.activeSelfValue) continue;
                if (active && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.components.ToArray())
                {
                    if (active) Activate(c);
                    else Deactivate(c);
                }
            }
        }

        static void Deactivate(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                foreach (var co in mb.coroutines.ToArray()) co.Stop();
                if (mb.awoken && mb.enabledValue) Messages.Call(mb, "OnDisable", null);
            }
            else if (c is IEnableHandler h && (!(c is Behaviour b) || b.enabledValue)) h.OnEnabledChanged(false);
        }

        public static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b is MonoBehaviour mb)
            {
                if (!mb.awoken) return;
                Messages.Call(mb, b.enabledValue ? "OnEnable" : "OnDisable", null);
            }
            else if (b is IEnableHandler h) h.OnEnabledChanged(b.enabledValue);
        }

        public static void UpgradeToRect(GameObject go)
        {
            var old = go.transform;
            var rt = new RectTransform();
            rt.CopyFrom(old);
            go.components[0] = rt;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                bool wasActive = go.activeInHierarchy;
                foreach (var t in go.transform.DepthFirst().Reverse().ToArray())
                {
                    foreach (var c in t.gameObject.components.ToArray()) DestroyComponent(c, wasActive && t.gameObject.activeInHierarchy);
                    t.gameObject.destroyed = true;
                }
                go.transform.DetachFromParent();
                GameObject.Roots.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Destroy(c.gameObject); return; }
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (active) Deactivate(c);
            if (c is MonoBehaviour mb)
            {
                mb.CancelInvoke();
                if (mb.awoken) Messages.Call(mb, "OnDestroy", null);
            }
            else if (c is IDestroyHandler d) d.OnDestroyed();
            c.destroyed = true;
        }
    }

    /// <summary>Engine components (not MonoBehaviours) that react to being enabled or to their GameObject being switched on or off, such as AudioSource.</summary>
    internal interface IEnableHandler { void OnEnabledChanged(bool enabled); }
    internal interface IDestroyHandler { void OnDestroyed(); }

    public static class PlayerLoop
    {
        internal sealed class Timer
        {
            public float due, repeat;
            public Action action;
            public MonoBehaviour owner;
            public string methodName;
            public bool cancelled, done;
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == mainThread) d(state);
                else
                {
                    using var done = new ManualResetEventSlim();
                    queue.Enqueue(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static Thread mainThread;
        static bool quitRequested;

        /// <summary>Per-frame work of other engine stand-ins (audio, video, tweens): called once a frame after Update.</summary>
        public static event Action OnFrame;
        public static bool QuitRequested => quitRequested;
        public static bool IsPaused { get; private set; }

        public static void Init()
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
        }

        public static void Post(Action action) => queue.Enqueue(action);

        internal static Timer Schedule(float delay, Action action, MonoBehaviour owner = null, string methodName = null, float repeat = -1f)
        {
            var t = new Timer { due = Time.time + Math.Max(0f, delay), action = action, owner = owner, methodName = methodName, repeat = repeat };
            timers.Add(t);
            return t;
        }

        internal static void DestroyNow(Object obj)
        {
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void RequestQuit() => quitRequested = true;

        static IEnumerable<MonoBehaviour> Live() =>
            GameObject.Roots.ToArray().SelectMany(r => r.transform.DepthFirst()).Where(t => t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components.ToArray()).OfType<MonoBehaviour>();

        static void Broadcast(string message)
        {
            foreach (var mb in Live().ToArray())
                if (mb.awoken && !mb.destroyed && Messages.Has(mb, message)) Messages.Call(mb, message, null);
        }

        static void Broadcast(string message, object arg)
        {
            foreach (var mb in Live().ToArray())
                if (mb.awoken && !mb.destroyed && Messages.Has(mb, message)) Messages.Call(mb, message, arg);
        }

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Step(float deltaTime)
        {
            if (mainThread != Thread.CurrentThread || !(SynchronizationContext.Current is MainThreadContext)) Init();
            Time.Advance(deltaTime);
            RunQueue();
            RunTimers();
            foreach (var mb in Live().ToArray())
            {
                if (mb.started || !mb.awoken || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Messages.Call(mb, "Start", null);
            }
            // FixedUpdate is sent exactly once per Step whatever deltaTime is, unlike Unity, which
            // calls it zero or more times a frame at its fixed timestep.
            foreach (var mb in Live().ToArray())
                if (mb.started && mb.isActiveAndEnabled && Messages.Has(mb, "FixedUpdate")) Messages.Call(mb, "FixedUpdate", null);
            Coroutine.Resume(Coroutine.Phase.FixedUpdate);
            foreach (var mb in Live().ToArray())
                if (mb.started && mb.isActiveAndEnabled && Messages.Has(mb, "Update")) Messages.Call(mb, "Update", null);
            RunQueue();
            Coroutine.Resume(Coroutine.Phase.Update);
            foreach (var mb in Live().ToArray())
                if (mb.started && mb.isActiveAndEnabled && Messages.Has(mb, "LateUpdate")) Messages.Call(mb, "LateUpdate", null);
            foreach (var handler in OnFrame?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { ((Action)handler)(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            Coroutine.Resume(Coroutine.Phase.EndOfFrame);
            RunQueue();
            foreach (var o in pendingDestroy.ToArray()) Lifecycle.Destroy(o);
            pendingDestroy.Clear();
        }

        static void RunQueue()
        {
            int n = queue.Count;
            while (n-- > 0 && queue.TryDequeue(out var a))
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void RunTimers()
        {
            foreach (var t in timers.OrderBy(x => x.due).ToArray())
            {
                if (t.cancelled || t.owner != null && (t.owner.destroyed || t.owner.gameObject == null)) { timers.Remove(t); continue; }
                if (t.due > Time.time) continue;
                if (t.owner != null && !t.owner.gameObject.activeInHierarchy && t.methodName == null) continue;
                if (t.repeat > 0f) t.due += t.repeat;
                else { timers.Remove(t); t.done = true; }
                try { t.action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Runs frames of frameTime seconds for the given span of game time, without sleeping.</summary>
        public static void Run(float seconds, float frameTime = 1f / 60f)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end - 1e-6f && !quitRequested) Step(frameTime);
        }

        /// <summary>Runs frames paced in real time for the given span (the start program's loop).</summary>
        public static void RunRealTime(float seconds, float frameTime = 1f / 60f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double next = 0;
            while (clock.Elapsed.TotalSeconds < seconds && !quitRequested)
            {
                Step(frameTime);
                next += frameTime;
                double wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        /// <summary>Sends OnApplicationPause/OnApplicationFocus as the phone does when the app leaves or returns.</summary>
        public static void SetPaused(bool paused)
        {
            IsPaused = paused;
            Broadcast("OnApplicationFocus", !paused);
            Broadcast("OnApplicationPause", paused);
        }

        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
            quitRequested = true;
        }

        /// <summary>Destroys every object and forgets all state: a fresh start for the next test.</summary>
        public static void Reset()
        {
            // An OnDestroy may create objects (a singleton asked for again); they are destroyed as well.
            for (var roots = GameObject.Roots.ToArray(); roots.Length > 0; roots = GameObject.Roots.Except(roots).ToArray())
                foreach (var r in roots) Lifecycle.Destroy(r);
            GameObject.Roots.Clear();
            timers.Clear();
            pendingDestroy.Clear();
            while (queue.TryDequeue(out _)) { }
            Coroutine.Clear();
            quitRequested = false;
            IsPaused = false;
            Time.Reset();
            ResetHandlers?.Invoke();
        }

        /// <summary>Stand-ins that keep static state clear it here.</summary>
        public static event Action ResetHandlers;
    }
}
