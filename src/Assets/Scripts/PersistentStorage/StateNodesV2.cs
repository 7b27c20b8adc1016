using System;
using System.Collections.Generic;

// the map's nodes for this player: a node is locked until the player reaches its zone's level
[Serializable]
public class StateNodesV2
{
	private List<string> m_snowNodes = new List<string>();

	public static StateNodesV2 Inst { get { return StateManager.Instance.StateData.NodesV2; } }

	public bool IsLocked(string nodeId)
	{
		ConfigNode configNode = ConfigManager.Instance.ConfigMap.FindNode(nodeId);
		ConfigZone zone = configNode != null ? ConfigData.Inst.GetZone(configNode.Zone) : null;
		return zone != null && StateData.Inst.Level < zone.MinimumLevel;
	}

	public bool IsSnow(string nodeId)
	{
		return m_snowNodes.Contains(nodeId);
	}
}
