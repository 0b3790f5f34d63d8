/*
 * Drives PlayableDirectors by mode when the feedback is active. Optionally every director in the
 * scene gets otherModes, then currentTimeline gets currentTimelineMode, then optionally each
 * director in listTimelines gets listMode. Because currentTimeline is set after the scene-wide
 * pass, its own mode wins over otherModes.
 */
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.Serialization;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;
using VEngine;

namespace MoreMountains.Feedbacks
{
    [AddComponentMenu("")]
    [FeedbackPath("Timeline/TimelineStatus")]
    [FeedbackHelp("用来控制timeline状态")]
    public class MMFeedbackTimelineStatus : MMFeedback
    {
        public enum Modes
        {
            /// <summary>
            /// None makes SetStatus do nothing, so a target can be left as it is.
            /// </summary>
            None,
            Play,
            Pause,
            Resume,
            Stop
        }

        [Header("当前选择的Timeline")]
        public PlayableDirector currentTimeline;
        public Modes currentTimelineMode;

        [Header("状态更改后要改变其他的timeline")]
        public bool listStatus;
        /// <summary>
        /// When true, every PlayableDirector found in the scene is set to otherModes.
        /// </summary>
        [Header("其他所有Timeline")]
        public bool otherStatus;
        [MMCondition("otherStatus", false)]
        public Modes otherModes;

        [MMCondition("listStatus", false)]
        public List<PlayableDirector> listTimelines = new List<PlayableDirector>();
        [MMCondition("listStatus", false)]
        public Modes listMode = Modes.Play;


        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1)
        {
            if (Active)
            {
                if (otherStatus)
                {
                    // FindObjectsOfType searches the loaded scenes on each play and returns only
                    // active objects.
                    var timelines = GetAllTimelines();
                    foreach (var item in timelines)
                    {
                        SetStatus(item , otherModes);
                    }
                }

                SetStatus(currentTimeline, currentTimelineMode);

                // The list pass runs last, so a director in listTimelines ends with listMode even
                // if it is also currentTimeline.
                if(listStatus)
                {
                    for(int i = 0;i < listTimelines.Count ;++i)
                    {
                        SetStatus(listTimelines[i], listMode);
                    }
                }
            }
        }

        private PlayableDirector[] GetAllTimelines()
        {
           return GameObject.FindObjectsOfType<PlayableDirector>();
        }

        private void SetStatus(PlayableDirector dir, Modes m)
        {
            // Null directors are ignored, which covers an unset currentTimeline and empty list
            // slots.
            if (dir == null) { return; }

            switch (m)
            {

                case Modes.Play:
                    dir.Play();
                    break;
                case Modes.Pause:
                    dir.Pause();
                    break;
                case Modes.Resume:
                    // Resume continues a paused director; it does not start a stopped one.
                    dir.Resume();
                    break;
                case Modes.Stop:
                    dir.Stop();
                    break;
            }
        }
    }
}
