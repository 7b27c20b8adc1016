using Boomlagoon.JSON;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Moves the convoy along a path of map nodes: DoIt checks fuel, queues a moveTo request, then
/// spends the fuel and places the convoy locally, stopping at the first ambush node. The request
/// names the last node as target and the inner nodes as via, and a reply nodeId only raises an
/// arrival event when it differs from the local node.
/// </summary>
public class GameMoveConvoyCommand : GameCommand
{
	private List<MapNode> m_path;

	private GameMoveConvoyCommand(List<MapNode> path, int pathCost)
	{
		m_path = path;
	}
	
	public override string ToString()
	{
		return "GameMoveConvoyCommand " + m_path;
	}

	public static bool DoIt(List<MapNode> path, int pathCost)
	{
		if (path == null)
			return false;

		// Create command.
		GameMoveConvoyCommand cmd = new GameMoveConvoyCommand(path, pathCost);

		if (!Verify(pathCost))
			return false;

		// Enqueue for server.
		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		// Copied from server.
		StateConvoy convoy = StateManager.Instance.StateData.Convoy;
		convoy.Fuel -= pathCost;

		// Check for interrupts.
		ConfigNode ambush = null;
		// Index 0 is skipped; for path A, B, C, D with C an ambush, the convoy stops at C even
		// though fuel for the whole path was spent.
		for (int ii = 1; ii < path.Count; ii++)
		{
			ConfigNode configNode = ConfigMap.Inst.GetNode(path[ii].ID);
			if (configNode != null)
			{
				if (configNode.NodeType == NodeType.Ambush)
				{
					ambush = configNode;
					break;
				}
			}
		}

		if (ambush != null)
		{
			convoy.CurrentNode = ambush.ID;
		}
		else
		{
			convoy.CurrentNode = path.Last().ID;
		}
		UIMapEvents.NotifyArriveAtNode(convoy.CurrentNode);
		
		AnalyticsHub.LogMove(convoy.CurrentNode, pathCost);

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"moveTo\"," + "\"target\": \"" + m_path.Last().ID + "\"";
		// Paths of two nodes or fewer send no via; for A, B, C, D the via string is B and C, each
		// followed by a space.
		if (m_path.Count > 2)
		{
			m_cmdString += ", \"via\": \"";
			for (int ii = 1; ii < m_path.Count - 1; ii++)
				m_cmdString += m_path[ii].ID + " ";
			m_cmdString += "\"";
		}

		return true;
	}

	public override bool OnResponse(JSONObject jsonObj)
	{

		string nodeId = jsonObj.GetStringOr("nodeId", string.Empty);

		if (string.IsNullOrEmpty(nodeId))
		{
			return false;
		}

		if (StateData.Inst.Convoy.CurrentNode != nodeId)
		{
			UIMapEvents.NotifyArriveAtNode(nodeId);
		}

		return true;
	}

	public static bool Verify(int cost)
	{
		StateConvoy convoy = StateManager.Instance.StateData.Convoy;

		// Equal fuel and cost passes, leaving fuel at zero.
		if (convoy.Fuel < cost)
			return false;
			
		return true;
	}
}
