using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Video;

namespace DaldeZo.VelsaTec.Timeline
{
    /// <summary>
    /// A video clip on an HMVideoScriptPlayableTrack: its behaviour plays the VideoController's player for
    /// this asset in step with the director.
    /// </summary>
    [Serializable]
    public class HMVideoScriptPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        public ExposedReference<VideoController> videoController;
        public VideoScriptPlayableExtension videoExtension = new VideoScriptPlayableExtension();
        /// <summary>
        /// How long before the clip starts its video may already be prepared.
        /// </summary>
        public double preloadTime;
        [NonSerialized]
        public VideoClip videoClip;

        public ClipCaps clipCaps => ClipCaps.None;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<HMVideoPlayableBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.asset = this;
            behaviour.videoController = videoController.Resolve(graph.GetResolver());
            behaviour.preloadTime = preloadTime;
            return playable;
        }
    }

    /// <summary>
    /// Plays the clip's video while the director is inside the clip, keeps the video's time on the
    /// director's, pauses with the director and stops when the director leaves the clip.
    /// </summary>
    public class HMVideoPlayableBehaviour : PlayableBehaviour
    {
        /// <summary>
        /// The video is put back on the director's time when it drifts further than this.
        /// </summary>
        const double MaxDrift = 0.2;

        public HMVideoScriptPlayableAsset asset;
        public VideoController videoController;
        public double preloadTime;
        private VideoPlayer videoPlayer;
        private bool prepared;
        private bool playing;

        private VideoPlayer GetPlayer()
        {
            if (videoPlayer == null && videoController != null)
            {
                videoPlayer = videoController.GetVideoPlayer(asset);
                if (videoPlayer != null && asset.videoClip != null)
                {
                    videoPlayer.clip = asset.videoClip;
                }
            }
            return videoPlayer;
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            PlayVideo(playable);
        }

        private void PlayVideo(Playable playable)
        {
            var player = GetPlayer();
            if (player == null)
            {
                return;
            }
            if (!prepared)
            {
                prepared = true;
                asset.videoExtension.VideoPlayerExtensionHandler_OnPrepare(player);
            }
            player.time = playable.GetTime();
            player.Play();
            if (!playing)
            {
                playing = true;
                asset.videoExtension.VideoPlayerExtensionHandler_OnBeginPlay();
            }
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            // The scheduler stops the video on the clip's first frame when the clip starts where the director does
            // (time 0); inside the clip it plays again.
            if (!playing && info.effectivePlayState == PlayState.Playing)
            {
                PlayVideo(playable);
            }
            if (!playing || videoPlayer == null)
            {
                return;
            }
            if (Math.Abs(videoPlayer.time - playable.GetTime()) > MaxDrift || asset.videoExtension.IsLostSync())
            {
                videoPlayer.time = playable.GetTime();
                asset.videoExtension.SetSyncStatus(false);
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (videoPlayer == null)
            {
                return;
            }
            // The director pausing only pauses the video; leaving the clip stops it.
            if (!playable.GetGraph().IsPlaying())
            {
                videoPlayer.Pause();
            }
            else
            {
                StopVideo();
            }
        }

        public void StopVideo()
        {
            if (videoPlayer == null || !playing)
            {
                return;
            }
            playing = false;
            videoPlayer.Stop();
            asset.videoExtension.VideoPlayerExtensionHandler_OnEndPlay();
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            StopVideo();
            if (videoController != null && asset != null)
            {
                videoController.DestroyTrack(asset.GetInstanceID());
            }
        }
    }
}
