// Stand-in for the LeanTween plug-in's LTSpline: a Catmull-Rom path through the points given.
using UnityEngine;

public class LTSpline
{
	public Vector3[] pts;

	public LTSpline(Vector3[] points)
	{
		pts = (Vector3[])points.Clone();
	}

	// The path runs through pts[1] .. pts[n-2] (pts[0] and pts[n-1] only steer its ends); t in 0..1 is spread evenly over its segments.
	public Vector3 point(float t)
	{
		int segments = pts.Length - 3;
		float u = Mathf.Clamp01(t) * segments;
		int i = Mathf.Min((int)u, segments - 1);
		float f = u - i, f2 = f * f, f3 = f2 * f;
		Vector3 a = pts[i], b = pts[i + 1], c = pts[i + 2], d = pts[i + 3];
		return 0.5f * (2f * b + (c - a) * f + (2f * a - 5f * b + 4f * c - d) * f2 + (3f * b - a - 3f * c + d) * f3);
	}
}
