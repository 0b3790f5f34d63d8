/*
 * Per-clip video settings and the handlers a playable calls through a video's life: LoadVideo
 * fetches the clip by videoPath, OnPrepare takes the player's target renderer, hides it and closes
 * the mask, OnBeginPlay shows it, opens the mask and may fade it in, and OnEndPlay hides it and
 * closes the mask, after an optional fade out. The renderer captured in OnPrepare is the shared
 * state; the begin and end handlers do nothing until it is set, or outside play mode. A dropped
 * frame sets the lost-sync flag, which callers read through IsLostSync.
 */
using DG.Tweening;
using DaldeZo.VelsaTec.Common.Manager;
using MoreMountains.Feedbacks;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using VEngine;
using VideoPlayer = UnityEngine.Video.VideoPlayer;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// 视频片段扩展
    /// </summary>
    [Serializable]
    public class VideoScriptPlayableExtension
    {
        [Header("视频开始的CrossFade")]
        [Header("是否使用CrossFade")]
        public bool useBeginCrossFade;
        [MMFCondition("useBeginCrossFade")]
        public BeginFootageCrossFade beginCrossFade;

        [Header("视频结束时的CrossFade")]
        [Header("是否使用EndCrossFade")]
        public bool useEndCrossFade;
        [MMFCondition("useEndCrossFade")]
        public EndFootageCrossFade endCrossFade;

        [Tooltip("1.useMask(是否使用遮罩)：如果勾选使用遮罩就可以设置视频遮罩的位置和遮罩类型，如果不勾选则不会设置遮罩位置，并且会把遮罩类型改为None2.localPos：在使用遮罩的情况下，对遮罩位置的设置才用本地坐标方式（即面板上显示的坐标）3.maskType：在使用遮罩的情况下，此选项对应VideoRender上的MaskInteraction类型，默认为None")]
        public FootageMask footageMask;
        public string videoPath;
        /// <summary>
        /// Set true by the frameDropped handler; only SetSyncStatus clears it.
        /// </summary>
        private bool isLostSync;
        private Renderer render;
        private Asset videoAsset;
        public void SetSyncStatus(bool status)
        {
            isLostSync = status;
        }
 
        public bool IsLostSync()
        {
            return isLostSync;
        }
        
        /// <summary>
        /// 视频预加载时的操作
        /// </summary>
        public void VideoPlayerExtensionHandler_OnPrepare(VideoPlayer videoPlayer)
        {
            // Hidden here so nothing shows before OnBeginPlay enables it.
            render = videoPlayer.targetMaterialRenderer;
            videoPlayer.frameDropped += VideoPlayer_frameDropped;

            if (render != null)
            {
                render.enabled = false;
                SetMask(false);
            }
        }

        private void VideoPlayer_frameDropped(VideoPlayer source)
        {
            Debug.Log("视频不同步");
            SetSyncStatus(true);
        }

        /// <summary>
        /// 开始播放时的操作
        /// </summary>
        public void VideoPlayerExtensionHandler_OnBeginPlay()
        {
            if (!Application.isPlaying) return;
            if (render == null) return;

            render.enabled = true;
            // The mask object is activated only when useMask is set; SetMask does nothing if the
            // renderer has no child.
            SetMask(footageMask.useMask);
            if (useBeginCrossFade)
            {
                beginCrossFade.DoCrossFade(beginCrossFade.StartAlpha, beginCrossFade.EndAlpha, render);
            }
        }

        /// <summary>
        /// 结束时时的操作
        /// </summary>
        public void VideoPlayerExtensionHandler_OnEndPlay()
        {
            if (!Application.isPlaying) return;
            if (render == null) return;

            // With an end fade the renderer stays shown until the fade is over; then (or at once
            // without one) it is disabled and the mask closed.
            if (useEndCrossFade)
            {
                endCrossFade.DoCrossFade(endCrossFade.StartAlpha, endCrossFade.EndAlpha, render, () =>
                {
                    if (render != null)
                    {
                        render.enabled = false;
                        SetMask(false);
                    }
                });
                return;
            }
            render.enabled = false;
            SetMask(false);
        }

        /// <summary>
        /// The mask is taken to be the renderer's first child, and the renderer's own
        /// SpriteRenderer is the one whose mask interaction changes.
        /// </summary>
        void SetMask(bool isOpen)
        {
            if (render == null) return;
            GameObject mask = null;
            if (render.transform.childCount > 0)
            {
                mask = render.transform.GetChild(0).gameObject;
            }
            if (mask == null) return;
            SpriteRenderer sp = render.GetComponent<SpriteRenderer>();
            footageMask.SetMask(mask, sp, isOpen);
        }

        /// <summary>
        /// 初始化视频相关
        /// </summary>
        /// <returns></returns>
        public async Task<UnityEngine.Video.VideoClip> LoadVideo()
        {
            // Release runs first, so the renderer is hidden and any earlier asset is released
            // before a new load replaces videoAsset.
            Release();
            if (!string.IsNullOrWhiteSpace(videoPath))
            {
                videoAsset = await Singleton<ResManager>.Instance.LoadVideoARAsync(videoPath);
                if (videoAsset == null)
                {
                    Debug.LogWarning(videoPath??"");
                }
                // Returns null when the load fails or the asset is not a VideoClip; a blank
                // videoPath returns null without loading.
                return videoAsset?.asset as UnityEngine.Video.VideoClip;
            }
            return null;
        }

        /// <summary>
        /// Called by LoadVideo and also usable on its own; each step is skipped when its object is
        /// null.
        /// </summary>
        public void Release()
        {
            if (render != null)
            {
                render.enabled = false;
            }
            videoAsset?.Release();
        }

    }
}
