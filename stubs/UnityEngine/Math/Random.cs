// Stand-in for UnityEngine.Random: xorshift128 generator; the same seed gives the same sequence.
using System;

namespace UnityEngine
{
	public static partial class Random
	{
		static uint s0, s1, s2, s3;
		static int s_seed;

		// unseeded, it starts from the clock, as the engine does
		static Random() { InitState(Environment.TickCount); }

		public static void InitState(int seed)
		{
			s_seed = seed;
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}
		public static int seed { get => s_seed; set => InitState(value); }

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// 0..1, both ends included
		public static float value => (Next() & 0x7FFFFFu) / 8388607f;
		public static float Range(float min, float max) => min + (max - min) * value;
		// max excluded; min when min == max
		public static int Range(int min, int max)
		{
			if (min < max) return (int)(min + (long)(Next() % (uint)((long)max - min)));
			if (min > max) return (int)(min - (long)(Next() % (uint)((long)min - max)));
			return min;
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
				return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
			}
		}
		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);
		public static Vector2 insideUnitCircle
		{
			get { float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); }
		}
		// uniform over rotations (Shoemake)
		public static Quaternion rotation
		{
			get
			{
				float u = value, a = Range(0f, 2f * Mathf.PI), b = Range(0f, 2f * Mathf.PI);
				float p = Mathf.Sqrt(1f - u), q = Mathf.Sqrt(u);
				return new Quaternion(p * Mathf.Sin(a), p * Mathf.Cos(a), q * Mathf.Sin(b), q * Mathf.Cos(b));
			}
		}
	}
}
