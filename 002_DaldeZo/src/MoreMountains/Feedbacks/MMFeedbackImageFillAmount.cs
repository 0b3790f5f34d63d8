/*
 * Tweens an Image's fillAmount from startValue to endValue over duration with DOTween and invokes
 * OnComplete when the tween finishes.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.Logs;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace MoreMountains.Feedbacks
{
    [AddComponentMenu("")]
    [FeedbackPath("UI/ImageFillAmount")]
    [FeedbackHelp("用来控制Image的fillamount")]
    public class MMFeedbackImageFillAmount : MMFeedback
    {
        public Image img;
        public float startValue;
        public float endValue;
        public float duration;

        public UnityEvent OnComplete;

        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1)
        {
            if (img == null)
            {
                return;
            }
            // Kills any running tween on the image first, so a replay restarts cleanly from
            // startValue.
            img.DOKill();

            // Only Filled images use fillAmount; any other type logs an error and stops, after the
            // old tween has already been killed.
            if (img.type != Image.Type.Filled)
            {
                Log.Error("Image的type不是fill类型");
                return;
            }

            img.fillAmount = startValue;
            img.DOFillAmount(endValue, duration).OnComplete(() =>
            {
                OnComplete?.Invoke();
            });

        }
    }
}
