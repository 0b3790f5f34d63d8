// Stand-in of DOTween's shortcut extensions on engine components (Transform, RectTransform, any Component) that the game calls.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static TweenerCore<Vector3, Vector3, VectorOptions> V3(Object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 end, float duration,
            AxisConstraint axis = AxisConstraint.None, bool snapping = false) =>
            TweenManager.Create(Vector3Plugin.Instance, getter, setter, end, duration, new VectorOptions { axisConstraint = axis, snapping = snapping }, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            V3(target, () => target.position, x => target.position = x, endValue, duration, AxisConstraint.None, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            V3(target, () => target.position, x => target.position = x, new Vector3(endValue, 0f, 0f), duration, AxisConstraint.X, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            V3(target, () => target.position, x => target.position = x, new Vector3(0f, endValue, 0f), duration, AxisConstraint.Y, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            V3(target, () => target.localPosition, x => target.localPosition = x, new Vector3(endValue, 0f, 0f), duration, AxisConstraint.X, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            V3(target, () => target.localPosition, x => target.localPosition = x, new Vector3(0f, endValue, 0f), duration, AxisConstraint.Y, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            V3(target, () => target.localScale, x => target.localScale = x, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            V3(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration) =>
            V3(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, 0f, 0f), duration, AxisConstraint.X);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration) =>
            V3(target, () => target.localScale, x => target.localScale = x, new Vector3(0f, endValue, 0f), duration, AxisConstraint.Y);

        /// <summary>Rotates to the given world euler angles; RotateMode.Fast takes the short way round on each axis.</summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            TweenManager.Create(RotatePlugin.Instance, () => target.rotation, x => target.rotation = x, endValue, duration, new QuaternionOptions { rotateMode = mode }, target);

        /// <summary>Moves through the world-space waypoints, starting from the current position, at constant speed along the curve.</summary>
        public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null) =>
            TweenManager.Create(PathPlugin.Instance, () => target.position, x => target.position = x, new Path(pathType, (Vector3[])path?.Clone(), resolution), duration,
                new PathOptions { mode = pathMode }, target);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            TweenManager.Create(Vector2Plugin.Instance, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration,
                new VectorOptions { snapping = snapping }, target);

        /// <summary>Kills the tweens that have this component as target; complete sends them to their end (firing onComplete) first.</summary>
        public static int DOKill(this Component target, bool complete = false) => ReferenceEquals(target, null) ? 0 : DOTween.Kill(target, complete);
        public static int DOPause(this Component target) => ReferenceEquals(target, null) ? 0 : DOTween.Pause(target);
        public static int DOPlay(this Component target) => ReferenceEquals(target, null) ? 0 : DOTween.Play(target);
    }
}
