/*
 * Keeps an undirected link between two map nodes, named by their ID strings, and a spline along
 * the terrain between them. MapNodeConnection takes its GameObject name from the manager's
 * NewNodeNameOverride in Awake. It is in MapNodeManager's connection list while enabled.
 * MapNodeConnectionSpline sits on the same object and builds its curve once, in Start, from the
 * endpoints' terrain positions and their neighbours. It then exposes the curve as world-space
 * points and as a position and direction sampled along the link.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Connection between 2 nodes.
/// </summary>
public class MapNodeConnection : MonoBehaviour
{
    [SerializeField]
    private string m_nodeA = default(string);
    [SerializeField]
    private string m_nodeB = default(string);

    public bool ShowGizmo { get { return m_showGizmo; } set { m_showGizmo = value; } }
    public string NodeA { get { return m_nodeA; } set { m_nodeA = value; } }
    public string NodeB { get { return m_nodeB; } set { m_nodeB = value; } }

    public MapNodeConnectionSpline Spline { get { return m_spline; } }

    /// <summary>
    /// Instantiate runs Awake right away, so a connection created while the manager has an override
    /// set takes that ID as its name. Otherwise the prefab's name is kept.
    /// </summary>
    protected void Awake()
    {
        if (SingletonMono<MapNodeManager>.Created && SingletonMono<MapNodeManager>.Instance.NewNodeNameOverride != null)
        {
            name = SingletonMono<MapNodeManager>.Instance.NewNodeNameOverride;
        }
    }

    protected void Start()
    {
        DebugUtils.Assert(m_nodeA != null || m_nodeB != null, "Missing node assigment in MapNodeConnection");
        m_spline = GetComponent<MapNodeConnectionSpline>();
    }

    /// <summary>
    /// The manager must already exist here, but OnDisable returns quietly when the manager is gone.
    /// </summary>
    protected void OnEnable()
    {
        DebugUtils.Assert(SingletonMono<MapNodeManager>.Created, "node manager not created");

        SingletonMono<MapNodeManager>.Instance.RegisterConnection(this);
    }

    protected void OnDisable()
    {
        if (SingletonMono<MapNodeManager>.Created == false) return;

        SingletonMono<MapNodeManager>.Instance.UnregisterConnection(this);
    }

    /// <summary>
    /// Endpoint order does not matter: a connection with NodeA "x" and NodeB "y" matches both
    /// ("x","y") and ("y","x").
    /// </summary>
    public bool IsConnected(string nodeA, string nodeB)
    {
        if (m_nodeA == nodeA && m_nodeB == nodeB)
        {
            return true;
        }
        else if (m_nodeA == nodeB && m_nodeB == nodeA)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the opposite endpoint, or null when the node is neither endpoint. If both endpoints
    /// hold the same ID, that ID is returned.
    /// </summary>
    public string Other(string node)
    {
        return node == m_nodeA ? m_nodeB : (node == m_nodeB ? m_nodeA : null);
    }

    MapNodeConnectionSpline m_spline;
    bool m_showGizmo = true;
}


[RequireComponent(typeof(MapNodeConnection))]
public class MapNodeConnectionSpline : MonoBehaviour
{
    SplineLine m_spline;
    MapNodeConnection m_connection;
    int m_terrainLayer;
    /// <summary>
    /// Replaced in Init with world-space points. It is empty until Start has run.
    /// </summary>
    System.Collections.Generic.List<Vector3> m_linePoints = new System.Collections.Generic.List<Vector3>();

    public System.Collections.Generic.List<Vector3> LinePoints { get { return m_linePoints; } }

    protected void Awake()
    {
        m_terrainLayer = LayerMask.NameToLayer(UIPaths.LayerTerrain);
    }

    protected void Start()
    {
        m_connection = gameObject.GetComponent<MapNodeConnection>();
        m_spline = GetComponent<SplineLine>();
        Init();
    }

    /// <summary>
    /// The ray starts 50 units above the node and reaches 100 units down against the terrain layer
    /// only. A hit is lifted 0.05 so the line sits just above the ground, and with no hit the
    /// node's own position is used. The result is in this object's local space, because the spline
    /// is built locally and converted back to world space later.
    /// </summary>
    Vector3 TerrainLocalPos(string node)
    {
        MapNode mapNode = SingletonMono<MapNodeManager>.Instance.FindNode(node);
        DebugUtils.Assert(mapNode != null, "map node is null in connection spline");
        Vector3 pos = mapNode.transform.position;
        RaycastHit hitInfo;
        if (Physics.Raycast(new Ray(pos + Vector3.up * 50f, Vector3.down), out hitInfo, 100f, 1 << m_terrainLayer))
        {
            pos = hitInfo.point + Vector3.up * 0.05f;
        }
        return transform.InverseTransformPoint(pos);
    }

    /// <summary>
    /// The parameter t is measured from the node given as from. Any value other than NodeA is
    /// treated as NodeB and mirrors t. For example, from NodeB with t=0.3 samples at 0.7 and looks
    /// 0.1 back at 0.6, so dir points toward NodeA.
    /// </summary>
    public void GetPosDir(string from, float t, out Vector3 pos, out Vector3 dir)
    {
        float dt;
        if (m_connection.NodeA != from)
        {
            t = 1f - t;
            dt = t - 0.1f;
        }
        else
        {
            dt = t + 0.1f;
        }

        pos = m_spline.GetPos(t);
        Vector3 posDelta = m_spline.GetPos(dt);
        dir = posDelta - pos;
        dir.Normalize();

        // transform back to world space
        pos = transform.TransformPoint(pos);
        dir = transform.TransformDirection(dir);
    }

    /// <summary>
    /// Feeds four control points c, a, b, d to the spline, where a and b are the endpoints. If an
    /// endpoint is a road node with exactly one other neighbour, that neighbour becomes the outer
    /// point. Otherwise the link is extended straight past that end: a=(0,0,0), b=(10,0,0) gives
    /// c=(-10,0,0) and d=(20,0,0).
    /// </summary>
    void Init()
    {
        Vector3 a = TerrainLocalPos(m_connection.NodeA);
        Vector3 b = TerrainLocalPos(m_connection.NodeB);

        Vector3 c = Vector3.zero;

        var connectedNodes = SingletonMono<MapNodeManager>.Instance.FindAllConnectedSlow(m_connection.NodeA);
        int cnt = 0;
        foreach (string node in connectedNodes)
        {
            if (node != m_connection.NodeB)
            {
                ++cnt;
                c += TerrainLocalPos(node);
            }
        }

        if (cnt == 1 && ConfigMap.Inst.FindNode(m_connection.NodeA).NodeType == NodeType.Road)
        {
            c /= cnt;
        }
        else
        {
            c = a - (b - a);
        }


        Vector3 d = Vector3.zero;

        connectedNodes = SingletonMono<MapNodeManager>.Instance.FindAllConnectedSlow(m_connection.NodeB);
        cnt = 0;
        foreach (string node in connectedNodes)
        {
            if (node != m_connection.NodeA)
            {
                ++cnt;
                d += TerrainLocalPos(node);
            }
        }

        if (cnt == 1 && ConfigMap.Inst.FindNode(m_connection.NodeB).NodeType == NodeType.Road)
        {
            d /= cnt;
        }
        else
        {
            d = b + (b - a);
        }

        m_spline.RaycastLayer = LayerMask.NameToLayer(UIPaths.LayerTerrain);
        // SplineLine.Init returns points in local space, and each one is converted to world space
        // in place.
        m_linePoints = m_spline.Init(c, a, b, d, 16, 0f, false);
        for (int i = 0; i < m_linePoints.Count; ++i)
        {
            m_linePoints[i] = transform.TransformPoint(m_linePoints[i]);
        }
    }

}
