// Stand-in of DOTween's tween classes (Tween, Tweener, TweenerCore, Sequence): timelines with delay, loops, ease and callbacks, moved by the player loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// DOTween's LoopType also has Incremental, which this stub does not have.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        /// <summary>
        /// DOTween's Tween also has an onWaypointChange callback for path tweens, which this stub
        /// does not declare.
        /// </summary>
        public TweenCallback onPlay, onPause, onRewind, onUpdate, onStepComplete, onComplete, onKill, onStart;
        public float timeScale = 1f;
        public object id;
        public object target;

        internal bool active = true, isPlaying = true, isComplete, startupDone, started, autoKill = true, isIndependentUpdate;
        internal Sequence parent;
        internal float duration, delay, delayElapsed, elapsed;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease;

        /// <summary>The whole length with loops, without the delay; infinite loops give infinity.</summary>
        internal float FullDuration => duration <= 0f ? 0f : loops < 0 ? float.PositiveInfinity : duration * loops;

        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        internal virtual bool Startup() => true;

        /// <summary>Sets the animated values for a position inside one loop; false when the target or its getter/setter failed.</summary>
        internal abstract bool ApplyAt(float position, bool backwards, bool callbacks);

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e); }
        }

        internal bool DoStartup(bool callbacks)
        {
            startupDone = true;
            if (TargetGone || !Startup()) return false;
            if (!started)
            {
                started = true;
                if (callbacks)
                {
                    Fire(onStart);
                    Fire(onPlay);
                }
            }
            return true;
        }

        /// <summary>Moves to the given time (loops included, delay excluded), applies the value and fires the callbacks crossed.</summary>
        internal bool MoveTo(float to, bool callbacks)
        {
            float full = FullDuration;
            if (to < 0f) to = 0f;
            if (isComplete && to >= full) return true;
            bool completes = to >= full;
            int oldLoops = completedLoops, newLoops, index;
            float position;
            if (completes)
            {
                to = full;
                newLoops = loops < 0 || duration <= 0f ? Math.Max(1, loops) : loops;
                index = newLoops - 1;
                position = duration;
            }
            else
            {
                index = newLoops = (int)(to / duration);
                position = to - newLoops * duration;
            }
            if (index > oldLoops && to > elapsed && !ApplyAt(duration, IsBackLoop(oldLoops), callbacks)) return false;
            completedLoops = newLoops;
            elapsed = to;
            bool wasComplete = isComplete;
            isComplete = completes;
            if (!ApplyAt(position, IsBackLoop(index), callbacks)) return false;
            if (!callbacks) return true;
            Fire(onUpdate);
            for (int i = oldLoops; i < newLoops && active; i++) Fire(onStepComplete);
            if (completes && !wasComplete && active) Fire(onComplete);
            return true;
        }

        bool IsBackLoop(int index) => loopType == LoopType.Yoyo && index % 2 == 1;

        /// <summary>One frame of a tween that is not nested in a sequence.</summary>
        internal void Update(float dt)
        {
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
                delayElapsed = delay;
            }
            if (!startupDone && !DoStartup(true))
            {
                Kill();
                return;
            }
            if (!active || !isPlaying) return;
            if (!MoveTo(elapsed + dt, true))
            {
                Kill();
                return;
            }
            if (isComplete && active)
            {
                isPlaying = false;
                if (autoKill) Kill();
            }
        }

        bool Controllable => active && parent == null;

        public void Kill(bool complete = false)
        {
            if (!Controllable) return;
            if (complete)
            {
                Complete();
                if (!active) return;
            }
            KillNow();
        }

        internal virtual void KillNow()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            Fire(onKill);
        }

        public void Complete() => Complete(false);

        /// <summary>Sends the tween to its end and fires its onComplete; withCallbacks also fires the callbacks on the way (a sequence's inner ones).</summary>
        public void Complete(bool withCallbacks)
        {
            if (!Controllable || float.IsPositiveInfinity(FullDuration) || isComplete) return;
            delayElapsed = delay;
            if (!startupDone && !DoStartup(true) || !MoveTo(FullDuration, withCallbacks))
            {
                KillNow();
                return;
            }
            if (!withCallbacks) Fire(onComplete);
            isPlaying = false;
            if (autoKill) Kill();
        }

        public void Rewind(bool includeDelay = true)
        {
            if (!Controllable) return;
            GoBack(includeDelay);
            isPlaying = false;
            Fire(onRewind);
        }

        public void Restart(bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (!Controllable) return;
            if (changeDelayTo >= 0f) delay = changeDelayTo;
            GoBack(includeDelay);
            if (!active) return;
            isPlaying = true;
            if (startupDone) Fire(onPlay);
        }

        void GoBack(bool includeDelay)
        {
            if (includeDelay) delayElapsed = 0f;
            if (startupDone && !MoveTo(0f, false)) KillNow();
            elapsed = 0f;
            completedLoops = 0;
            isComplete = false;
        }

        public void Goto(float to, bool andPlay = false)
        {
            if (!Controllable) return;
            delayElapsed = delay;
            if (!startupDone && !DoStartup(true) || !MoveTo(Math.Min(to, FullDuration), true))
            {
                KillNow();
                return;
            }
            isPlaying = andPlay && !isComplete;
            if (isComplete && autoKill) Kill();
        }

        internal void SetPlaying(bool play)
        {
            if (!Controllable || isPlaying == play || play && isComplete) return;
            isPlaying = play;
            if (!play) Fire(onPause);
            else if (startupDone) Fire(onPlay);
        }

        public bool IsActive() => active;
        public bool IsPlaying() => active && isPlaying;
        public bool IsComplete() => active && isComplete;
        public float Duration(bool includeLoops = true) => includeLoops ? (loops < 0 ? float.PositiveInfinity : duration * Math.Max(1, loops)) : duration;
        public float Elapsed(bool includeLoops = true) => includeLoops ? elapsed : isComplete ? duration : elapsed - completedLoops * duration;
        public int CompletedLoops() => completedLoops;
        public float Delay() => delay;
    }

    public abstract class Tweener : Tween
    {
        internal abstract bool Evaluate(float eased);

        internal override bool ApplyAt(float position, bool backwards, bool callbacks)
        {
            if (TargetGone) return false;
            float t = duration > 0f ? position / duration : 1f;
            if (backwards) t = 1f - t;
            return Evaluate(EaseManager.Evaluate(ease, t));
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> items = new List<Item>();
        float lastInsert, lastAt;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        bool CanAdd(Tween t)
        {
            if (t == null || t == this || !t.active || t.parent != null || startupDone) return false;
            return true;
        }

        void Add(float at, Tween t, TweenCallback callback)
        {
            var item = new Item { time = Math.Max(0f, at), tween = t, callback = callback };
            int i = items.Count;
            while (i > 0 && items[i - 1].time > item.time) i--;
            items.Insert(i, item);
            lastInsert = item.time;
            if (t != null)
            {
                t.parent = this;
                t.isPlaying = false;
                if (t.loops < 0) t.loops = 1;
                duration = Math.Max(duration, item.time + t.delay + t.FullDuration);
            }
            else duration = Math.Max(duration, item.time);
        }

        void Shift(float by)
        {
            foreach (var it in items) it.time += by;
            duration += by;
        }

        public Sequence Append(Tween t)
        {
            if (CanAdd(t)) Add(duration, t, null);
            return this;
        }

        public Sequence Join(Tween t)
        {
            if (CanAdd(t)) Add(lastInsert, t, null);
            return this;
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (CanAdd(t)) Add(atPosition, t, null);
            return this;
        }

        public Sequence Prepend(Tween t)
        {
            if (!CanAdd(t)) return this;
            Shift(t.delay + t.FullDuration);
            Add(0f, t, null);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            if (startupDone) return this;
            lastInsert = duration;
            duration += Math.Max(0f, interval);
            return this;
        }

        public Sequence PrependInterval(float interval)
        {
            if (!startupDone) Shift(Math.Max(0f, interval));
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);
        public Sequence PrependCallback(TweenCallback callback) => InsertCallback(0f, callback);

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (!startupDone && callback != null) Add(atPosition, null, callback);
            return this;
        }

        internal override bool ApplyAt(float position, bool backwards, bool callbacks)
        {
            float t = duration > 0f ? position / duration : 1f;
            if (backwards) t = 1f - t;
            float at = EaseManager.Evaluate(ease, t) * duration;
            bool forward = at >= lastAt;
            lastAt = at;
            int n = items.Count;
            for (int k = 0; k < n && active; k++)
            {
                var it = items[forward ? k : n - 1 - k];
                if (it.tween == null)
                {
                    if (at < it.time || !forward && at <= it.time) it.fired = false;
                    else if (forward && !it.fired)
                    {
                        it.fired = true;
                        if (callbacks) Fire(it.callback);
                    }
                    continue;
                }
                var c = it.tween;
                if (!c.active) continue;
                float local = at - it.time - c.delay;
                if (!c.startupDone)
                {
                    if (local < 0f) continue;
                    if (!c.DoStartup(callbacks))
                    {
                        c.active = false;
                        continue;
                    }
                }
                else if (local < 0f && c.elapsed == 0f) continue;
                c.MoveTo(Math.Min(Math.Max(local, 0f), c.FullDuration), callbacks);
            }
            return true;
        }

        internal override void KillNow()
        {
            if (!active) return;
            base.KillNow();
            foreach (var it in items)
                if (it.tween != null && it.tween.active) it.tween.KillNow();
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public T2 startValue, endValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        internal TweenPlugin<T1, T2, TPlugOptions> plugin;

        internal TweenerCore() { }

        internal override bool Startup()
        {
            try
            {
                plugin.Startup(this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal override bool Evaluate(float eased)
        {
            try
            {
                plugin.Apply(this, eased);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
