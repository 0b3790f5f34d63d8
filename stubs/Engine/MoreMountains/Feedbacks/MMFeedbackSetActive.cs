// Stand-in of MoreMountains.Feedbacks.MMFeedbackSetActive: sets a target GameObject active or inactive on init, play, stop and reset.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [AddComponentMenu("")]
    [FeedbackPath("GameObject/Set Active")]
    [FeedbackHelp("Sets the target GameObject active or inactive (or toggles it) on init, play, stop and reset.")]
    public class MMFeedbackSetActive : MMFeedback
    {
        public enum PossibleStates { Active, Inactive, Toggle }

        public GameObject TargetGameObject;
        public bool SetStateOnInit;
        public PossibleStates StateOnInit = PossibleStates.Inactive;
        public bool SetStateOnPlay = true;
        public PossibleStates StateOnPlay = PossibleStates.Active;
        public bool SetStateOnStop;
        public PossibleStates StateOnStop = PossibleStates.Inactive;
        public bool SetStateOnReset;
        public PossibleStates StateOnReset = PossibleStates.Inactive;

        protected override void CustomInitialization(GameObject owner)
        {
            if (SetStateOnInit)
            {
                SetStatus(StateOnInit);
            }
        }

        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1f)
        {
            if (SetStateOnPlay)
            {
                SetStatus(StateOnPlay);
            }
        }

        protected override void CustomStopFeedback(Vector3 position, float feedbacksIntensity = 1f)
        {
            if (SetStateOnStop)
            {
                SetStatus(StateOnStop);
            }
        }

        protected override void CustomReset()
        {
            if (SetStateOnReset)
            {
                SetStatus(StateOnReset);
            }
        }

        void SetStatus(PossibleStates state)
        {
            if (TargetGameObject == null)
            {
                return;
            }
            bool active = state == PossibleStates.Active || (state == PossibleStates.Toggle && !TargetGameObject.activeSelf);
            TargetGameObject.SetActive(active);
        }
    }
}
