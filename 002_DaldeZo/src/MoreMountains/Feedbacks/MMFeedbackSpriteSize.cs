/*
 * Animates a sliced SpriteRenderer's size from a start size to targetSize over duration, shaping
 * progress with curve. CustomPlayFeedback picks the start size and launches ChangeSize. That
 * coroutine steps a journey value each frame, in scaled or unscaled time and in the feedback's
 * play direction, then snaps to the final size.
 */
using MoreMountains.Feedbacks;
using System.Collections;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [AddComponentMenu("")]
    [FeedbackPath("Renderer/SpriteRendererSize")]
    [FeedbackHelp("用来控制2dSpriteRender在Sliced模式下的大小")]
    public class MMFeedbackSpriteSize : MMFeedback
    {
        public Vector2 initSize;
        public Vector2 targetSize;
        public SpriteRenderer sprite;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 0.05f), new Keyframe(0.9f, 0.95f), new Keyframe(1, 1));
        public float duration;
        public enum TimeScales { Scaled, Unscaled }
        /// <summary>
        /// Unscaled uses Time.unscaledDeltaTime, so the resize ignores timeScale.
        /// </summary>
        public TimeScales TimeScale;
        public bool isRelative;


        Vector3 tempSize;
        private Coroutine coroutine;

        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1)
        {
            // Size only applies to sliced sprites, so other draw modes are skipped.
            if (sprite.drawMode != SpriteDrawMode.Sliced)
            {
                return;
            }
            // isRelative starts from the current size, e.g. a size of (2,1) with target (4,1)
            // grows only the width; otherwise it starts from initSize.
            Vector2 startSize = isRelative ? sprite.size : initSize;
            coroutine = StartCoroutine(ChangeSize(startSize, targetSize, duration, curve));

        }



        protected virtual IEnumerator ChangeSize(Vector3 startSize, Vector3 endSize, float duration, AnimationCurve curve = null)
        {
            print($"{startSize} {endSize}");

            // Reverse playback counts journey down from duration to 0, so the curve runs backwards
            // from endSize toward startSize.
            float journey = NormalPlayDirection ? 0f : duration;
            while ((journey >= 0) && (journey <= duration))
            {
                // Percent is journey over duration, e.g. 0.5 s of 2 s gives 0.25; LerpUnclamped
                // lets curve values outside 0..1 overshoot the sizes.
                float percent = Mathf.Clamp01(journey / duration);
                tempSize = Vector3.LerpUnclamped(startSize, endSize, curve.Evaluate(percent));
                sprite.size = tempSize;
                if (TimeScale == TimeScales.Scaled)
                {
                    journey += NormalPlayDirection ? FeedbackDeltaTime : -FeedbackDeltaTime;
                }
                else
                {
                    journey += NormalPlayDirection ? Time.unscaledDeltaTime : -Time.unscaledDeltaTime;
                }
                yield return null;
            }
            // Snaps to the end of the direction played (startSize in reverse), because the last
            // step can pass the end of the range.
            sprite.size = NormalPlayDirection ? endSize : startSize;

            coroutine = null;
        }
    }
}
