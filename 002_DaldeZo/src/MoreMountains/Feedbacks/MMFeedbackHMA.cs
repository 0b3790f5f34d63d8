/*
 * Asks a TimelineController to open an HMA game, passing the selected gameEnum in string form
 * together with delayTime; nothing happens when no controller is set.
 */
using DG.Tweening;
using Sirenix.Serialization;
using MoreMountains.Tools;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;
using VEngine;
using DaldeZo.VelsaTec.MusicKit;

namespace MoreMountains.Feedbacks
{
    [AddComponentMenu("")]
    [FeedbackPath("Timeline/HMA")]
    [FeedbackHelp("控制hma状态")]
    public class MMFeedbackHMA : MMFeedback
    {
        public TimelineController controller;
        public HMGameEnum gameEnum;
        /// <summary>
        /// Passed unchanged to OpenHMA as its second argument.
        /// </summary>
        public float delayTime;

        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1)
        {
            if (controller != null)
            {
                controller.OpenHMA(gameEnum.FastEnumToString(), delayTime);
            }
        }
    }
}
