/*
 * Singleton that maps world space onto a grid of SegLen-sized cells and answers cost queries for
 * path searches. Static obstacles are PathArea objects held in a QuadTree. GetGridCost,
 * CollisionNml and GetBlockers each traverse the tree around a point with a delegate that collects
 * a result. Moving units are handled separately by GetAvoidanceCost, which scans the PathManager's
 * agent list, so PrepareExecution must have cached that manager first. Directions gives the eight
 * grid neighbours with their step costs.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathGrid : SingletonMono<PathGrid>
{
    public const float SegLen = 4f;
    public const float InvSegLen = 1 / SegLen;

    private PathAvoidance m_pathAvoidance = new PathAvoidance();
    private QuadTree m_quadTree = new QuadTree();
    private PathManager m_pathManager = null;

    [SerializeField]
    private bool m_debugPositions = false;

    /// <summary>
    /// Straight steps cost SegLen and diagonal steps cost SegLen times the square root of two (4 ×
    /// 1.4142 ≈ 5.6568). The neighbours are ordered going round the cell, starting at (+1, +1).
    /// </summary>
    public static readonly PathDirection[] Directions = new PathDirection[]
    {
        new PathDirection(1, 1, 5.6568f),
        new PathDirection(1, 0, 4f),
        new PathDirection(1, -1, 5.6568f),
        new PathDirection(0, -1, 4f),
        new PathDirection(-1, -1, 5.6568f),
        new PathDirection(-1, 0, 4f),
        new PathDirection(-1, 1, 5.6568f),
        new PathDirection(0, 1, 4f),
    };

    public PathAvoidance PathAvoidance { get { return m_pathAvoidance; } }
    public QuadTree QaudTree { get { return m_quadTree; } }

    void Start()
    { }

    protected void Update()
    {
        m_pathAvoidance.CalculateAvoidance();
    }

    public void RegisterArea(PathArea area)
    {
        m_quadTree.Add(area);
    }

    public void UnregisterArea(PathArea area)
    {
        m_quadTree.Remove(area);
    }

    public void UpdateAllPathAreas()
    {
        m_quadTree.UpdateAllPosition();
    }

    /// <summary>
    /// Must run before GetAvoidanceCost, because it caches the PathManager that method reads.
    /// PathManager.FixedUpdate calls it at the start of every physics tick.
    /// </summary>
    public void PrepareExecution()
    {
        if (m_pathManager == null)
        {
            m_pathManager = SingletonMono<PathManager>.Instance;
        }
    }

    /// <summary>
    /// Cells map to world points at SegLen spacing on y = 0, and Vector3ToGrid rounds to the
    /// nearest cell. For example, world (5, y, 7) becomes cell (1, 2), which maps back to (4, 0,
    /// 8).
    /// </summary>
    public Vector3 GridToVector3(Position pos)
    {
        return new Vector3(pos.x * SegLen, 0, pos.z * SegLen);
    }

    public Position Vector3ToGrid(Vector3 pos)
    {
        return new Position(Mathf.RoundToInt(pos.x * InvSegLen), Mathf.RoundToInt(pos.z * InvSegLen));
    }

    /// <summary>
    /// Cost starts at 1 and becomes the highest Cost of any area that collides with the cell centre
    /// within radius. It skips the first ignoreCount entries of ignoreAreas, and skips breakable
    /// objects unless collideWithBreakables is set. For example, if areas of cost 3 and 7 overlap,
    /// the result is 7; if none overlap, it is 1, and an area cost below 1 never lowers it.
    /// breakableCollision reports whether any counted hit was breakable.
    /// </summary>
    public float GetGridCost(Position pos, float radius, out bool breakableCollision, PathArea[] ignoreAreas, int ignoreCount, bool collideWithBreakables)
    {
        Vector3 vec = GridToVector3(pos);

        float cost = 1;
        bool bc = false;

        // The anonymous delegate writes to the locals cost and bc because an out parameter cannot
        // be used inside it; they are copied to the outputs after the traversal.
        QuadTreeNode.OnPathArea opa = delegate(PathArea area)
        {
            for (int i = 0; i < ignoreCount; i++)
            {
                if (ignoreAreas[i] == area)
                    return;
            }
            if (area.Type == PathArea.PathAreaType.BreakableObject && !collideWithBreakables)
                return;
            if (area.Collides(vec, radius))
            {
                cost = Mathf.Max(area.Cost, cost);
                if (area.Type == PathArea.PathAreaType.BreakableObject)
                    bc = true;
            }
        };
        m_quadTree.Traverse(opa, vec, radius);
        breakableCollision = bc;
        return cost;
    }

    public float GetGridCost(Position pos, float radius, PathArea[] ignoreAreas = null, int ignoreCount = 0, bool collideWithBreakables = false)
    {
        bool dummy;
        return GetGridCost(pos, radius, out dummy, ignoreAreas, ignoreCount, collideWithBreakables);
    }

    /// <summary>
    /// Returns the configured avoidance cost if the cell lies near another agent, otherwise 0. The
    /// cost is scaled by MathUtils.LerpTo's mapping of time from 0..maxTime onto 1..0. Beyond
    /// PathAgentMaxTime it returns 0 without scanning the agents.
    /// </summary>
    public float GetAvoidanceCost(Position pos, Vector3 dirAgent, PathAgent agent, float time, PathAgent.AgentAvoidanceType type)
    {
        float cost = ConfigConsts.Inst.PathAgentAvoidanceCost;
        float maxTime = ConfigConsts.Inst.PathAgentMaxTime;
        float offset = ConfigConsts.Inst.PathAgentRadiusOffset;
        float enemyApproachOffset = ConfigConsts.Inst.PathAgentRadiusMultiplier;

        if (time > maxTime)
            return 0;

        float fadeFactor = MathUtils.LerpTo(0, maxTime, time, 1, 0);
        cost = cost * fadeFactor;

        Vector3 vec = GridToVector3(pos);

        List<PathAgent> agents = m_pathManager.PathAgents;
        for (int i = 0; i < agents.Count; i++)
        {
            PathAgent other = agents[i];

            if (agent == other)
                continue;

            // Only agents on the same layer block each other: a Flying search considers only
            // flying agents, and any other type considers only non-flying ones.
            if ((type == PathAgent.AgentAvoidanceType.Flying) != other.IsFlying)
                continue;

            Vector3 vecOther, dirOther;
            other.GetPosDir(out vecOther, out dirOther);

            // An enemy agent checking against a non-enemy vehicle uses a single circle around that
            // vehicle. The circle's radius is the agent's radius plus the other's radius scaled by
            // PathAgentRadiusMultiplier, and the cost is returned for the first such vehicle
            // inside it.
            if (agent.Parent.Enemy && !other.Parent.Enemy && other.Parent.Type == UnitType.Vehicle)
            {
                float enemyRadius = agent.Radius+ other.Radius * enemyApproachOffset;
                float enemyRadiusSqr = enemyRadius * enemyRadius;
                if (enemyRadiusSqr < (vecOther - vec).sqrMagnitude)
                    continue;
                return cost;
            }
            else
            {
                float radiusSum = agent.Radius + other.Radius;
                float radiusSumSqr = radiusSum * radiusSum;
                // Cheap rejection first: agents farther away than twice the radius sum are skipped
                // (the squared sum times 4 is compared with the squared distance).
                if (radiusSumSqr * 4 < (vecOther - vec).sqrMagnitude)
                    continue;

                // Otherwise the other agent is modelled as two circles, offset forward and back
                // along its heading by offset × its radius. The cell is costed if it lies within
                // the radius sum of either circle.
                Vector3 vecOFront = vecOther + dirOther * offset * other.Radius;
                Vector3 vecOBack = vecOther - dirOther * offset * other.Radius;

                if ((vecOBack - vec).sqrMagnitude < radiusSumSqr)
                    return cost;

                if ((vecOFront - vec).sqrMagnitude < radiusSumSqr)
                    return cost;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the longest normal reported by any area near pos, so the strongest push-out wins.
    /// Returns Vector3.zero if no area is in range.
    /// </summary>
    public Vector3 CollisionNml(Vector3 pos, float radius)
    {
        Vector3 ret = Vector3.zero;
        float sqr = 0;
        QuadTreeNode.OnPathArea opa = delegate(PathArea area)
        {
            Vector3 nml = area.CollisionNml(pos, radius);
            float thisSqr = nml.sqrMagnitude;
            if (thisSqr > sqr)
            {
                ret = nml;
                sqr = thisSqr;
            }
        };
        m_quadTree.Traverse(opa, pos, radius);
        return ret;
    }

    public float EsimateCost(Position pos, Position goal)
    {
        // Search heuristic: Position.Distance times SegLen, inflated by 1.2. For example, a
        // distance of 10 gives 48.
        float estimated = Position.Distance(pos, goal) * SegLen * 1.2f;
        return estimated;
    }

    /// <summary>
    /// Appends every area that collides with the cell centre within radius to ignoreAreas, starting
    /// at index ignoreCount, and stores the new count. Writes stop once the count reaches 8, so the
    /// array must hold at least 8 entries. The same array and count can then be passed to
    /// GetGridCost to skip these areas. The ref parameters are copied to locals because the
    /// delegate cannot capture them.
    /// </summary>
    public void GetBlockers(ref PathArea[] ignoreAreas, ref int ignoreCount, Position pos, float radius)
    {
        Vector3 vec = GridToVector3(pos);

        int icount = ignoreCount;
        PathArea[] ia = ignoreAreas;
        QuadTreeNode.OnPathArea blockerFind = delegate(PathArea area)
        {
            DebugUtils.DevAssert(icount < 4, "ingore blockers buffer probably too small");
            if (area.Collides(vec, radius))
            {
                if (icount < 8)
                {
                    ia[icount] = area;
                    icount++;
                }
            }
        };
        m_quadTree.Traverse(blockerFind, vec, radius);
        ignoreCount = icount;
    }

    protected void OnDrawGizmos()
    {
    }
}
