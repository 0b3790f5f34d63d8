/*
 * Two serializable settings blocks that fade a video renderer's material by tweening its
 * _AlphaCoeff float with DOTween. Each DoCrossFade stores the renderer, writes the start value at
 * once and then tweens the value to the end over Duration seconds; every tween step goes through
 * the alphaCoeff setter, which writes the material property. The end variant can also run a
 * callback when its tween completes.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using VEngine;
using VideoPlayer = UnityEngine.Video.VideoPlayer;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// 视频开始时Crossfade
    /// </summary>
    [Serializable]
    public class BeginFootageCrossFade
    {
        [Header("视频播放用的crossfade")]
        [Header("startAlpha为初始alpha值，endAlpha值结束时的alpha值")]
        [Header("uration为整个crossfade的时长")]

        [Range(0, 1)]
        public float StartAlpha;
        [Range(0, 1)]
        public float EndAlpha = 1;

        [Header("duration为整个crossfade的时长")]
        public float Duration = 1;
        /// <summary>
        /// Backing value for the tween getter; the setter also pushes each value to the material,
        /// so render must be set before alphaCoeff is assigned.
        /// </summary>
        private float _AlphaCoeff;
        private Renderer render;
        private float alphaCoeff
        {
            set
            {
                _AlphaCoeff = value;
                render.material.SetFloat("_AlphaCoeff", value);
            }

            get
            {
                return _AlphaCoeff;
            }
        }

        /// <summary>
        /// A null renderer leaves the material untouched and starts no tween. Example: StartAlpha
        /// 0, EndAlpha 1 and Duration 1 make the material's _AlphaCoeff jump to 0 and reach 1 after
        /// one second.
        /// </summary>
        public void DoCrossFade(float startAlpha, float endAlpha, Renderer videoRender)
        {
            if (videoRender == null) return;

            render.DOKill();

            render = videoRender;
            alphaCoeff = startAlpha;
            DOTween.To(() => alphaCoeff, x => alphaCoeff = x, endAlpha, Duration);
        }
    }

    /// <summary>
    /// 视频片段结束时Crossfade
    /// </summary>
    [Serializable]
    public class EndFootageCrossFade
    {
        [Header("视频播放用的crossfade")]
        [Header("startAlpha为初始alpha值，endAlpha值结束时的alpha值")]
        [Header("uration为整个crossfade的时长")]

        [Range(1, 0)]
        public float StartAlpha = 1;
        [Range(1, 0)]
        public float EndAlpha;

        [Header("duration为整个crossfade的时长")]
        public float Duration = 1;
        private float _AlphaCoeff;
        private Renderer render;
        private float alphaCoeff
        {
            set
            {
                _AlphaCoeff = value;
                render.material.SetFloat("_AlphaCoeff", value);
            }

            get
            {
                return _AlphaCoeff;
            }
        }

        public void DoCrossFade(float startAlpha, float endAlpha, Renderer videoRender, Action completeAct = null)
        {
            if (videoRender == null) return;

            render.DOKill();

            render = videoRender;
            alphaCoeff = startAlpha;
            // completeAct may be null; it runs only if the tween reaches its end.
            DOTween.To(() => alphaCoeff, x => alphaCoeff = x, endAlpha, Duration).OnComplete(() =>
            {
                completeAct?.Invoke();
            });
        }
    }
}
