/*
 * Plays a list of Spine animations layered on separate tracks, on either a world SkeletonAnimation
 * or a UI SkeletonGraphic chosen by spineType. Each play first sets every existing track of the
 * chosen skeleton to an empty animation. It then assigns MixList entry i to track i with that
 * entry's loop flag, so later entries sit on higher tracks above earlier ones.
 */
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// One entry of the mix: the animation name and whether it loops on its track.
    /// </summary>
    [System.Serializable]
    public class SpineMix
    {
        public bool isLoop;
        public string animName = "idle";
    }

    /// <summary>
    /// 用来混合Spine动画
    /// </summary>
    [AddComponentMenu("")]
    [FeedbackPath("Spine/SpineMix")]
    [FeedbackHelp("用来混合Spine动画")]
    public class MMFeedbackSpineMix : MMFeedback
    {

        public enum SpineTypeEnum
        {
            UI,
            Render
        }
        /// <summary>
        /// Selects which skeleton is driven; the field for the other type is ignored.
        /// </summary>
        public SpineTypeEnum spineType = SpineTypeEnum.Render;
        [MMEnumCondition("spineType", (int)SpineTypeEnum.Render)]
        public SkeletonAnimation spine;
        [MMEnumCondition("spineType", (int)SpineTypeEnum.UI)]
        public SkeletonGraphic uiSpine;
        /// <summary>
        /// List order sets the track indices, e.g. with [idle, blink] idle goes on track 0 and
        /// blink on track 1. An empty list just clears the tracks.
        /// </summary>
        public List<SpineMix> MixList = new List<SpineMix>();

        private void StopRenderTracks()
        {
            if (spine == null)
            {
                return;
            }
            // The track array can hold null slots for unused indices, and those are skipped.
            int trackCount = spine.state.Tracks.Count;
            for (int i = 0; i < trackCount; i++)
            {
                TrackEntry track = spine.state.Tracks.Items[i];
                if (track != null)
                {
                    int trackIndex = track.TrackIndex;
                    spine.state.SetEmptyAnimation(trackIndex, 0);
                }
            }
        }

        private void StopUITracks()
        {
            if (uiSpine == null)
            {
                return;
            }

            // Same clearing as StopRenderTracks, done through the SkeletonGraphic's
            // AnimationState.
            int trackCount = uiSpine.AnimationState.Tracks.Count;

            for (int i = 0; i < trackCount; i++)
            {
                TrackEntry track = uiSpine.AnimationState.Tracks.Items[i];
                if (track != null)
                {
                    int trackIndex = track.TrackIndex;
                    uiSpine.AnimationState.SetEmptyAnimation(trackIndex, 0);
                }
            }
        }

        private void PlayRenderSpine()
        {
            if (spine == null)
            {
                return;
            }
            StopRenderTracks();

            int listCount = MixList.Count;
            // Tracks beyond the list length stay empty after the clear.
            for (int i = 0; i < listCount; i++)
            {
                SpineMix target = MixList[i];
                spine.state.SetAnimation(i, target.animName, target.isLoop);
            }


        }

        private void PlayUISpine()
        {
            if (uiSpine == null)
            {
                return;
            }
            StopUITracks();

            int listCount = MixList.Count;
            for (int i = 0; i < listCount; i++)
            {
                SpineMix target = MixList[i];
                uiSpine.AnimationState.SetAnimation(i, target.animName, target.isLoop);
            }
        }

        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1)
        {
            // Any value other than Render takes the UI path.
            if (spineType == SpineTypeEnum.Render)
            {
                PlayRenderSpine();
            }
            else
            {
                PlayUISpine();
            }

        }

    }
}
