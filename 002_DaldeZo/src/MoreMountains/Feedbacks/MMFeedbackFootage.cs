/*
 * Plays a video clip on a VideoPlayer as a feedback step, holding an optional TimelineController
 * in its Wait status until the clip is prepared. CustomPlayFeedback copies a target's position and
 * scale onto the player's renderer, hides that renderer, hooks the prepare and end callbacks,
 * starts Prepare and subscribes to pause and resume events. OnVideoPrepare releases the timeline,
 * shows the renderer, applies the mask, optionally fades the material alpha and starts playback.
 * OnVideoComplete hides the renderer again and unsubscribes. LoadVideo can fill clip from
 * videoPath beforehand, and the loaded asset is released on the next load or on destroy.
 */
using System.Threading.Tasks;
using DG.Tweening;
using Sirenix.Serialization;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;
using VEngine;
using UnityEngine.Video;
using DaldeZo.VelsaTec.Common.Manager;

namespace MoreMountains.Feedbacks
{
    [AddComponentMenu("")]
    [FeedbackPath("VideoPlayer/Footage")]
    [FeedbackHelp("控制timeline视频状态")]
    public class MMFeedbackFootage : MMFeedback
    {
        private PlayState beforeState;

        public enum TargetEnum
        {
            Transform,
            Feedback
        }
        /// <summary>
        /// Chooses which of target or feedbacks the inspector shows; only Transform is read here,
        /// by SetPos.
        /// </summary>
        public TargetEnum targetEnum;

        [MMFEnumCondition("targetEnum", (int)TargetEnum.Transform)]
        public Transform target;
        [MMFEnumCondition("targetEnum", (int)TargetEnum.Feedback)]
        public MMFeedbacks feedbacks;
        /// <summary>
        /// When set, its status switches to Wait on play and back to UnWait once the video is
        /// prepared, and its isRealPause flag decides whether a resume event restarts the video.
        /// </summary>
        public TimelineController timelineController;

        public VideoPlayer videoPlayer;
        public VideoClip clip;
        /// <summary>
        /// Path that LoadVideo loads into clip; an empty or blank path leaves clip as it is.
        /// </summary>
        public string videoPath;

        [Header("是否使用Mask遮罩")]
        public bool useMask;
        /// <summary>
        /// Local position given to the renderer's first child when the mask is applied.
        /// </summary>
        [MMFCondition("useMask")]
        public Vector3 floatPos = Vector3.zero;
        /// <summary>
        /// Applied to the renderer's SpriteRenderer while the video shows, and reset to None when
        /// it ends.
        /// </summary>
        public SpriteMaskInteraction maskType;

        [Header("是否使用CrossFade")]
        public bool useCrossFade;
        [MMFCondition("useCrossFade")]
        public FootageCrossFade crossFade;

        public UnityEvent onPrepare;

        private float _AlphaCoeff;
        /// <summary>
        /// Setting this also writes the value to the material's _AlphaCoeff float, so render must
        /// be assigned first; the tween in OnVideoPrepare drives it through this setter.
        /// </summary>
        private float alphaCoeff
        {
            set
            {
                _AlphaCoeff = value;
                render.material.SetFloat("_AlphaCoeff" , value);
            }
            get { return _AlphaCoeff; }
        }

        private Renderer render;
        private Vector3 tempPos;

        private Asset videoAsset;

        /// <summary>
        /// Guards RegistEvent so repeated plays add each EventCenter listener once; UnRegistEvent
        /// clears it.
        /// </summary>
        private bool isRegist;

        void RegistEvent()
        {
            if (isRegist)
            {
                return;
            }
            isRegist = true;
            Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.Pause, PauseVideo);
            Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.Resume, UnPauseVideo);
            Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.TimelinePause, PauseVideo);
            Singleton<EventCenter>.Instance.AddListener(EventCenter.EventType.TimelineResume, UnPauseVideo);
        }

        void UnRegistEvent()
        {
            isRegist = false;
            Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.Pause, PauseVideo);
            Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.Resume, UnPauseVideo);
            Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.TimelinePause, PauseVideo);
            Singleton<EventCenter>.Instance.RemoveListener(EventCenter.EventType.TimelineResume, UnPauseVideo);
        }

        void UnPauseVideo()
        {
            // Playback resumes only when a controller is assigned and its isRealPause flag is
            // false; with no controller the video stays paused after a resume event.
            if (videoPlayer != null && timelineController != null && !timelineController.isRealPause)
            {
                videoPlayer.Play();
            }
        }

        void PauseVideo()
        {
            if (videoPlayer != null)
            {
                videoPlayer.Pause();
            }
        }

        /// <summary>
        /// Requires videoPlayer and its targetMaterialRenderer to be assigned. The renderer is
        /// hidden here and shown again only in OnVideoPrepare.
        /// </summary>
        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1)
        {
            // Cached for the later callbacks, which all use render rather than the player.
            render = videoPlayer.targetMaterialRenderer;
            SetPos();

            if (timelineController != null)
            {
                timelineController.SetStatus(TimelineController.TimelineStatus.Wait);
            }

            render.enabled = false;

            videoPlayer.SetDirectAudioMute(0, false);
            videoPlayer.clip = clip;
            // Removed first, so a replay on the same player keeps one handler of each.
            videoPlayer.prepareCompleted -= OnVideoPrepare;
            videoPlayer.prepareCompleted += OnVideoPrepare;
            videoPlayer.loopPointReached -= OnVideoComplete;
            videoPlayer.loopPointReached += OnVideoComplete;
            videoPlayer.Prepare();
            // Listeners live only for the span of playback; OnVideoComplete removes them.
            RegistEvent();
        }

        void OnVideoReady(VideoPlayer player, long index)
        {
            Debug.Log("Ready");
        }

        /// <summary>
        /// Runs when the clip reaches its end; it turns the mask off, hides the renderer and drops
        /// the listeners, but leaves the timeline status alone.
        /// </summary>
        void OnVideoComplete(VideoPlayer player)
        {
            Debug.Log("finish");
            SetMask(false);
            render.enabled = false;
            UnRegistEvent();
        }

        /// <summary>
        /// The order here is onPrepare and the timeline UnWait first, then the renderer is shown
        /// and the mask and fade set up, and Play comes last.
        /// </summary>
        void OnVideoPrepare(VideoPlayer player)
        {
            Debug.Log("Prepare");
            onPrepare?.Invoke();

            if (timelineController != null)
            {
                timelineController.SetStatus(TimelineController.TimelineStatus.UnWait);
            }

            render.enabled = true;
            SetMask();

            // Starts at StartAlpha and tweens to EndAlpha over Duration seconds, e.g. 0 to 1 over
            // 1 s fades the video in; crossFade must be set when this is on.
            if (useCrossFade)
            {
                alphaCoeff = crossFade.StartAlpha;
                DOTween.To(() =>
                {
                    return alphaCoeff;
                }, x =>
                {
                    alphaCoeff = x;
                }, crossFade.EndAlpha, crossFade.Duration);
            }

            videoPlayer.Play();
        }

        /// <summary>
        /// Expects render to have a child at index 0 and a SpriteRenderer. With isOpen true the
        /// child is active only if useMask is set, while maskType is applied either way.
        /// </summary>
        void SetMask(bool isOpen = true)
        {
            GameObject target = render.transform.GetChild(0).gameObject;
            SpriteRenderer targetSprite = render.GetComponent<SpriteRenderer>();
            if (isOpen)
            {
                target.SetActive(useMask);
                targetSprite.maskInteraction = maskType;
                target.transform.localPosition = floatPos;
            }
            else
            {
                target.SetActive(false);
                targetSprite.maskInteraction = SpriteMaskInteraction.None;
            }
        }

        void SetPos()
        {
            // Skipped when targetEnum is Feedback or target is null, leaving the renderer where it
            // was.
            if (render != null && targetEnum == TargetEnum.Transform && target != null)
            {
                tempPos = target.position;
                render.transform.position = tempPos;
                render.transform.localScale = target.localScale;
            }
        }

        /// <summary>
        /// 加载视频
        /// </summary>
        public async Task LoadVideo()
        {
            // Releases the previously loaded asset before loading a new one.
            Release();
            if (!string.IsNullOrWhiteSpace(videoPath))
            {
                videoAsset = await Singleton<ResManager>.Instance.LoadVideoARAsync(videoPath);
                // On a failed load a warning is logged and clip becomes null through the
                // null-conditional below, as it also does when the asset is not a VideoClip.
                if (videoAsset == null)
                {
                    Debug.LogWarning(transform.name + "--footageFeedback---Have--" + videoPath);
                }
                clip = videoAsset?.asset as VideoClip;
            }
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Release()
        {
            videoAsset?.Release();
        }

        private void OnDestroy()
        {
            Release();
        }

        /// <summary>
        /// Fade settings read by OnVideoPrepare; both alphas are limited to 0..1 in the inspector
        /// and Duration is in seconds, as DOTween takes it.
        /// </summary>
        [System.Serializable]
        public class FootageCrossFade
        {
            [Header("视频开始播放用的crossfade，startAlpha为初始alpha值，endAlpha值结束时的alpha值，duration为整个crossfade的时长")]
            [Range(0, 1)]
            public float StartAlpha;

            [Range(0, 1)]
            public float EndAlpha = 1;

            public float Duration = 1;
        }
    }
}
