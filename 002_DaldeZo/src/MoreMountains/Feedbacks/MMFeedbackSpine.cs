/*
 * Switches a SkeletonAnimation to one animation on track 0. It activates the object, clears every
 * existing track to an empty animation, sets the skin name, optionally re-initializes the skeleton
 * and then plays AnimationName with the Loop flag.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    /// <summary>
    /// 用来控制spine状态
    /// </summary>
    [AddComponentMenu("")]
    [FeedbackPath("Spine/SpineStatus")]
    [FeedbackHelp("用来控制Spine状态")]
    public class MMFeedbackSpine : MMFeedback
    {
        public SkeletonAnimation spine;
        public string SkinName = "default";
        public string AnimationName = "idle";
        public bool Loop;
        public bool IsInitialize=true;
        /// <summary>
        /// Walks the state's track array and sets each non-null entry to an empty animation with
        /// zero mix time, so the clear is immediate.
        /// </summary>
        private void StopTracks()
        {
            if (spine==null)
            {
                return;
            }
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
        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1)
        {       
            if (spine==null)
            {
                return ;
            }
            if(!spine.gameObject.activeSelf)
            {
                spine.gameObject.SetActive (true);
            }        
            StopTracks();
            int trackIndex = 0;
            // The name "none" only clears track 0 and returns, leaving skin and initialization
            // untouched.
            if (AnimationName=="none")
            {
                spine.state.SetEmptyAnimation(trackIndex,0); 
                return;
            } 
             spine.initialSkinName=SkinName;
            // Initialize(true) rebuilds the skeleton using the skin name set above; turning
            // IsInitialize off keeps the current skeleton.
            if(IsInitialize)
            {
                spine.Initialize(true);
            }
            spine.state.SetAnimation(trackIndex, AnimationName, Loop);

        }
    }
}
