using UnityEngine;

// Rewritten in order to incorporate front and back avoidance cues
// Able to avoid another unit head on, by gradually moving to the side
public class PathAvoidanceAgent
{
	PathAvoidanceIfc m_agent;

	Vector3 m_wantedTarget;
	Vector3 m_wantedOffset;

	Vector3 m_front;
	Vector3 m_back;

	// This is what we'll use during distance calculations
	Vector3 m_toRight;

	// The direction we want to go in
	Vector3 m_wantedDir;

	bool m_reverse;
	bool m_moving;

	// At the end we might slowdown due to avoidance
	float m_slowDown = 1;
	public float Slowdown { get { return m_slowDown; } }

	public PathAvoidanceIfc Agent { get { return m_agent; } }

	public Vector3 WantedPos { get { return m_wantedTarget + m_wantedOffset; } }

	public Vector3 Front { get { return m_front; } }
	public Vector3 Back { get { return m_back; } }

	public PathAvoidanceAgent(PathAvoidanceIfc agent)
	{
		DebugUtils.Assert(agent != null, "agent can't be null");
		m_agent = agent;
	}

	public void Prepare()
	{
		m_slowDown = 1;
		// Agents that are not moving keep a zero offset and ignore AddOffset, so they act as fixed
		// obstacles.
		m_moving = m_agent.WantedPos(out m_wantedTarget, out m_wantedDir, out m_reverse);

		if (m_moving)
		{
			// Start reducing the offset we are already in
			m_wantedOffset *= 0.5f;
		}
		else
		{
			m_wantedOffset = Vector3.zero;
		}

		float RadiusFrontBack = 0.67f;	// Arbitrary number to get squares in row to work properly

		Vector3 front = m_agent.Dir * RadiusFrontBack * m_agent.Radius;
		m_front = m_agent.Pos + front;
		m_back = m_agent.Pos - front;

		// Right-hand vector in the xz plane: (0,0,1) gives (1,0,0).
		m_toRight = new Vector3(m_wantedDir.z, 0, -m_wantedDir.x);
	}

	public void AddOffset(Vector3 offset)
	{
		if (!m_moving)
		{
			return;
		}

		m_wantedOffset += offset;

		// Favor going to the right when getting pushed backwards
		float backwards = Vector3.Dot(-m_wantedDir, offset);
		// The backward part of a push is added again sideways, following the sign of its sideways
		// part. A push straight back has none, so -1 is used: a push of (0,0,-1) while heading
		// (0,0,1) adds (-1,0,0).
		float right = Vector3.Dot(m_toRight, offset) > 0 ? 1 : -1;
		m_wantedOffset += right * Mathf.Max(0, backwards) * m_toRight;
	}

	public void Finish()
	{
		if (!m_moving)
		{
			return;
		}

		// Calculate slowdown
		Vector3 relevantPos = m_reverse ? Back : Front;	// If reversing we need to take into account back
		Vector3 toward = WantedPos - relevantPos;
		float wanted = Vector3.Dot(m_wantedDir, toward);
		// Keeps WantedPos at least 1 ahead of the front, or the back when reversing, along
		// m_wantedDir.
		if (wanted < 1)
		{
			// Apply a push so we don't collide with the target point
			m_wantedOffset -= (wanted - 1) * m_wantedDir;
		}

		// Slowdown based on distance along the wanted direction
		m_slowDown = Mathf.Clamp01(Vector3.Dot(m_wantedDir, toward) * 0.5f);
	}

	public void CollideStatic()
	{
		Vector3 nml = SingletonMono<PathGrid>.Instance.CollisionNml(WantedPos, m_agent.Radius);
		m_wantedOffset += nml;
	}

	public void CollideAgent(PathAvoidanceAgent otherAgent)
	{
		float collisionRadius = (Agent.Radius + otherAgent.Agent.Radius) * PathAvoidance.RadiusFactor;
		float radius_sq = collisionRadius * collisionRadius;

		{
			// Compares this agent's wanted position with the other agent's current front and back,
			// not its wanted position.
			Vector3 frontToFront = otherAgent.Front - WantedPos;
			float dist = frontToFront.sqrMagnitude;
			if (dist < radius_sq)
			{
				Vector3 direction = frontToFront.normalized;

				// Try to move past each other
				// Target the offset for the next cycle
				frontToFront -= direction * collisionRadius;

				// Step
				AddOffset(frontToFront * PathAvoidance.Step);
			}
		}

		{
			Vector3 backToBack = otherAgent.Back - WantedPos;
			float dist = backToBack.sqrMagnitude;
			if (dist < radius_sq)
			{
				Vector3 direction = backToBack.normalized;

				// Try to move past each other
				// Target the offset for the next cycle
				backToBack -= direction * collisionRadius;

				// Step
				AddOffset(backToBack * PathAvoidance.Step);
			}
		}
	}
}
