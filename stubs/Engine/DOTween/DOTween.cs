// Stand-in of DOTween's entry points (DOTween, DOVirtual), its settings/control extensions and the updater hooked to the player loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens are created through TweenManager, which adds them to one static list and, the first
    /// time any tween is added, hooks its Update to PlayerLoop.OnFrame and its Reset to
    /// PlayerLoop.ResetHandlers. Each frame, every active, playing top-level tween advances by
    /// scaled or unscaled delta time multiplied by its own and the global timeScale. Tweens that
    /// are no longer active or now sit inside a sequence then leave the list. The control methods
    /// match tweens by target reference or id through TweenManager.ForEach and return how many they
    /// touched.
    /// </summary>
    public static class DOTween
    {
        public static float timeScale = 1f;
        public static Ease defaultEaseType = Ease.OutQuad;
        public static bool defaultAutoKill = true;
        public static LoopType defaultLoopType = LoopType.Restart;

        static DOTween()
        {
            TweenManager.Hook();
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            TweenManager.Create(FloatPlugin.Instance, getter, setter, endValue, duration, default, null);

        public static DG.Tweening.Sequence Sequence()
        {
            var s = new DG.Tweening.Sequence { autoKill = defaultAutoKill, loopType = defaultLoopType };
            TweenManager.Add(s);
            return s;
        }

        /// <summary>Kills the tweens whose target or id is the given object; complete sends them to their end first.</summary>
        public static int Kill(object targetOrId, bool complete = false) => TweenManager.ForEach(targetOrId, t => t.Kill(complete));
        public static int KillAll(bool complete = false) => TweenManager.ForEach(null, t => t.Kill(complete));
        public static int Pause(object targetOrId) => TweenManager.ForEach(targetOrId, t => t.SetPlaying(false), t => t.isPlaying);
        public static int Play(object targetOrId) => TweenManager.ForEach(targetOrId, t => t.SetPlaying(true), t => !t.isPlaying && !t.isComplete);
        public static int Complete(object targetOrId) => TweenManager.ForEach(targetOrId, t => t.Complete());
        /// <summary>
        /// Counts only tweens that are playing, so a paused tween gives false here, whereas
        /// DOTween's IsTweening without its alsoCheckIfIsPlaying argument also counts paused ones.
        /// </summary>
        public static bool IsTweening(object targetOrId) => TweenManager.ForEach(targetOrId, t => { }, t => t.isPlaying) > 0;
    }

    public static class DOVirtual
    {
        /// <summary>Tweens a virtual float and passes each new value to onVirtualUpdate.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float value = from;
            var t = DOTween.To(() => value, x => value = x, to, duration);
            t.onUpdate = () => onVirtualUpdate?.Invoke(value);
            return t;
        }

        /// <summary>Calls callback after delay seconds (of unscaled time unless ignoreTimeScale is false).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
            DOTween.Sequence().AppendInterval(delay).OnStepComplete(callback).SetUpdate(ignoreTimeScale);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.parent == null) t.ease = ease == Ease.Unset ? DOTween.defaultEaseType : ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null && t.active && !t.startupDone && t.parent == null) t.loops = loops < 0 ? -1 : Math.Max(1, loops);
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && t.active && !t.startupDone && t.parent == null)
            {
                t.loops = loops < 0 ? -1 : Math.Max(1, loops);
                t.loopType = loopType;
            }
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t != null && t.active) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && !t.startupDone && t.parent == null) t.delay = Math.Max(0f, delay);
            return t;
        }

        /// <summary>isIndependentUpdate true moves the tween with unscaled time.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.active) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null && t.active) t.id = id;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.active) t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onUpdate = action; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPlay = action; return t; }
        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPause = action; return t; }
        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onRewind = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onKill = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStepComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static T Pause<T>(this T t) where T : Tween
        {
            t?.SetPlaying(false);
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            t?.SetPlaying(true);
            return t;
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>Keeps the live tweens and moves them once a frame, after LateUpdate, as DOTween's updater does.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            PlayerLoop.OnFrame += Update;
            PlayerLoop.ResetHandlers += Reset;
        }

        internal static void Add(Tween t)
        {
            Hook();
            tweens.Add(t);
        }

        internal static TweenerCore<T1, T2, TO> Create<T1, T2, TO>(TweenPlugin<T1, T2, TO> plugin, DOGetter<T1> getter, DOSetter<T1> setter,
            T2 endValue, float duration, TO options, object target) where TO : struct
        {
            var t = new TweenerCore<T1, T2, TO>
            {
                plugin = plugin, getter = getter, setter = setter, endValue = endValue, plugOptions = options, target = target,
                duration = Math.Max(0f, duration), ease = DOTween.defaultEaseType, autoKill = DOTween.defaultAutoKill, loopType = DOTween.defaultLoopType,
            };
            Add(t);
            return t;
        }

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.parent != null || !t.isPlaying) continue;
                float dt = t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                t.Update(dt * t.timeScale * DOTween.timeScale);
            }
            tweens.RemoveAll(t => !t.active || t.parent != null);
        }

        /// <summary>Runs op on each live top-level tween whose target or id is targetOrId (all of them for null); returns how many.</summary>
        internal static int ForEach(object targetOrId, Action<Tween> op, Func<Tween, bool> filter = null)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.parent != null) continue;
                if (targetOrId != null && !ReferenceEquals(t.target, targetOrId) && !IdIs(t.id, targetOrId)) continue;
                if (filter != null && !filter(t)) continue;
                op(t);
                n++;
            }
            return n;
        }

        static bool IdIs(object id, object x) => id != null && (ReferenceEquals(id, x) || !(id is UnityEngine.Object) && id.Equals(x));

        static void Reset()
        {
            foreach (var t in tweens) t.active = false;
            tweens.Clear();
            DOTween.timeScale = 1f;
            DOTween.defaultEaseType = Ease.OutQuad;
            DOTween.defaultAutoKill = true;
            DOTween.defaultLoopType = LoopType.Restart;
        }
    }
}
