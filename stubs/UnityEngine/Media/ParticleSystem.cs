// Stand-in for the Unity engine: ParticleSystem that plays for its duration (plus particle lifetime) unless looping; modules write through.
using System;

namespace UnityEngine {
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    /// <summary>Nothing is simulated. Play starts emitting at Time.time for main.duration seconds (forever when looping);
    /// the system counts as playing until the last particle would die, startLifetime after emitting ends.</summary>
    public class ParticleSystem : Component {
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Looping = true;
        [SerializeField] private MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] private MinMaxGradient m_StartColor = Color.white;
        [SerializeField] private int m_MaxParticles = 1000;
        [SerializeField] private bool m_EmissionEnabled = true;
        [SerializeField] private MinMaxCurve m_RateOverTime = 10f;
        [SerializeField] private MinMaxCurve m_RateOverDistance = 0f;
        [SerializeField] private bool m_ColorOverLifetimeEnabled;
        [SerializeField] private MinMaxGradient m_ColorOverLifetime = new Gradient();

        /// <summary>
        /// Only these timestamps are kept: maxParticles, the emission module and its rates are
        /// stored and read back but never affect Play, Stop or the playing state, and no particles
        /// exist to count.
        /// </summary>
        private bool started;
        private float emitEnd, aliveEnd;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public bool isEmitting => started && Time.time < emitEnd;
        public bool isPlaying => started && Time.time < aliveEnd;
        public bool isStopped => !isPlaying;

        public void Play(bool withChildren = true) {
            foreach (var ps in Family(withChildren)) ps.PlaySelf();
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) {
            foreach (var ps in Family(withChildren)) ps.StopSelf(stopBehavior);
        }

        /// <summary>Removes the particles alive now; emitting goes on.</summary>
        public void Clear(bool withChildren = true) {
            foreach (var ps in Family(withChildren)) if (!ps.isEmitting) ps.started = false;
        }

        private ParticleSystem[] Family(bool withChildren) {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        private void PlaySelf() {
            if (isEmitting) return;
            started = true;
            emitEnd = m_Looping ? float.PositiveInfinity : Time.time + m_Duration;
            aliveEnd = emitEnd + m_StartLifetime.constantMax;
        }

        private void StopSelf(ParticleSystemStopBehavior behavior) {
            if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) { started = false; return; }
            if (!isEmitting) return;
            emitEnd = Time.time;
            aliveEnd = emitEnd + m_StartLifetime.constantMax;
        }

        public struct MainModule {
            private readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.m_Duration; set => ps.m_Duration = value; }
            public bool loop { get => ps.m_Looping; set => ps.m_Looping = value; }
            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
            public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; }
            public int maxParticles { get => ps.m_MaxParticles; set => ps.m_MaxParticles = value; }
        }

        public struct EmissionModule {
            private readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.m_EmissionEnabled; set => ps.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.m_RateOverTime; set => ps.m_RateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => ps.m_RateOverDistance; set => ps.m_RateOverDistance = value; }
        }

        public struct ColorOverLifetimeModule {
            private readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.m_ColorOverLifetimeEnabled; set => ps.m_ColorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => ps.m_ColorOverLifetime; set => ps.m_ColorOverLifetime = value; }
        }

        /// <summary>A constant or a range between two constants.</summary>
        [Serializable]
        public struct MinMaxCurve {
            public float constantMin, constantMax;
            public bool twoConstants;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; twoConstants = false; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; twoConstants = true; }
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>A single colour or a gradient.</summary>
        [Serializable]
        public struct MinMaxGradient {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
            public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
        }
    }
}
