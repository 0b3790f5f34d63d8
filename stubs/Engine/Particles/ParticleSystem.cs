// Stand-in of UnityEngine.ParticleSystem: play state, emission (rate and bursts) and particle lifetimes over time; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystem : Component, IEnableHandler, IDestroyHandler
    {
        /// <summary>
        /// Holds only a constant in this stub; Unity's MinMaxCurve also has curve and
        /// random-between-values modes.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>
        /// Holds a single color only; Unity's MinMaxGradient also has gradient and random modes.
        /// </summary>
        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        /// <summary>
        /// Only time and count exist here, so a burst fires once per cycle; Unity's bursts also
        /// have a cycle count, a repeat interval and a probability.
        /// </summary>
        public struct Burst
        {
            public float time;
            public MinMaxCurve count;

            public Burst(float time, short count)
            {
                this.time = time;
                this.count = count;
            }

            public Burst(float time, MinMaxCurve count)
            {
                this.time = time;
                this.count = count;
            }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;

            internal MainModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.looping; set => ps.looping = value; }
            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value.constant; }
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value.constant; }
            public MinMaxCurve startSpeed { get => ps.startSpeed; set => ps.startSpeed = value.constant; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value.color; }
            public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
            public bool useUnscaledTime { get => ps.useUnscaledTime; set => ps.useUnscaledTime = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;

            internal EmissionModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value.constant; }
            public int burstCount => ps.bursts.Length;
            public void SetBursts(Burst[] bursts) => ps.bursts = (Burst[])bursts.Clone();
            public Burst GetBurst(int index) => ps.bursts[index];
        }

        enum State { Stopped, Playing, Paused }

        // Serialized settings (prefab fields); MainModule and EmissionModule read and write them.
        public float duration = 5f;
        public bool looping = true;
        public bool playOnAwake = true;
        public float startLifetime = 5f;
        public float startSize = 1f;
        public float startSpeed = 5f;
        public Color startColor = Color.white;
        public float simulationSpeed = 1f;
        public int maxParticles = 1000;
        public bool useUnscaledTime;
        public bool emissionEnabled = true;
        public float rateOverTime = 10f;
        public Burst[] bursts = Array.Empty<Burst>();

        [NonSerialized] State state = State.Stopped;
        /// <summary>
        /// Each particle is only its age; positions, velocities, sizes and colors are not
        /// simulated, so startSize, startSpeed and startColor are stored but never used.
        /// </summary>
        [NonSerialized] readonly List<float> ages = new List<float>();
        [NonSerialized] float cycleTime;
        [NonSerialized] float emitDebt;
        [NonSerialized] bool emitting;
        [NonSerialized] int burstIndex;

        static readonly List<ParticleSystem> all = new List<ParticleSystem>();

        static ParticleSystem()
        {
            PlayerLoop.OnFrame += StepAll;
            PlayerLoop.ResetHandlers += () => all.Clear();
        }

        public ParticleSystem()
        {
            all.Add(this);
        }

        void IDestroyHandler.OnDestroyed()
        {
            all.Remove(this);
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => state == State.Playing;
        public bool isPaused => state == State.Paused;
        public bool isStopped => state == State.Stopped;
        public bool isEmitting => state == State.Playing && emitting;
        public int particleCount => ages.Count;
        public float time { get => cycleTime; set => cycleTime = Mathf.Max(0f, value); }

        public void Play() => Play(true);
        public void Play(bool withChildren) => ForEach(withChildren, ps => ps.PlaySelf());
        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) =>
            ForEach(withChildren, ps => ps.StopSelf(stopBehavior));
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) => ForEach(withChildren, ps => { if (ps.state == State.Playing) ps.state = State.Paused; });
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) => ForEach(withChildren, ps => ps.ages.Clear());
        public bool IsAlive() => IsAlive(true);

        /// <summary>True while the system (or a child) emits or still has living particles.</summary>
        public bool IsAlive(bool withChildren)
        {
            bool alive = false;
            ForEach(withChildren, ps => alive |= ps.state == State.Playing || ps.ages.Count > 0);
            return alive;
        }

        /// <summary>Emits particles at once, even while stopped (up to maxParticles).</summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count && ages.Count < maxParticles; i++)
            {
                ages.Add(0f);
            }
        }

        void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren || gameObject == null)
            {
                action(this);
                return;
            }
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                action(ps);
            }
        }

        /// <summary>An inactive system does not start (as in Unity); a paused one resumes; a running one goes on.</summary>
        void PlaySelf()
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return;
            }
            if (state == State.Paused)
            {
                state = State.Playing;
                return;
            }
            if (state == State.Playing && emitting)
            {
                return;
            }
            Restart();
            state = State.Playing;
        }

        void Restart()
        {
            cycleTime = 0f;
            emitDebt = 0f;
            burstIndex = 0;
            emitting = true;
        }

        /// <summary>Emission ends at once; particles already out live on (and are counted) unless cleared.</summary>
        void StopSelf(ParticleSystemStopBehavior behavior)
        {
            emitting = false;
            if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                ages.Clear();
            }
            state = State.Stopped;
        }

        /// <summary>Switching the GameObject off removes the particles; switching it on starts a playOnAwake system.</summary>
        void IEnableHandler.OnEnabledChanged(bool enabled)
        {
            if (!enabled)
            {
                ages.Clear();
                emitting = false;
                state = State.Stopped;
            }
            else if (playOnAwake)
            {
                PlaySelf();
            }
        }

        static void StepAll()
        {
            foreach (var ps in all.ToArray())
            {
                ps.Step();
            }
        }

        void Step()
        {
            if (destroyed || gameObject == null)
            {
                all.Remove(this);
                return;
            }
            if (!gameObject.activeInHierarchy || state == State.Paused)
            {
                return;
            }
            Advance((useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * simulationSpeed);
        }

        void Advance(float dt)
        {
            for (int i = ages.Count - 1; i >= 0; i--)
            {
                ages[i] += dt;
                if (ages[i] >= startLifetime)
                {
                    ages.RemoveAt(i);
                }
            }
            if (state == State.Playing && emitting)
            {
                float end = cycleTime + dt;
                EmitBurstsUpTo(Mathf.Min(end, duration));
                if (emissionEnabled)
                {
                    emitDebt += rateOverTime * (Mathf.Min(end, duration) - cycleTime);
                    int n = (int)emitDebt;
                    emitDebt -= n;
                    Emit(n);
                }
                cycleTime = end;
                if (cycleTime >= duration)
                {
                    if (looping)
                    {
                        cycleTime -= duration;
                        burstIndex = 0;
                        EmitBurstsUpTo(cycleTime);
                    }
                    else
                    {
                        emitting = false;
                    }
                }
            }
            if (state == State.Playing && !emitting && ages.Count == 0)
            {
                state = State.Stopped;
            }
        }

        void EmitBurstsUpTo(float t)
        {
            if (!emissionEnabled)
            {
                return;
            }
            while (burstIndex < bursts.Length && bursts[burstIndex].time <= t)
            {
                Emit((int)bursts[burstIndex].count.constant);
                burstIndex++;
            }
        }
    }
}
