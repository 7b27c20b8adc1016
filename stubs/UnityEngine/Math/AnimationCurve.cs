// Stand-in for UnityEngine.AnimationCurve, Keyframe and WrapMode: cubic Hermite between keys using their tangents.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public partial struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	public partial class AnimationCurve
	{
		readonly List<Keyframe> m_keys = new List<Keyframe>();

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
		public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;
		public int length => m_keys.Count;
		public Keyframe this[int i] => m_keys[i];
		public Keyframe[] keys
		{
			get => m_keys.ToArray();
			set { m_keys.Clear(); if (value != null) m_keys.AddRange(value); m_keys.Sort((a, b) => a.time.CompareTo(b.time)); }
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float t = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
			new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
			new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));

		// returns the new key's index, or -1 if a key already sits at that time
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_keys.Count && m_keys[i].time < key.time) i++;
			if (i < m_keys.Count && m_keys[i].time == key.time) return -1;
			m_keys.Insert(i, key);
			return i;
		}
		// the new key gets a smooth tangent: the slope between its neighbours
		public int AddKey(float time, float value)
		{
			int i = AddKey(new Keyframe(time, value));
			if (i < 0 || m_keys.Count < 2) return i;
			Keyframe a = m_keys[Math.Max(0, i - 1)], b = m_keys[Math.Min(m_keys.Count - 1, i + 1)];
			float s = b.time == a.time ? 0f : (b.value - a.value) / (b.time - a.time);
			m_keys[i] = new Keyframe(time, value, s, s);
			return i;
		}

		public float Evaluate(float time)
		{
			int n = m_keys.Count;
			if (n == 0) return 0f;
			if (n == 1) return m_keys[0].value;
			float t0 = m_keys[0].time, t1 = m_keys[n - 1].time, len = t1 - t0;
			if (len > 0f && (time < t0 || time > t1))
			{
				WrapMode w = time < t0 ? preWrapMode : postWrapMode;
				if (w == WrapMode.Loop) time = t0 + Mathf.Repeat(time - t0, len);
				else if (w == WrapMode.PingPong) time = t0 + Mathf.PingPong(time - t0, len);
			}
			if (time <= t0) return m_keys[0].value;
			if (time >= t1) return m_keys[n - 1].value;
			int k = 1;
			while (m_keys[k].time < time) k++;
			Keyframe a = m_keys[k - 1], b = m_keys[k];
			float dt = b.time - a.time;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
	}
}
