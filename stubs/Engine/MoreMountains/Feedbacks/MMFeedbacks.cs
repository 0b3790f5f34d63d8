// Stand-in of MoreMountains.Feedbacks.MMFeedbacks: plays, stops and resets a list of MMFeedback components.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public class MMFeedbacksEvents
    {
        /// <summary>On by default here, so listeners added from code (Events.OnPlay.AddListener) are called.</summary>
        public bool TriggerUnityEvents = true;
        public UnityEvent OnPlay = new UnityEvent();
        public UnityEvent OnStop = new UnityEvent();
        public UnityEvent OnReset = new UnityEvent();
        public UnityEvent OnComplete = new UnityEvent();

        internal void Trigger(UnityEvent unityEvent)
        {
            if (TriggerUnityEvents && unityEvent != null)
            {
                unityEvent.Invoke();
            }
        }
    }

    [AddComponentMenu("More Mountains/Feedbacks/MMFeedbacks")]
    public class MMFeedbacks : MonoBehaviour
    {
        public enum Directions { TopToBottom, BottomToTop }
        public enum InitializationModes { Script, Awake, Start }

        /// <summary>
        /// The feedbacks, played in list order. Left empty, it is filled with the MMFeedback components of this
        /// GameObject (where the editor adds them), in component order.
        /// </summary>
        public List<MMFeedback> Feedbacks = new List<MMFeedback>();
        public InitializationModes InitializationMode = InitializationModes.Start;
        public Directions Direction = Directions.TopToBottom;
        public bool AutoPlayOnStart;
        public bool AutoPlayOnEnable;
        public MMFeedbacksEvents Events = new MMFeedbacksEvents();

        [NonSerialized] bool _initialized;
        [NonSerialized] bool _playing;
        [NonSerialized] float _endScaled;
        [NonSerialized] float _endUnscaled;

        /// <summary>True from PlayFeedbacks until the longest InitialDelay + FeedbackDuration of the played feedbacks has passed.</summary>
        public bool IsPlaying => _playing && (Time.time < _endScaled || Time.unscaledTime < _endUnscaled);

        public float TotalDuration
        {
            get
            {
                float total = 0f;
                foreach (var feedback in Feedbacks)
                {
                    if (feedback != null && feedback.Active)
                    {
                        total = Mathf.Max(total, feedback.Timing.InitialDelay + feedback.FeedbackDuration);
                    }
                }
                return total;
            }
        }

        protected virtual void Awake()
        {
            CollectFeedbacks();
            if (InitializationMode == InitializationModes.Awake)
            {
                Initialization();
            }
        }

        protected virtual void Start()
        {
            if (InitializationMode == InitializationModes.Start && !_initialized)
            {
                Initialization();
            }
            if (AutoPlayOnStart)
            {
                PlayFeedbacks();
            }
        }

        protected virtual void OnEnable()
        {
            if (AutoPlayOnEnable && _initialized)
            {
                PlayFeedbacks();
            }
        }

        protected virtual void Update()
        {
            if (_playing && !IsPlaying)
            {
                _playing = false;
                Events.Trigger(Events.OnComplete);
            }
        }

        void CollectFeedbacks()
        {
            if (Feedbacks == null)
            {
                Feedbacks = new List<MMFeedback>();
            }
            if (Feedbacks.Count == 0)
            {
                Feedbacks.AddRange(GetComponents<MMFeedback>());
            }
        }

        public virtual void Initialization()
        {
            Initialization(gameObject);
        }

        public virtual void Initialization(GameObject owner)
        {
            CollectFeedbacks();
            _initialized = true;
            _playing = false;
            foreach (var feedback in Feedbacks)
            {
                if (feedback != null)
                {
                    feedback.Host = this;
                    feedback.Initialization(owner);
                }
            }
        }

        public virtual void PlayFeedbacks()
        {
            PlayFeedbacks(transform.position, 1f);
        }

        public virtual void PlayFeedbacks(Vector3 position, float feedbacksIntensity = 1f)
        {
            if (!_initialized)
            {
                Initialization();
            }
            Events.Trigger(Events.OnPlay);
            _playing = true;
            _endScaled = Time.time;
            _endUnscaled = Time.unscaledTime;
            foreach (var feedback in Ordered())
            {
                if (feedback == null || !feedback.Active)
                {
                    continue;
                }
                float span = feedback.Timing.InitialDelay + feedback.FeedbackDuration;
                if (feedback.Timing.TimescaleMode == MMFeedbackTiming.TimescaleModes.Scaled)
                {
                    _endScaled = Mathf.Max(_endScaled, Time.time + span);
                }
                else
                {
                    _endUnscaled = Mathf.Max(_endUnscaled, Time.unscaledTime + span);
                }
                feedback.Play(position, feedbacksIntensity);
            }
            if (!IsPlaying)
            {
                _playing = false;
                Events.Trigger(Events.OnComplete);
            }
        }

        public virtual void StopFeedbacks()
        {
            StopFeedbacks(transform.position, 1f);
        }

        public virtual void StopFeedbacks(Vector3 position, float feedbacksIntensity = 1f)
        {
            foreach (var feedback in Ordered())
            {
                if (feedback != null)
                {
                    feedback.Stop(position, feedbacksIntensity);
                }
            }
            _playing = false;
            Events.Trigger(Events.OnStop);
        }

        public virtual void ResetFeedbacks()
        {
            foreach (var feedback in Ordered())
            {
                if (feedback != null)
                {
                    feedback.ResetFeedback();
                }
            }
            _playing = false;
            Events.Trigger(Events.OnReset);
        }

        /// <summary>Plays the list in the other order from now on.</summary>
        public virtual void Revert()
        {
            Direction = Direction == Directions.TopToBottom ? Directions.BottomToTop : Directions.TopToBottom;
        }

        IEnumerable<MMFeedback> Ordered()
        {
            CollectFeedbacks();
            var list = new List<MMFeedback>(Feedbacks);
            if (Direction == Directions.BottomToTop)
            {
                list.Reverse();
            }
            return list;
        }
    }
}
