// Stand-in for UnityEngine.Gradient, GradientColorKey, GradientAlphaKey, GradientMode: colour and alpha keys blended over 0..1.
using System;

namespace UnityEngine
{
	public enum GradientMode { Blend = 0, Fixed = 1 }

	public partial struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public partial struct GradientAlphaKey
	{
		public float alpha, time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	public partial class Gradient
	{
		GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientMode mode { get; set; }
		public GradientColorKey[] colorKeys
		{
			get => (GradientColorKey[])m_colorKeys.Clone();
			set { m_colorKeys = (GradientColorKey[])value.Clone(); Array.Sort(m_colorKeys, (a, b) => a.time.CompareTo(b.time)); }
		}
		public GradientAlphaKey[] alphaKeys
		{
			get => (GradientAlphaKey[])m_alphaKeys.Clone();
			set { m_alphaKeys = (GradientAlphaKey[])value.Clone(); Array.Sort(m_alphaKeys, (a, b) => a.time.CompareTo(b.time)); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

		// index of the key before time and the fraction towards the next; clamped at both ends
		static int Seg(int n, Func<int, float> t, float time, out float f)
		{
			int i = 0;
			while (i < n && t(i) < time) i++;
			f = 0f;
			if (i == 0 || i == n) return Math.Max(0, i - 1);
			f = (time - t(i - 1)) / (t(i) - t(i - 1));
			return i - 1;
		}

		public Color Evaluate(float time)
		{
			GradientColorKey[] ck = m_colorKeys;
			GradientAlphaKey[] ak = m_alphaKeys;
			int i = Seg(ck.Length, k => ck[k].time, time, out float f), j = Seg(ak.Length, k => ak[k].time, time, out float g);
			if (mode == GradientMode.Fixed) { if (f > 0f) i++; if (g > 0f) j++; f = g = 0f; }
			Color c = ck.Length == 0 ? Color.white : f > 0f ? Color.Lerp(ck[i].color, ck[i + 1].color, f) : ck[i].color;
			c.a = ak.Length == 0 ? 1f : g > 0f ? Mathf.Lerp(ak[j].alpha, ak[j + 1].alpha, g) : ak[j].alpha;
			return c;
		}
	}
}
