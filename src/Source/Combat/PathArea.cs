/*
 * Marks a blocking region on the ground plane for PathGrid. Regular areas are rectangles spanning
 * ±Width by ±Height on the local X and Z axes; BreakableObject areas are discs of Radius. The area
 * registers with PathGrid while enabled. UpdatePosition snapshots the transform, and Collides and
 * CollisionNml use that snapshot, so UpdatePosition must run again after the object moves.
 * Contains and the corner methods read the live transform instead.
 */
using UnityEngine;

public class PathArea : MonoBehaviour
{
	public enum PathAreaType
	{
		Regular,
		BreakableObject,
	}

	[SerializeField]
	PathAreaType m_type;

	[SerializeField]
	float m_cost = 10000.0f;
	public float Cost { get { return m_cost; } set { m_cost = value; } }

	[SerializeField]
	float m_width = 1.0f;
	public float Width { get { return m_width; } set { m_width = value; } }

	[SerializeField]
	float m_height = 1.0f;
	public float Height { get { return m_height; } set { m_height = value; } }

	[SerializeField]
	float m_radius = 1.0f;
	public float Radius { get { return m_radius; } set { m_radius = value; } }

	//Optimization variables
	Vector3 m_position = new Vector3();
	Matrix4x4 m_worldToLocalMatrix;
	Matrix4x4 m_localToWorldMatrix;

	public PathAreaType Type { get { return m_type; } set { m_type = value; } }

	protected void OnEnable()
	{
		SingletonMono<PathGrid>.Instance.RegisterArea(this);
		UpdatePosition();
	}

	protected void OnDisable()
	{
		if (SingletonMono<PathGrid>.Created)
		{
			SingletonMono<PathGrid>.Instance.UnregisterArea(this);
		}
	}

	/// <summary>
	/// Also refreshes the area's entry in the grid's quad tree when the grid exists.
	/// </summary>
	public void UpdatePosition()
	{
		m_position = transform.position;
		m_worldToLocalMatrix = transform.worldToLocalMatrix;
		m_localToWorldMatrix = transform.localToWorldMatrix;

		if (SingletonMono<PathGrid>.Created)
		{
			SingletonMono<PathGrid>.Instance.QaudTree.UpdatePosition(this);
		}
	}

	const float Margin = 0.6f;

	public bool Collides(Vector3 pos, float margin)
	{
		// Subtracting m_position first and multiplying by the matrix, which treats the Vector3 as
		// w=0, applies only rotation and scale. The result is the point in local axes.
		var relPos = (Vector3) (m_worldToLocalMatrix * (pos - m_position));
		margin += Margin;	// Always add a margin

		if (m_type == PathAreaType.Regular)
		{
			// Width and Height are half-extents. For example, Width 1 and a margin of 0.5 accept
			// |x| up to 2.1 once the 0.6 is added.
			return relPos.x >= -(Width + margin) && relPos.x <= Width + margin &&
				   relPos.z >= -(Height + margin) && relPos.z <= Height + margin;
		}
		else
		{
			return relPos.x0z().magnitude < m_radius + margin;
		}
	}

	public bool Contains(Vector3 pos)
	{
		Vector3 relPos = transform.InverseTransformPoint(pos);
		if (m_type == PathAreaType.Regular)
		{
			return relPos.x >= -Width && relPos.x <= Width && relPos.z >= -Height && relPos.z <= Height;
		}
		else
		{
			// Ignores height
			return relPos.x0z().magnitude < m_radius;
		}
	}

	public void BoundingBox(out Vector3 min, out Vector3 max)
	{
		float w = m_type == PathAreaType.Regular ? Width : m_radius;
		float h = m_type == PathAreaType.Regular ? Height : m_radius;
		// Transforms all four corners and keeps their per-axis min and max, which gives a
		// world-aligned box that also covers y.
		min = max = transform.TransformPoint(new Vector3(-w, 0, -h));
		foreach (Vector3 corner in new Vector3[] { new Vector3(w, 0, -h), new Vector3(-w, 0, h), new Vector3(w, 0, h) })
		{
			Vector3 p = transform.TransformPoint(corner);
			min = Vector3.Min(min, p);
			max = Vector3.Max(max, p);
		}
	}

	public Vector3 TopLeft()
	{
		return transform.TransformPoint(new Vector3(-Width, 0, -Height));
	}

	public Vector3 TopRight()
	{
		return transform.TransformPoint(new Vector3(Width, 0, -Height));
	}

	public Vector3 BottomLeft()
	{
		return transform.TransformPoint(new Vector3(-Width, 0, Height));
	}

	public Vector3 BottomRight()
	{
		return transform.TransformPoint(new Vector3(Width, 0, Height));
	}

	// Used for AI avoidance, this code uses optimizations and shouldn't be run if not necessary
	public Vector3 CollisionNml(Vector3 pos, float margin)
	{
		// Always treats the area as a rectangle. It returns a push-out vector whose length is how
		// far pos lies inside the margin band, or zero when pos is outside the band.
		var relPos = (Vector3)(m_worldToLocalMatrix * (pos - m_position));

		var abs = new Vector3(Mathf.Abs(relPos.x), 0, Mathf.Abs(relPos.z));
		Vector3 nml;
		// Handles the corner region. For example, Width 1, Height 1 and abs (1.3,0,1.4) give an
		// offset (0.3,0,0.4) of length 0.5, so with margin 0.6 the push is 0.1 along it.
		if (abs.x > Width && abs.z > Height)
		{
			Vector3 corner = new Vector3(Width, 0, Height);
			nml = abs - corner;
			if (nml.sqrMagnitude > margin * margin)
			{
				return Vector3.zero;
			}
			float depth = margin - nml.magnitude;
			nml.Normalize();
			nml = nml * depth;
		}
		else
		{
			// Pushes along the axis with less penetration. For example, Width 1, Height 1, margin
			// 0.5 and abs (1.2,0,0.3) give depthX -0.3 and depthZ -1.2, so the push is 0.3 along
			// x.
			float depthX = abs.x - Width - margin;
			float depthZ = abs.z - Height - margin;
			if (depthX > 0.0f || depthZ > 0.0f)
			{
				return Vector3.zero;
			}
			if (depthX > depthZ)
			{
				nml = new Vector3(-depthX, 0, 0);
			}
			else
			{
				nml = new Vector3(0, 0, -depthZ);
			}
		}

		// Restores the quadrant signs and maps back with w=0, so the result is a world direction
		// and length, not a point.
		return (Vector3)(m_localToWorldMatrix * new Vector3(Mathf.Sign(relPos.x) * nml.x, 0, Mathf.Sign(relPos.z) * nml.z));
	}
}
