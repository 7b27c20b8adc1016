// Stand-in for UnityEngine.Ray, Ray2D and Plane.
using System;

namespace UnityEngine
{
	public partial struct Ray
	{
		Vector3 m_origin, m_direction;

		public Ray(Vector3 origin, Vector3 direction) { m_origin = origin; m_direction = direction.normalized; }

		public Vector3 origin { get => m_origin; set => m_origin = value; }
		public Vector3 direction { get => m_direction; set => m_direction = value.normalized; }
		public Vector3 GetPoint(float distance) => m_origin + m_direction * distance;
		public override string ToString() => "Origin: " + m_origin + ", Dir: " + m_direction;
	}

	public partial struct Ray2D
	{
		Vector2 m_origin, m_direction;

		public Ray2D(Vector2 origin, Vector2 direction) { m_origin = origin; m_direction = direction.normalized; }

		public Vector2 origin { get => m_origin; set => m_origin = value; }
		public Vector2 direction { get => m_direction; set => m_direction = value.normalized; }
		public Vector2 GetPoint(float distance) => m_origin + m_direction * distance;
		public override string ToString() => "Origin: " + m_origin + ", Dir: " + m_direction;
	}

	// points p with Dot(normal, p) + distance == 0
	public partial struct Plane
	{
		Vector3 m_normal;
		float m_distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) { m_normal = inNormal.normalized; m_distance = -Vector3.Dot(m_normal, inPoint); }
		public Plane(Vector3 inNormal, float d) { m_normal = inNormal.normalized; m_distance = d; }
		public Plane(Vector3 a, Vector3 b, Vector3 c) : this(Vector3.Cross(b - a, c - a), a) { }

		public Vector3 normal { get => m_normal; set => m_normal = value; }
		public float distance { get => m_distance; set => m_distance = value; }

		public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint) => this = new Plane(inNormal, inPoint);
		public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(m_normal, p) + m_distance;
		public bool GetSide(Vector3 p) => GetDistanceToPoint(p) > 0f;
		// enter is the distance along the ray; negative (and false) when the plane is behind, 0 (false) when parallel
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_normal), ndot = -Vector3.Dot(ray.origin, m_normal) - m_distance;
			if (Math.Abs(vdot) < 1e-6f) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
		public override string ToString() => "(normal:" + m_normal + ", distance:" + Mathf.F(m_distance, null) + ")";
	}
}
