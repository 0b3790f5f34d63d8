// Stand-in of DOTween's value plugins, their option structs, paths and easing equations.
using System;
using System.Collections.Generic;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween's Ease enum also has the Flash, InFlash, OutFlash and InOutFlash eases, which this
    /// stub does not have.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
    /// <summary>
    /// DOTween's RotateMode also has WorldAxisAdd and LocalAxisAdd, which this stub does not have.
    /// </summary>
    public enum RotateMode { Fast, FastBeyond360 }
    public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8 }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { public bool snapping; }
    public struct VectorOptions { public AxisConstraint axisConstraint; public bool snapping; }
    public struct ColorOptions { public bool alphaOnly; }
    public struct QuaternionOptions { public RotateMode rotateMode; }
    public struct PathOptions { public PathMode mode; }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    /// <summary>A path through waypoints that starts at the target's position; positions are read at constant speed.</summary>
    public class Path
    {
        internal readonly PathType type;
        internal readonly Vector3[] waypoints;
        internal readonly int resolution;
        Vector3[] points;
        float[] lengths;

        internal Path(PathType type, Vector3[] waypoints, int resolution)
        {
            this.type = type;
            this.waypoints = waypoints ?? Array.Empty<Vector3>();
            this.resolution = Math.Max(1, resolution);
        }

        internal void Build(Vector3 start)
        {
            var list = new List<Vector3> { start };
            list.AddRange(waypoints);
            points = list.ToArray();
            int segments = points.Length - 1, steps = type == PathType.Linear ? 1 : resolution;
            lengths = new float[segments * steps + 1];
            Vector3 prev = points[0];
            for (int i = 1; i < lengths.Length; i++)
            {
                var p = Point((float)i / steps);
                lengths[i] = lengths[i - 1] + Vector3.Distance(prev, p);
                prev = p;
            }
        }

        /// <summary>The point at a global curve parameter: segment index plus the fraction inside it.</summary>
        Vector3 Point(float u)
        {
            int segments = points.Length - 1;
            if (segments <= 0) return points[0];
            int i = Math.Min((int)u, segments - 1);
            float f = u - i;
            Vector3 p1 = points[i], p2 = points[i + 1];
            if (type == PathType.Linear) return Vector3.LerpUnclamped(p1, p2, f);
            Vector3 p0 = i > 0 ? points[i - 1] : p1 + (p1 - p2);
            Vector3 p3 = i + 2 < points.Length ? points[i + 2] : p2 + (p2 - p1);
            float f2 = f * f, f3 = f2 * f;
            return 0.5f * (2f * p1 + (p2 - p0) * f + (2f * p0 - 5f * p1 + 4f * p2 - p3) * f2 + (3f * p1 - p0 - 3f * p2 + p3) * f3);
        }

        /// <summary>The point at the given share (0..1) of the path's length.</summary>
        internal Vector3 PointAtShare(float share)
        {
            if (points.Length < 2) return points[0];
            float total = lengths[lengths.Length - 1];
            if (total <= 0f) return points[0];
            float d = Mathf.Clamp01(share) * total;
            int lo = 0, hi = lengths.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (lengths[mid] < d) lo = mid;
                else hi = mid;
            }
            float span = lengths[hi] - lengths[lo];
            float f = span > 0f ? (d - lengths[lo]) / span : 0f;
            int steps = type == PathType.Linear ? 1 : resolution;
            return Point((lo + f) / steps);
        }
    }
}

namespace DG.Tweening.Core
{
    internal abstract class TweenPlugin<T1, T2, TO> where TO : struct
    {
        /// <summary>Reads the start value from the target when the tween starts.</summary>
        public abstract void Startup(TweenerCore<T1, T2, TO> t);
        public abstract void Apply(TweenerCore<T1, T2, TO> t, float eased);
    }

    internal sealed class FloatPlugin : TweenPlugin<float, float, FloatOptions>
    {
        public static readonly FloatPlugin Instance = new FloatPlugin();
        public override void Startup(TweenerCore<float, float, FloatOptions> t) => t.startValue = t.getter();
        public override void Apply(TweenerCore<float, float, FloatOptions> t, float e)
        {
            float v = t.startValue + (t.endValue - t.startValue) * e;
            t.setter(t.plugOptions.snapping ? MathF.Round(v) : v);
        }
    }

    internal sealed class Vector3Plugin : TweenPlugin<Vector3, Vector3, VectorOptions>
    {
        public static readonly Vector3Plugin Instance = new Vector3Plugin();
        public override void Startup(TweenerCore<Vector3, Vector3, VectorOptions> t) => t.startValue = t.getter();
        public override void Apply(TweenerCore<Vector3, Vector3, VectorOptions> t, float e)
        {
            var v = Vector3.LerpUnclamped(t.startValue, t.endValue, e);
            if (t.plugOptions.snapping) v = new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z));
            switch (t.plugOptions.axisConstraint)
            {
                case AxisConstraint.X: { var c = t.getter(); c.x = v.x; v = c; break; }
                case AxisConstraint.Y: { var c = t.getter(); c.y = v.y; v = c; break; }
                case AxisConstraint.Z: { var c = t.getter(); c.z = v.z; v = c; break; }
            }
            t.setter(v);
        }
    }

    internal sealed class Vector2Plugin : TweenPlugin<Vector2, Vector2, VectorOptions>
    {
        public static readonly Vector2Plugin Instance = new Vector2Plugin();
        public override void Startup(TweenerCore<Vector2, Vector2, VectorOptions> t) => t.startValue = t.getter();
        public override void Apply(TweenerCore<Vector2, Vector2, VectorOptions> t, float e)
        {
            var v = Vector2.LerpUnclamped(t.startValue, t.endValue, e);
            if (t.plugOptions.snapping) v = new Vector2(MathF.Round(v.x), MathF.Round(v.y));
            switch (t.plugOptions.axisConstraint)
            {
                case AxisConstraint.X: { var c = t.getter(); c.x = v.x; v = c; break; }
                case AxisConstraint.Y: { var c = t.getter(); c.y = v.y; v = c; break; }
            }
            t.setter(v);
        }
    }

    internal sealed class ColorPlugin : TweenPlugin<Color, Color, ColorOptions>
    {
        public static readonly ColorPlugin Instance = new ColorPlugin();
        public override void Startup(TweenerCore<Color, Color, ColorOptions> t) => t.startValue = t.getter();
        public override void Apply(TweenerCore<Color, Color, ColorOptions> t, float e)
        {
            Color s = t.startValue, d = t.endValue;
            if (t.plugOptions.alphaOnly)
            {
                var c = t.getter();
                c.a = s.a + (d.a - s.a) * e;
                t.setter(c);
            }
            else t.setter(s + (d - s) * e);
        }
    }

    /// <summary>Rotation by euler angles; the Fast mode turns each axis the short way (never beyond 180 degrees).</summary>
    internal sealed class RotatePlugin : TweenPlugin<Quaternion, Vector3, QuaternionOptions>
    {
        public static readonly RotatePlugin Instance = new RotatePlugin();
        public override void Startup(TweenerCore<Quaternion, Vector3, QuaternionOptions> t)
        {
            var s = t.getter().eulerAngles;
            t.startValue = s;
            if (t.plugOptions.rotateMode == RotateMode.Fast)
            {
                var e = t.endValue;
                t.endValue = new Vector3(s.x + Mathf.DeltaAngle(s.x, e.x), s.y + Mathf.DeltaAngle(s.y, e.y), s.z + Mathf.DeltaAngle(s.z, e.z));
            }
        }
        public override void Apply(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, float e) =>
            t.setter(Quaternion.Euler(Vector3.LerpUnclamped(t.startValue, t.endValue, e)));
    }

    internal sealed class PathPlugin : TweenPlugin<Vector3, Path, PathOptions>
    {
        public static readonly PathPlugin Instance = new PathPlugin();
        public override void Startup(TweenerCore<Vector3, Path, PathOptions> t)
        {
            t.endValue.Build(t.getter());
            t.startValue = t.endValue;
        }
        public override void Apply(TweenerCore<Vector3, Path, PathOptions> t, float e) => t.setter(t.endValue.PointAtShare(e));
    }

    /// <summary>Robert Penner's easing equations over a 0..1 time, as DOTween names them.</summary>
    internal static class EaseManager
    {
        /// <summary>
        /// The Back overshoot is fixed here. In DOTween it comes from the tween's SetEase overshoot
        /// argument, with 1.70158 as the default, so a custom overshoot has no effect in this stub.
        /// </summary>
        const float Back = 1.70158f;

        /// <summary>
        /// This stub evaluates only the ease type and the normalized time. DOTween's easing also
        /// takes the tween's duration, overshoot/amplitude and period, so the Back and Elastic
        /// curves cannot be tuned here.
        /// </summary>
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2f);
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.InQuad: return In(t, 2);
                case Ease.OutQuad: return Out(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : MathF.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return t < 0.5f ? MathF.Pow(2f, 20f * t - 10f) / 2f : (2f - MathF.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc: return 1f - MathF.Sqrt(Math.Max(0f, 1f - t * t));
                case Ease.OutCirc: return MathF.Sqrt(Math.Max(0f, 1f - (t - 1f) * (t - 1f)));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - MathF.Sqrt(Math.Max(0f, 1f - 4f * t * t))) / 2f
                        : (MathF.Sqrt(Math.Max(0f, 1f - (2f * t - 2f) * (2f * t - 2f))) + 1f) / 2f;
                // The elastic period and amplitude are built into these formulas, whereas DOTween
                // reads them from the tween's SetEase arguments.
                case Ease.InElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return -MathF.Pow(2f, 10f * t - 10f) * MathF.Sin((10f * t - 10.75f) * (2f * MathF.PI / 3f));
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return MathF.Pow(2f, -10f * t) * MathF.Sin((10f * t - 0.75f) * (2f * MathF.PI / 3f)) + 1f;
                case Ease.InOutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    float k = 2f * MathF.PI / 4.5f;
                    return t < 0.5f ? -(MathF.Pow(2f, 20f * t - 10f) * MathF.Sin((20f * t - 11.125f) * k)) / 2f
                        : MathF.Pow(2f, -20f * t + 10f) * MathF.Sin((20f * t - 11.125f) * k) / 2f + 1f;
                case Ease.InBack: return (Back + 1f) * t * t * t - Back * t * t;
                case Ease.OutBack: { float u = t - 1f; return 1f + (Back + 1f) * u * u * u + Back * u * u; }
                case Ease.InOutBack:
                {
                    const float b = Back * 1.525f;
                    return t < 0.5f ? 4f * t * t * ((b + 1f) * 2f * t - b) / 2f
                        : ((2f * t - 2f) * (2f * t - 2f) * ((b + 1f) * (2f * t - 2f) + b) + 2f) / 2f;
                }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default: return Out(t, 2);
            }
        }

        static float In(float t, int n) => MathF.Pow(t, n);
        static float Out(float t, int n) => 1f - MathF.Pow(1f - t, n);
        static float InOut(float t, int n) => t < 0.5f ? MathF.Pow(2f, n - 1) * MathF.Pow(t, n) : 1f - MathF.Pow(-2f * t + 2f, n) / 2f;

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
