// Stand-in for Unity's audio: sources keep their settings and play state on the game clock (Time.time); nothing is heard.
namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public partial class AudioSource : Behaviour
    {
        bool m_playing, m_paused;
        float m_start, m_pausedAt;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        float Rate => Mathf.Abs(pitch) > 1e-6f ? Mathf.Abs(pitch) : 1e-6f;
        float Played => ((m_paused ? m_pausedAt : Time.time) - m_start) * Rate;
        // A clip that does not loop stops at its end.
        public bool isPlaying => m_playing && !m_paused && clip != null && (loop || Played < clip.length);
        public float time
        {
            get { if (!m_playing || clip == null) return 0f; float p = Mathf.Max(0f, Played); return loop && clip.length > 0f ? p % clip.length : Mathf.Min(p, clip.length); }
            set => m_start = (m_paused ? m_pausedAt : Time.time) - value / Rate;
        }
        public void Play() { PlayDelayed(0f); }
        public void PlayDelayed(float delay) { m_playing = clip != null; m_paused = false; m_start = Time.time + delay; }
        public void Stop() { m_playing = false; m_paused = false; }
        public void Pause() { if (isPlaying) { m_paused = true; m_pausedAt = Time.time; } }
        public void UnPause() { if (m_paused) { m_start += Time.time - m_pausedAt; m_paused = false; } }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
