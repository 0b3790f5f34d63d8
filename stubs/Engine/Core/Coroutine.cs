// Stand-in of Unity's coroutines, yield instructions and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { FixedUpdate, Update, EndOfFrame }

        static readonly List<Coroutine> all = new List<Coroutine>();
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator routine;
        internal string methodName;
        object waiting;
        float waitUntil;
        bool realtime;
        int startFrame;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
            all.Add(this);
        }

        internal static void Clear() => all.Clear();

        internal void Stop()
        {
            finished = true;
            all.Remove(this);
            owner?.coroutines.Remove(this);
        }

        bool Ready(Phase phase)
        {
            switch (waiting)
            {
                case null: return phase == Phase.Update && Time.frameCount > startFrame;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.FixedUpdate && Time.frameCount > startFrame;
                case WaitForSeconds _:
                case WaitForSecondsRealtime _:
                    return phase == Phase.Update && (realtime ? Time.unscaledTime : Time.time) >= waitUntil - 1e-5f;
                case Coroutine c: return phase == Phase.Update && c.finished;
                case CustomYieldInstruction y: return phase == Phase.Update && !y.keepWaiting;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                default: return phase == Phase.Update && Time.frameCount > startFrame;
            }
        }

        internal void Step()
        {
            while (!finished)
            {
                if (owner != null && (owner.destroyed || owner.gameObject == null || owner.gameObject.destroyed)) { Stop(); return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waiting = y;
                startFrame = Time.frameCount;
                if (y is WaitForSeconds ws) { waitUntil = Time.time + ws.seconds; realtime = false; }
                if (y is WaitForSecondsRealtime wr) { waitUntil = Time.unscaledTime + wr.waitTime; realtime = true; }
                return;
            }
        }

        internal static void Resume(Phase phase)
        {
            foreach (var c in all.ToArray())
            {
                if (c.finished || !c.Ready(phase)) continue;
                c.waiting = null;
                c.Step();
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        readonly float until;
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;
        public bool isDone { get => done; internal set { done = value; if (value) { var c = completedHandlers; completedHandlers = null; c?.Invoke(this); } } }
        /// <summary>
        /// Progress only ever reads 0 or 1 here, while Unity reports fractional values as the
        /// operation runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        Action<AsyncOperation> completedHandlers;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else completedHandlers += value; }
            remove { completedHandlers -= value; }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static double timeAsDouble => time;
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// fixedTime equals time here, whereas in Unity it is the time of the last fixed step.
        /// </summary>
        public static float fixedTime => time;
        public static float fixedUnscaledTime => unscaledTime;
        /// <summary>
        /// No smoothing is applied here; Unity's smoothDeltaTime is a smoothed average of recent
        /// frame times.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        /// <summary>
        /// timeSinceLevelLoad never restarts on a scene load here, unlike Unity, where it counts
        /// from the last load.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static float maximumDeltaTime { get; set; } = 0.3333f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => unscaledTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // deltaTime is not capped by maximumDeltaTime here, unlike Unity, which clamps it to
            // that value; a 1 s frame with timeScale 1 adds the full 1 s to time.
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
        }
    }
}
