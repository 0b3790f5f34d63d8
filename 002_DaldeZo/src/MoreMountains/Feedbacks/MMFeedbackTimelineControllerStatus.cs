/*
 * Sets a TimelineController's status. For Pause and Resume it first sets the controller's
 * real-pause flag, true on Pause and false on Resume; other statuses leave that flag as it is.
 */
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
    [FeedbackPath("Timeline/MMFeedbackTimelineControllerStatus")]
    [FeedbackHelp("通过TimelineController控制timeline的状态")]
    public class MMFeedbackTimelineControllerStatus : MMFeedback
    {
        public TimelineController controller;
        public TimelineController.TimelineStatus status;
        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1)
        {
            if (controller != null)
            {
                switch (status)
                {
                    case TimelineController.TimelineStatus.Pause:
                        controller.SetRealPause(true);
                        break;

                    case TimelineController.TimelineStatus.Resume:
                        controller.SetRealPause(false);
                        break;
                }

                // Called for every status, including Pause and Resume, after the flag is updated.
                controller.SetStatus(status);
            }
        }
    }
}
