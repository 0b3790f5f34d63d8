// Stand-in of MoreMountains.Feedbacks.MMFeedback: one feedback, a component beside its MMFeedbacks, and its timing.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public class MMFeedbackTiming
    {
        public enum TimescaleModes { Scaled, Unscaled }
        public enum PlayDirections { FollowMMFeedbacksDirection, OppositeMMFeedbacksDirection, AlwaysNormal, AlwaysRewind }

        public TimescaleModes TimescaleMode = TimescaleModes.Scaled;
        public float InitialDelay;
        public PlayDirections PlayDirection = PlayDirections.FollowMMFeedbacksDirection;
    }

    public abstract class MMFeedback : MonoBehaviour
    {
        public bool Active = true;
        public string Label = "MMFeedback";
        [Range(0, 100)]
        public float Chance = 100f;
        public MMFeedbackTiming Timing = new MMFeedbackTiming();
        [SerializeField]
        protected float _feedbackDuration;

        [NonSerialized] public GameObject Owner;
        [NonSerialized] internal MMFeedbacks Host;
        [NonSerialized] protected bool _initialized;
        [NonSerialized] readonly List<Coroutine> _delayedPlays = new List<Coroutine>();

        /// <summary>
        /// How long one play lasts. Feedbacks without a duration of their own keep the value they are given;
        /// MMFeedbacks uses it (with the initial delay) to tell when a play is over.
        /// </summary>
        public virtual float FeedbackDuration
        {
            get => _feedbackDuration;
            set => _feedbackDuration = value;
        }

        public float FeedbackDeltaTime => Timing.TimescaleMode == MMFeedbackTiming.TimescaleModes.Scaled ? Time.deltaTime : Time.unscaledDeltaTime;
        public float FeedbackTime => Timing.TimescaleMode == MMFeedbackTiming.TimescaleModes.Scaled ? Time.time : Time.unscaledTime;

        /// <summary>False when the feedback runs in reverse: its own setting, or the owning MMFeedbacks played bottom to top.</summary>
        public bool NormalPlayDirection
        {
            get
            {
                bool hostNormal = Host == null || Host.Direction == MMFeedbacks.Directions.TopToBottom;
                switch (Timing.PlayDirection)
                {
                    case MMFeedbackTiming.PlayDirections.AlwaysNormal: return true;
                    case MMFeedbackTiming.PlayDirections.AlwaysRewind: return false;
                    case MMFeedbackTiming.PlayDirections.OppositeMMFeedbacksDirection: return !hostNormal;
                    default: return hostNormal;
                }
            }
        }

        public virtual void Initialization(GameObject owner = null)
        {
            _initialized = true;
            Owner = owner != null ? owner : gameObject;
            CustomInitialization(Owner);
        }

        /// <summary>Plays the feedback unless it is inactive or loses its Chance roll; InitialDelay postpones it.</summary>
        public virtual void Play(Vector3 position, float feedbacksIntensity = 1f)
        {
            if (!Active)
            {
                return;
            }
            if (!_initialized)
            {
                Initialization(Owner);
            }
            if (Chance <= 0f || (Chance < 100f && UnityEngine.Random.Range(0f, 100f) > Chance))
            {
                return;
            }
            if (Timing.InitialDelay > 0f)
            {
                _delayedPlays.Add(StartCoroutine(PlayAfterDelay(position, feedbacksIntensity)));
            }
            else
            {
                CustomPlayFeedback(position, feedbacksIntensity);
            }
        }

        IEnumerator PlayAfterDelay(Vector3 position, float feedbacksIntensity)
        {
            if (Timing.TimescaleMode == MMFeedbackTiming.TimescaleModes.Scaled)
            {
                yield return new WaitForSeconds(Timing.InitialDelay);
            }
            else
            {
                yield return new WaitForSecondsRealtime(Timing.InitialDelay);
            }
            CustomPlayFeedback(position, feedbacksIntensity);
        }

        public virtual void Stop(Vector3 position, float feedbacksIntensity = 1f)
        {
            CancelDelayedPlays();
            CustomStopFeedback(position, feedbacksIntensity);
        }

        public virtual void ResetFeedback()
        {
            CancelDelayedPlays();
            CustomReset();
        }

        void CancelDelayedPlays()
        {
            foreach (var co in _delayedPlays)
            {
                if (co != null)
                {
                    StopCoroutine(co);
                }
            }
            _delayedPlays.Clear();
        }

        protected virtual void CustomInitialization(GameObject owner)
        {
        }

        protected abstract void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1f);

        protected virtual void CustomStopFeedback(Vector3 position, float feedbacksIntensity = 1f)
        {
        }

        protected virtual void CustomReset()
        {
        }
    }

    /// <summary>Where the feedback sits in the editor's add menu; the last segment is its name.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FeedbackPathAttribute : Attribute
    {
        public readonly string Path;
        public readonly string Name;

        public FeedbackPathAttribute(string path)
        {
            Path = path;
            Name = path.Substring(path.LastIndexOf('/') + 1);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FeedbackHelpAttribute : Attribute
    {
        public readonly string HelpText;

        public FeedbackHelpAttribute(string helpText)
        {
            HelpText = helpText;
        }
    }

    /// <summary>Inspector hint: the field is shown only while the named bool field is true.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class MMFConditionAttribute : Attribute
    {
        public readonly string ConditionBoolean;
        public readonly bool Hidden;

        public MMFConditionAttribute(string conditionBoolean, bool hidden = false)
        {
            ConditionBoolean = conditionBoolean;
            Hidden = hidden;
        }
    }

    /// <summary>Inspector hint: the field is shown only while the named enum field has one of the values.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class MMFEnumConditionAttribute : Attribute
    {
        public readonly string ConditionEnum;
        public readonly int[] EnumValues;

        public MMFEnumConditionAttribute(string conditionEnum, params int[] enumValues)
        {
            ConditionEnum = conditionEnum;
            EnumValues = enumValues;
        }
    }
}
