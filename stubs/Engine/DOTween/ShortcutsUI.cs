// Stand-in of DOTween's UI module shortcuts (DOTweenModuleUI) that the game calls on Image.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration) =>
            TweenManager.Create(ColorPlugin.Instance, () => target.color, x => target.color = x, endValue, duration, default(ColorOptions), target);

        /// <summary>Tweens only the alpha of the image's colour.</summary>
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration) =>
            TweenManager.Create(ColorPlugin.Instance, () => target.color, x => target.color = x, new Color(0f, 0f, 0f, endValue), duration,
                new ColorOptions { alphaOnly = true }, target);

        /// <summary>The end value is clamped to 0..1, as fillAmount is.</summary>
        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration) =>
            TweenManager.Create(FloatPlugin.Instance, () => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration, default(FloatOptions), target);
    }
}
