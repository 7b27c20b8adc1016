/*
 * Nudges the wanted positions of all registered agents apart before they move. CalculateAvoidance
 * prepares each agent, then runs four iterations. In each iteration, pairs whose wanted positions
 * are closer than 1.5 times their summed radii are pushed apart, then each agent's front/back
 * checks against the others and its static collision run. Finally Prepare runs on every agent once
 * more. Pushes go through AddOffset, which does nothing for agents that aren't moving.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathAvoidance
{
	public const float RadiusFactor = 1.5f;
	public const int Iterations = 4;
	public const float Step = 0.25f;

	List<PathAvoidanceAgent> m_listAvoidAgents = new List<PathAvoidanceAgent>();

	public void RegisterAgent(PathAvoidanceAgent avoidAgent)
	{
		m_listAvoidAgents.Add(avoidAgent);
	}

	public void UnregisterAgent(PathAvoidanceAgent avoidAgent)
	{
		m_listAvoidAgents.Remove(avoidAgent);
	}

	public void CalculateAvoidance()
	{
		for (int index1 = 0; index1 < m_listAvoidAgents.Count; index1++) {
			var avoidAgent = m_listAvoidAgents[index1];
			avoidAgent.Prepare();
		}

		for (int i = 0; i < Iterations; i++)
		{
			for (int index1 = 0; index1 < m_listAvoidAgents.Count; index1++)
			{
				var thisAvoidAgent = m_listAvoidAgents[index1];

				// Starting index2 after index1 visits each pair once per iteration and applies
				// equal and opposite pushes.
				for (int index2 = index1 + 1; index2 < m_listAvoidAgents.Count; index2++)
				{
					var thatAvoidAgent = m_listAvoidAgents[index2];

					// Calculate avoidance going back
					Vector3 offset = GetPredictCollision(thisAvoidAgent, thatAvoidAgent);
					if (offset != Vector3.zero)
					{
						thisAvoidAgent.AddOffset(-offset * Step);
						thatAvoidAgent.AddOffset(offset * Step);
					}
				}

				for (int index2 = 0; index2 < m_listAvoidAgents.Count; index2++)
				{
					if (index1 == index2)
					{
						continue;
					}
					var otherAvoidAgent = m_listAvoidAgents[index2];
					thisAvoidAgent.CollideAgent(otherAvoidAgent);
				}

				thisAvoidAgent.CollideStatic();
			}			
		}

		for (int index1 = 0; index1 < m_listAvoidAgents.Count; index1++)
		{
			var avoidAgent = m_listAvoidAgents[index1];
			avoidAgent.Prepare();
		}

	}

	/// <summary>
	/// With radii 1 and 1, the quick check uses 4 and the push radius is 3. Wanted positions 2
	/// apart along +x give (-1,0,0), and with Step 0.25 the two agents separate by 0.25 each.
	/// Coincident positions give a zero vector, so no push is applied.
	/// </summary>
	Vector3 GetPredictCollision(PathAvoidanceAgent thisAvoidAgent, PathAvoidanceAgent thatAvoidAgent)
	{
		float maxCollisionRadius = thisAvoidAgent.Agent.Radius * 2 + thatAvoidAgent.Agent.Radius * 2;
		if ((thisAvoidAgent.WantedPos - thatAvoidAgent.WantedPos).sqrMagnitude < maxCollisionRadius * maxCollisionRadius)
		{
			float collisionRadius = (thisAvoidAgent.Agent.Radius + thatAvoidAgent.Agent.Radius) * RadiusFactor;
			Vector3 frontToFront = thisAvoidAgent.WantedPos - thatAvoidAgent.WantedPos;
			float dist = frontToFront.sqrMagnitude;
			if (dist < collisionRadius * collisionRadius)
			{
				Vector3 direction = frontToFront.normalized;

				frontToFront -= direction * collisionRadius;

				return frontToFront;
			}
			else
			{
				return Vector3.zero;
			}
		}
		else
		{
			return Vector3.zero;
		}
	}

}
