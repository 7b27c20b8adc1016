// Stand-in for Unity's Animator and Animation: they keep their settings and the state asked for, and animate nothing.
namespace UnityEngine
{
    public partial struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    public partial class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
        float m_time;
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { m_time = normalizedTime; }
        // No clips play, so the state stays where it was put.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { normalizedTime = m_time };
    }

    public partial class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = true; return true; }
        public void Stop() { isPlaying = false; }
        public void Rewind() { }
    }
}
