/*
 * Resets a Spine skeleton and starts a configured set of animations. Play sets every existing
 * track to an empty animation with no mix time, then sets each entry of SpineAnimInfos on its
 * track. Start calls Play, and calling Play again restarts the same setup.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

namespace DaldeZo.VelsaTec
{
    public class UpToMountainInitSpine : MonoBehaviour
    {
        [System.Serializable]
        public class HMSpineAnimInfo
        {
            public string AnimName;
            /// <summary>
            /// Spine track number the animation plays on.
            /// </summary>
            public int index;
            public bool loop;
        }

        public HMSpineAnimInfo[] SpineAnimInfos;
        SkeletonAnimation skeletonAnimation;
        void Start()
        {
            Play();
        }

        public void Play()
        {
            skeletonAnimation = GetComponent<SkeletonAnimation>();
            var track = skeletonAnimation.AnimationState.Tracks;
            for (int i = 0,count = track.Count; i < count; i++)
            {
                TrackEntry trackEntry = track.Items[i];
                // Slots in the track list can be null and are skipped.
                if (trackEntry != null)
                {
                    int trackIndex = trackEntry.TrackIndex;
                    skeletonAnimation.AnimationState.SetEmptyAnimation(trackIndex, 0);
                }
            }
            // Entries on the same track replace one another, so the last one in the array stays.
            foreach (var item in SpineAnimInfos)
            {
                skeletonAnimation.AnimationState.SetAnimation(item.index, item.AnimName, item.loop);
            }         
        }

    }
}
