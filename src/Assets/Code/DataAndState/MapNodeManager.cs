/*
 * Builds the map's nodes and connections from config and keeps the registries they fill. It
 * refreshes node visibility in staggered batches and answers graph queries such as neighbours,
 * shortest path, nearest valid node and storms over cities or shelters. Start calls
 * BuildFromConfig, which creates unlocked nodes and the convoy's current node at once. Locked
 * nodes and every connection are deferred until LateInitNodes runs at the start of the first
 * FixedUpdate. The manager also owns the fog-of-war object and creates one storm object per
 * weather storm.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Map nodes.
/// </summary>
public class MapNodeManager : SingletonMono<MapNodeManager>
{
    /// <summary>
    /// Serves as both the bit mask and the largest phase. With 64 phases, a node at index i gets
    /// its regular refresh when (i + phase) &amp; 63 is 0; node 10 refreshes at phase 54, once
    /// every 64 steps.
    /// </summary>
    const int RefreshPhase = 63;

    [SerializeField]
    MapNodeConnection m_prefabMapNodeConnection = null;
    [SerializeField]
    MapNode m_prefabMapNode = null;
    [SerializeField]
    MapNode m_prefabMapCity = null;
    [SerializeField]
    MapNode m_prefabMapShelter = null;

    [SerializeField]
    Color m_colorRoadDefault = new Color(0.2f, 0.2f, 0.2f, 0.5f);
    [SerializeField]
    Color m_colorRoadRoute = new Color(0.9f, 0.9f, 0.2f, 0.5f);
    [SerializeField]
    Color m_colorRoadSnow = new Color(0.7f, 0.7f, 0.7f, 0.5f);

    [SerializeField]
    Material m_helperRingEnemy = null;
    [SerializeField]
    Material m_helperRingShelter = null;
    [SerializeField]
    Material m_helperRingMine = null;
    [SerializeField]
    Material m_helperRingFactory = null;
    [SerializeField]
    Material m_helperRingStorm = null;
    [SerializeField]
    Material m_helperRingCity = null;

    static TweakableBool sm_unlockAllNodes = new TweakableBool("Map.Unlock all nodes (client only)", false, KeyCode.U);

    /// <summary>
    /// Keyed by node ID through RegisterNode. Dictionary.Add throws on a duplicate ID.
    /// </summary>
    Dictionary<string, MapNode> m_dictNodes = new Dictionary<string, MapNode>();
    List<MapNode> m_listNodes = new List<MapNode>();
    /// <summary>
    /// The subset that storm checks scan, filled and emptied together with the main lists.
    /// </summary>
    List<MapNode> m_cityAndShelterNodes = new List<MapNode>();
    List<MapNodeConnection> m_listConnections = new List<MapNodeConnection>();
    /// <summary>
    /// Config nodes that were locked at build time, created later by LateInitNodes.
    /// </summary>
    List<ConfigNode> m_lateInitConfigNodes = new List<ConfigNode>();

    public MapNodeConnection PrefabMapNodeConnection { get { return m_prefabMapNodeConnection; } }
    public MapNode PrefabMapNode { get { return m_prefabMapNode; } }
    public MapNode PrefabMapCity { get { return m_prefabMapCity; } }
    public MapNode PrefabMapShelter { get { return m_prefabMapShelter; } }

    public Color ColorRoadDefault { get { return m_colorRoadDefault; } }
    public Color ColorRoadRoute { get { return m_colorRoadRoute; } }
    public Color ColorRoadSnow { get { return m_colorRoadSnow; } }

    public Material HelperRingEnemy { get { return m_helperRingEnemy; } }
    public Material HelperRingShelter { get { return m_helperRingShelter; } }
    public Material HelperRingMine { get { return m_helperRingMine; } }
    public Material HelperRingFactory { get { return m_helperRingFactory; } }
    public Material HelperRingStorm { get { return m_helperRingStorm; } }
    public Material HelperRingCity { get { return m_helperRingCity; } }

    public List<MapNode> AllNodes { get { return m_listNodes; } }
    public List<MapNodeConnection> AllConnections { get { return m_listConnections; } }
    public string NewNodeNameOverride { get { return m_newNodeNameOverride; } }
    public MapFOW FOW { get { return m_fow; } }
    public static TweakableBool UnlockAllNodes { get { return sm_unlockAllNodes; } }

    /// <summary>
    /// Non-null only around an Instantiate call, so the new object's Awake can take the config ID
    /// as its name.
    /// </summary>
    string m_newNodeNameOverride;

    /// <summary>
    /// A value of -1 makes the next FixedUpdate refresh every node; after that it cycles 0..63.
    /// </summary>
    int m_refreshPhase;
    /// <summary>
    /// Cursor for the one extra refresh per step that nodes outside the current batch can receive.
    /// </summary>
    int m_nextRefreshNodeIdx;
    GameObject m_fowGO;
    MapFOW m_fow;

    int m_numStormsBuilt;

    bool m_initialized;

    /// <summary>
    /// Create singleton.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        DebugUtils.Assert(m_prefabMapNodeConnection, "m_prefabMapNodeConnection");
        DebugUtils.Assert(m_prefabMapNode, "m_prefabMapNode");
        DebugUtils.Assert(m_prefabMapCity, "m_prefabMapCity");
        DebugUtils.Assert(m_prefabMapShelter, "m_prefabMapShelter");
    }

    /// <summary>
    /// BuildFromConfig runs before the phase is set to -1, so the first FixedUpdate refreshes every
    /// node.
    /// </summary>
    protected void Start()
    {
        BuildFromConfig();
        m_refreshPhase = -1;
        m_nextRefreshNodeIdx = 0;
        m_initialized = true;
    }

    /// <summary>
    /// Handle visibility of nodes.
    /// </summary>
    protected void FixedUpdate()
    {
        // Nothing is refreshed or late-created while the camp layout is shown or before Start has
        // finished.
        if (UIShowHide.CurrentLayout == "camp") return;

        if (!m_initialized) return;

        LateInitNodes();

        MapNode currentNode = FindNode(StateConvoy.Inst.CurrentNode);

        // try twice
        for (int specialRefreshes = 1, tries = 2; specialRefreshes > 0 && tries > 0; --tries)
        {

            // we do it in batches, because of the 3d math, and because renderers are set per node
            for (int i = 0; i < m_listNodes.Count; ++i)
            {
                MapNode mapNode = m_listNodes[i];
                // The convoy's current node is refreshed every step, whatever the phase.
                if (mapNode == currentNode || m_refreshPhase == -1 || ((i + m_refreshPhase) & RefreshPhase) == 0)
                {
                    mapNode.Refresh();
                }
                else if (specialRefreshes > 0 && !mapNode.ProbablyLocked && i >= m_nextRefreshNodeIdx)
                {
                    // didn't hit this node during common refresh. do a special refresh
                    mapNode.Refresh();
                    --specialRefreshes;
                    ++m_nextRefreshNodeIdx;
                }
            }

            // The cursor wraps to 0 when it passes the end or when this pass found no candidate.
            if (specialRefreshes > 0 || m_nextRefreshNodeIdx >= m_listNodes.Count)
            {
                m_nextRefreshNodeIdx = 0;
            }
        }

        ++m_refreshPhase;
        if (m_refreshPhase > RefreshPhase)
        {
            m_refreshPhase = 0;
        }
    }

    /// <summary>
    /// Destruction walks array copies because disabling a connection unregisters it from
    /// m_listConnections, and changing a list while enumerating it throws.
    /// </summary>
    public void BuildFromConfig()
    {
        GameObject parent = GameObject.Find("NodeContainer");
        DebugUtils.Assert(parent != null, "Needs node container");

        MapNode[] allNodes = m_listNodes.ToArray();
        foreach (MapNode mapNode in allNodes)
        {
            DestroyImmediate(mapNode.gameObject);
        }

        MapNodeConnection[] allConnections = m_listConnections.ToArray();
        foreach (MapNodeConnection mapNodeConnection in allConnections)
        {
            DestroyImmediate(mapNodeConnection.gameObject);
        }

        // The fog of war is rebuilt before any node exists, so each node created below can clear
        // the fog around itself.
        BuildFOW();

        ConfigNode[] configNodes = ConfigManager.Instance.ConfigMap.AllNodesSlow;

        m_doLateInit = true;
        m_lateInitConfigNodes.Clear();

        foreach (ConfigNode configNode in configNodes)
        {
            // The current node is always created at once, even when it is locked.
            if (StateNodesV2.Inst.IsLocked(configNode.ID) == false || StateConvoy.Inst.CurrentNode.Equals(configNode.ID))
            {
                MapNode node = InitConfigNode(configNode, parent);
                SingletonMono<MapNodeManager>.Instance.FOW.RemoveFOWFromNode(node);
            }
            else
            {
                m_lateInitConfigNodes.Add(configNode);
            }
        }
    }

    /// <summary>
    /// Nodes are placed at y=0 from the config x and z. City and Shelter types get their own
    /// prefabs, and every other type uses the generic node prefab. The override is cleared right
    /// after Instantiate so later instantiations are not renamed.
    /// </summary>
    MapNode InitConfigNode(ConfigNode node, GameObject parent)
    {
        Vector3 pos = new Vector3(node.Pos.x, 0f, node.Pos.z);
        m_newNodeNameOverride = node.ID;
        MapNode mapNode = null;
        if (node.NodeType == NodeType.City)
        {
            mapNode = Instantiate(m_prefabMapCity, pos, Quaternion.identity) as MapNode;
        }
        else if (node.NodeType == NodeType.Shelter)
        {
            mapNode = Instantiate(m_prefabMapShelter, pos, Quaternion.identity) as MapNode;
        }
        else
        {
            mapNode = Instantiate(m_prefabMapNode, pos, Quaternion.identity) as MapNode;
        }
        m_newNodeNameOverride = null;

        mapNode.transform.parent = parent.transform;

        return mapNode;
    }

    bool m_doLateInit;

    /// <summary>
    /// Runs only once per build. Connections are created here after every node, and each registers
    /// in OnEnable during Instantiate. Their endpoints are assigned after Awake and OnEnable but
    /// before Start, where MapNodeConnectionSpline reads them. Because every connection is in the
    /// list before any Start runs, FindAllConnectedSlow there sees the whole graph.
    /// </summary>
    void LateInitNodes()
    {
        if (m_doLateInit)
        {
            GameObject parent = GameObject.Find("NodeContainer");

            foreach (ConfigNode configNode in m_lateInitConfigNodes)
            {
                InitConfigNode(configNode, parent);
            }
            m_lateInitConfigNodes.Clear();

            foreach (ConfigConnection configConnection in ConfigManager.Instance.ConfigMap.AllConnections.ToArray())
            {
                m_newNodeNameOverride = configConnection.ID;
                MapNodeConnection mapNodeConnection = Instantiate(m_prefabMapNodeConnection);
                m_newNodeNameOverride = null;
                mapNodeConnection.NodeA = configConnection.NodeA;
                mapNodeConnection.NodeB = configConnection.NodeB;
                mapNodeConnection.transform.parent = parent.transform;
            }

            m_doLateInit = false;
        }
    }



    // REGISTRATION
    public void RegisterNode(string id, MapNode mapNode)
    {
        m_dictNodes.Add(id, mapNode);
        m_listNodes.Add(mapNode);

        if (mapNode.ConfigNode.NodeType == NodeType.City || mapNode.ConfigNode.NodeType == NodeType.Shelter)
        {
            m_cityAndShelterNodes.Add(mapNode);
        }
    }

    public void UnregisterNode(MapNode node)
    {
        m_dictNodes.Remove(node.ID);
        m_listNodes.Remove(node);

        m_cityAndShelterNodes.Remove(node);
    }

    public void RegisterConnection(MapNodeConnection connection)
    {
        m_listConnections.Add(connection);
    }

    public void UnregisterConnection(MapNodeConnection connection)
    {
        m_listConnections.Remove(connection);
    }



    // FINDING AND PATHFINDING
    public MapNode FindNode(string node)
    {
        MapNode mapNode = null;

        m_dictNodes.TryGetValue(node, out mapNode);

        return mapNode;
    }

    /// <summary>
    /// A linear scan that returns the first connection matching in either direction.
    /// </summary>
    public MapNodeConnection FindConnection(string nodeA, string nodeB)
    {
        if (nodeA == null || nodeB == null)
        {
            return null;
        }

        foreach (MapNodeConnection mapNodeConnection in m_listConnections)
        {
            if (mapNodeConnection.IsConnected(nodeA, nodeB) == true)
            {
                return mapNodeConnection;
            }
        }
        return null;
    }

    /// <summary>
    /// Scans every connection, hence the name. Parallel connections give the same neighbour more
    /// than once, and a connection from a node to itself yields the node itself.
    /// </summary>
    public List<string> FindAllConnectedSlow(string node)
    {
        List<string> list = new List<string>();

        System.Predicate<MapNodeConnection> predicate = (MapNodeConnection conn) => { return (conn.NodeA == node || conn.NodeB == node); };

        var connections = m_listConnections.FindAll(predicate);
        foreach (var connection in connections)
        {
            list.Add(connection.Other(node));
        }

        return list;
    }

    /// <summary>
    /// One record per node for a single GetPath call. A totalCost of int.MaxValue means not yet
    /// reached, and prev links back toward the start.
    /// </summary>
    private class CostNode
    {
        public int totalCost;
        public MapNode mapNode;
        public CostNode prev;
    }

    /// <summary>
    /// A node counts only if it is unlocked and is a city, a shelter or a node with an enemy.
    /// Distance is measured on the XZ plane, and the limit shrinks to each closer hit. With
    /// maxDistance 5 the first limit is 25, and a node exactly 5 away is not returned.
    /// </summary>
    public MapNode GetClosestValidNode(Vector3 point, float maxDistance)
    {
        MapNode ret = null;
        float maxDistSqr = maxDistance * maxDistance;
        for (int i = 0; i < m_listNodes.Count; ++i)
        {
            var mn = m_listNodes[i];
            var configNode = ConfigMap.Inst.FindNode(mn.ID);
            bool valid = !StateNodesV2.Inst.IsLocked(mn.ID) &&
                (configNode.NodeType == NodeType.City || configNode.NodeType == NodeType.Shelter ||
                    StatePointsOfInterest.Inst.FindFirstEnemy(mn.ID) != null);

            if (valid)
            {
                float d = (point - mn.transform.position).x0z().sqrMagnitude;
                if (d < maxDistSqr)
                {
                    maxDistSqr = d;
                    ret = mn;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Calculate the shortest path between nodes. No consideration of terrain/height, just follows
    /// connections in all cases.
    /// 
    /// Literal interpretation of pseudocode found here: https://en.wikipedia.org/wiki/Dijkstra's_algorithm
    /// </summary>
    /// <param name="fromNode">Node to start from.</param>
    /// <param name="toNode">Node to travel to.</param>
    /// <param name="cost">Total cost of path.</param>
    /// <returns>List of nodes on path from A to B, or null if no path exists.</returns>
    public List<MapNode> GetPath(MapNode fromNode, MapNode toNode, out int cost)
    {
        List<CostNode> Q = new List<CostNode>();
        
        for (int i = 0; i < m_listNodes.Count; ++i)
        {
            CostNode cn = new CostNode();
            cn.mapNode = m_listNodes[i];
            if (cn.mapNode == fromNode)
            {
                cn.totalCost = 0;
            }
            else
            {
                cn.totalCost = int.MaxValue;
            }
            cn.prev = null;
            Q.Add(cn);
        }
        
        CostNode currentNode = null;
        
        while (Q.Count > 0)
        {
            int minIdx = 0;
            int minVal = int.MaxValue;
            for (int i = 0; i < Q.Count; ++i)
            {
                if (Q[i].totalCost < minVal)
                {
                    minVal = Q[i].totalCost;
                    minIdx = i;
                }
            }
            
            currentNode = Q[minIdx];
            Q.Remove(currentNode);
            
            // The search stops once the target is taken from the queue or once every node left is
            // unreachable.
            if (currentNode.mapNode == toNode || currentNode.totalCost == int.MaxValue)
            {
                break;
            }
            
            List<string> connectedNodes = FindAllConnectedSlow(currentNode.mapNode.ID);
            
            foreach (string node in connectedNodes)
            {
                MapNode neighbor = FindNode(node);
                CostNode costNeighbor = Q.Find((CostNode cn) => { return cn.mapNode == neighbor; });
                if (costNeighbor == null)
                {
                    // if node not in queue, continue, we've already visited it
                    continue;
                }
                
                int neighborCost = neighbor.GetCost();
                if (neighborCost == -1)
                {
                    // can't go through this node - possibly locked
                    continue;
                }
                
                int alt = currentNode.totalCost + neighborCost;
                if (alt < costNeighbor.totalCost)
                {
                    costNeighbor.totalCost = alt;
                    costNeighbor.prev = currentNode;
                }
            }
        }
        
        // If fromNode is not registered, every cost stays at int.MaxValue and the result is null.
        // If fromNode equals toNode, the path is that single node with cost 0.
        if (currentNode.mapNode != toNode || currentNode.totalCost == int.MaxValue)
        {
            cost = 0;
            return null;
        }
        
        cost = currentNode.totalCost;
        
        List<MapNode> path = new List<MapNode>();
        
        CostNode walk = currentNode;
        while (walk != null)
        {
            path.Insert(0, walk.mapNode);
            walk = walk.prev;
        }
        
        return path;
    }



    /// <summary>
    /// Build or rebuild the Fog Of War.
    /// </summary>
    protected void BuildFOW()
    {
        if (SingletonMono<CameraManager>.Created == false) return;

        if (m_fowGO != null)
        {
            Destroy(m_fowGO);
        }

        // needs to be higher than FOG_W_HEIGHT0 in terrain shader, in combination with
        // factor in shader for adjusting per camera ortho size
        Vector3 pos = SingletonMono<CameraManager>.Instance.gameObject.transform.position;
        pos.y = 4.2f;

        m_fowGO = Utilities.InstantiateAsset(UIPaths.MAP_PREFABS + UIPaths.PrefabMapFOW, pos, Quaternion.identity, true);
        Utilities.ConvertToDynamicObject(m_fowGO);
        m_fow = m_fowGO.GetComponent<MapFOW>();
        DebugUtils.Assert(m_fow != null, "can't find MapFOW");

        m_fow.Init(pos.y);
    }



    /// <summary>
    /// Takes the first incomplete mission whose current task is located at nodeID. missionUID is
    /// assigned before the location check, so when configTask stays null it holds the last
    /// incomplete mission examined, or null if there was none.
    /// </summary>
    public void GetMissionIndicators(string nodeID, out ConfigTask configTask, out string missionUID)
    {
        configTask = null;
        missionUID = null;
        foreach (StateMission mission in StateManager.Instance.StateData.Missions)
        {
            if (mission.IsCompleted == true)
                continue;

            missionUID = mission.UID;

            ConfigMission configMission = ConfigData.Inst.GetMission(mission.MissionID);

            ConfigTask task = configMission.GetTask(mission.CurrentTask);
            if (task == null)
                continue;

            if (!string.IsNullOrEmpty(task.Location) && task.Location == nodeID)
            {
                configTask = task;
                return;
            }
        }
    }


    /// <summary>
    /// Builds storms incrementally: only indices from m_numStormsBuilt up are created, and each is
    /// told its storm index. The count advances even when a prefab lacks MapStorm.
    /// </summary>
    public void BuildStorms()
    {
        for (int i = m_numStormsBuilt; i < StateWeather.Inst.Storms.Count; ++i)
        {
            MapStorm mapStorm = Utilities.InstantiateDynamicAsset(UIPaths.MAP_PREFABS + UIPaths.PrefabBigMapStorm, Vector3.zero, Quaternion.identity).GetComponent<MapStorm>();
            if (mapStorm != null)
            {
                mapStorm.Init(i);
            }
        }

        m_numStormsBuilt = StateWeather.Inst.Storms.Count;
    }

    /// <summary>
    /// Compares squared distances with the config position, strictly inside the radius; radius 3
    /// means a squared distance below 9. The first match in list order is returned.
    /// </summary>
    public MapNode IsStormOverCityOrShelter(StateStorm stateStorm, FloatPosition pos)
    {
        for (int i = 0; i < m_cityAndShelterNodes.Count; ++i)
        {
            if ((pos - m_cityAndShelterNodes[i].ConfigNode.Pos).SqrMagnitude() < (stateStorm.Radius * stateStorm.Radius))
            {
                return m_cityAndShelterNodes[i];
            }
        }

        return null;
    }
}
