// Stand-in for Unity's ParticleSystem: keeps its settings and play state on the game clock (Time.time); draws nothing.
namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        bool m_playing;
        float m_start, m_aliveUntil = float.NegativeInfinity;

        public bool loop { get; set; } = true;
        public float duration { get; set; } = 5f;
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float gravityModifier { get; set; }
        public float startDelay { get; set; }
        public Color startColor { get; set; } = Color.white;
        public int maxParticles { get; set; } = 1000;
        public float emissionRate { get; set; } = 10f;
        public bool enableEmission { get; set; } = true;
        public bool playOnAwake { get; set; } = true;

        float Elapsed => Time.time - m_start;
        // A system that is not looping stops emitting once its duration has run.
        public bool isPlaying => m_playing && (loop || Elapsed < startDelay + duration);
        public float time
        {
            get { if (!m_playing) return 0f; float t = Mathf.Max(0f, Elapsed - startDelay); return loop && duration > 0f ? t % duration : Mathf.Min(t, duration); }
            set => m_start = Time.time - startDelay - value;
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            if (!isPlaying) { m_playing = true; m_start = Time.time; }
            if (withChildren) foreach (var c in Children()) if (!c.isPlaying) { c.m_playing = true; c.m_start = Time.time; }
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            StopSelf();
            if (withChildren) foreach (var c in Children()) c.StopSelf();
        }
        void StopSelf()
        {
            if (!m_playing) return;
            // Particles already emitted live out their lifetime.
            if (enableEmission && emissionRate > 0f) m_aliveUntil = Mathf.Max(m_aliveUntil, Time.time + startLifetime);
            m_playing = false;
        }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren)
        {
            m_aliveUntil = float.NegativeInfinity;
            if (withChildren) foreach (var c in Children()) c.m_aliveUntil = float.NegativeInfinity;
        }
        public void Emit(int count) { if (count > 0) m_aliveUntil = Mathf.Max(m_aliveUntil, Time.time + startLifetime); }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren)
        {
            if (SelfAlive()) return true;
            if (withChildren) foreach (var c in Children()) if (c.SelfAlive()) return true;
            return false;
        }
        bool SelfAlive() => isPlaying || Time.time < m_aliveUntil || (m_playing && !loop && Elapsed < startDelay + duration + startLifetime);
        ParticleSystem[] Children()
        {
            var all = GetComponentsInChildren<ParticleSystem>(true);
            var l = new System.Collections.Generic.List<ParticleSystem>();
            foreach (var p in all) if (p != this) l.Add(p);
            return l.ToArray();
        }
    }
}
