// Stand-in of MoreMountains.Feedbacks.MMFeedbackParticles (the game's modified copy, with needRestart): drives a bound ParticleSystem.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [AddComponentMenu("")]
    [FeedbackPath("Particles/Particles Play")]
    [FeedbackHelp("Plays, stops or pauses the bound particle system.")]
    public class MMFeedbackParticles : MMFeedback
    {
        public enum Modes { Play, Stop, Pause }

        public Modes Mode = Modes.Play;
        public ParticleSystem BoundParticleSystem;
        public bool StopSystemOnInit = true;
        /// <summary>When set, each play stops and clears the system first, so it starts over instead of continuing.</summary>
        public bool needRestart;

        protected override void CustomInitialization(GameObject owner)
        {
            if (StopSystemOnInit && BoundParticleSystem != null)
            {
                BoundParticleSystem.Stop(true);
            }
        }

        protected override void CustomPlayFeedback(Vector3 position, float feedbacksIntensity = 1f)
        {
            if (BoundParticleSystem == null)
            {
                return;
            }
            switch (Mode)
            {
                case Modes.Play:
                    if (needRestart)
                    {
                        BoundParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    }
                    BoundParticleSystem.Play(true);
                    break;
                case Modes.Stop:
                    BoundParticleSystem.Stop(true);
                    break;
                case Modes.Pause:
                    BoundParticleSystem.Pause(true);
                    break;
            }
        }

        protected override void CustomStopFeedback(Vector3 position, float feedbacksIntensity = 1f)
        {
            if (BoundParticleSystem != null)
            {
                BoundParticleSystem.Stop(true);
            }
        }

        protected override void CustomReset()
        {
            if (BoundParticleSystem != null)
            {
                BoundParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }
}
