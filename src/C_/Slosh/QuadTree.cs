/*
 * Fixed three-level quadtree over a 250 × 250 square starting at the origin in x and z. It is
 * stored as a flat array of 21 nodes: one root, four children and sixteen grandchildren, with
 * ArrayOffset giving the start index of each level. Each area is stored in a single node chosen
 * from its position and size. Traverse walks from the root, skips nodes whose widened box misses
 * the query point plus half-size, and calls a delegate for every area in the nodes it keeps.
 * Anything outside the square lands in the root.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuadTree
{
    public const int Levels = 3;
    public const int Nodes = 21;

    const float BoxSize = 250;
    readonly Vector3 Center = new Vector3(BoxSize * 0.5f, 0, BoxSize * 0.5f);
    public readonly int[] ArrayOffset = new int[Levels] { 0, 1, 5 };

    private QuadTreeNode[] m_nodes = new QuadTreeNode[Nodes];

    public QuadTree()
    {
        for (int i = 0; i < Nodes; i++)
            m_nodes[i] = new QuadTreeNode();
        m_nodes[0].Init(this, 0, Center, BoxSize * 0.5f);
    }

    /// <summary>
    /// Chooses the deepest level whose cell size is at least twice the object's size, then indexes
    /// the cell containing pos. For example, pos (130, 0, 40) with halfSize 20 gives size 40. Since
    /// 40 ≤ 125 it moves to level 1 at 125, and since 40 ≤ 62.5 to level 2 with nodeSize 62.5 and
    /// width 4. Then x = 2 and z = 0, so the index is 5 + 0 + 2 = 7.
    /// </summary>
    public QuadTreeNode GetTreeNode(Vector3 pos, float halfSize)
    {
        // Points on or beyond the square's edges go to the root, whose areas are reported whenever
        // the query box touches the root.
        if (pos.x <= 0 || pos.z <= 0 || pos.x >= BoxSize || pos.z >= BoxSize)
            return m_nodes[0];

        float size = halfSize * 2;

        int level = 0;
        int width = 1;
        float nodeSize = BoxSize;
        while (size <= nodeSize * 0.5f && level < Levels-1)
        {
            level++;
            nodeSize *= 0.5f;
            width *= 2;
        }

        int x = (int)(pos.x / nodeSize);
        int z = (int)(pos.z / nodeSize);
        int index = ArrayOffset[level] + z * width + x;

        return m_nodes[index];
    }

    public void Add(PathArea pathArea)
    {
        Vector3 min, max;
        pathArea.BoundingBox(out min, out max);
        float halfSize = Mathf.Max(max.x, max.z) * 0.5f;

        GetTreeNode(min, halfSize).Add(pathArea);
    }

    /// <summary>
    /// Removes the area from every node, because the node it was added to is not recorded.
    /// </summary>
    public void Remove(PathArea pathArea)
    {
        for (int i = 0;i < Nodes;i++)
        {
            m_nodes[i].Remove(pathArea);
        }
    }

    public void UpdatePosition(PathArea pathArea)
    {
        Remove(pathArea);
        Add(pathArea);
    }

    /// <summary>
    /// Collects and removes the areas from every node, iterating backwards because Remove shrinks
    /// the list, and then calls each area's UpdatePosition.
    /// </summary>
    public void UpdateAllPosition()
    {
        List<PathArea> positions = new List<PathArea>();

        for (int i = 0; i < Nodes; i++)
        {
            for(int j = m_nodes[i].PathAreas.Count-1;j >= 0;j--)
            {
                positions.Add(m_nodes[i].PathAreas[j]);
                m_nodes[i].Remove(m_nodes[i].PathAreas[j]);
            }
        }

        for (int i = 0; i < positions.Count; i++)
        {
            positions[i].UpdatePosition();
        }
    }

    public void Traverse(QuadTreeNode.OnPathArea onPathArea, Vector3 pos, float agentHalfSize)
    {
        m_nodes[0].Traverse(onPathArea, pos, agentHalfSize);
    }

    /// <summary>
    /// With agentHalfSize at float.MaxValue, no node's box test can reject, so every area in the
    /// tree is visited.
    /// </summary>
    public void TraverseAll(QuadTreeNode.OnPathArea onPathArea)
    {
        m_nodes[0].Traverse(onPathArea, Vector3.zero, float.MaxValue);
    }
}

/// <summary>
/// Cell of the QuadTree's flat array. It holds the areas assigned to it and links to four children,
/// except on the last level, where the children stay null.
/// </summary>
public class QuadTreeNode
{
    private QuadTreeNode[] m_children = new QuadTreeNode[4];
    private List<PathArea> m_listAreas = new List<PathArea>();

    public delegate void OnPathArea(PathArea pathArea);

    public List<PathArea> PathAreas { get { return m_listAreas; } }
    public int Level { get; private set; }
    public Vector3 Center { get; private set; }
    public float HalfSize { get; private set; }

    public QuadTreeNode()
    {}

    /// <summary>
    /// Each node locates its four quarter-size children with GetTreeNode, so the links match the
    /// indexing that Add uses. For example, the root's child centred at (62.5, 0, 62.5) resolves to
    /// index 1. Recursion stops when the level reaches QuadTree.Levels.
    /// </summary>
    public void Init(QuadTree quadTree, int level, Vector3 center, float halfSize)
    {
        Level = level;
        Center = center;
        HalfSize = halfSize;

        level++;
        if (level >= QuadTree.Levels)
            return;

        float quatersize = halfSize * 0.5f;
        m_children[0] = quadTree.GetTreeNode(center + new Vector3(-quatersize, 0, -quatersize), quatersize);
        m_children[1] = quadTree.GetTreeNode(center + new Vector3(quatersize, 0, -quatersize), quatersize);
        m_children[2] = quadTree.GetTreeNode(center + new Vector3(-quatersize, 0, quatersize), quatersize);
        m_children[3] = quadTree.GetTreeNode(center + new Vector3(quatersize, 0, quatersize), quatersize);

        m_children[0].Init(quadTree, level, center + new Vector3(-quatersize, 0, -quatersize), quatersize);
        m_children[1].Init(quadTree, level, center + new Vector3(quatersize, 0, -quatersize), quatersize);
        m_children[2].Init(quadTree, level, center + new Vector3(-quatersize, 0, quatersize), quatersize);
        m_children[3].Init(quadTree, level, center + new Vector3(quatersize, 0, quatersize), quatersize);
    }

    public void Add(PathArea pathArea)
    {
        m_listAreas.Add(pathArea);
    }

    public void Remove(PathArea pathArea)
    {
        m_listAreas.Remove(pathArea);
    }

    /// <summary>
    /// The box test uses twice the node's half-size on each side, widened by agentHalfSize, so a
    /// node is skipped only when it is clearly apart on x or z. A node's own areas are reported
    /// before its children's.
    /// </summary>
    public void Traverse(OnPathArea onPathArea, Vector3 pos, float agentHalfSize)
    {
        float bounds = HalfSize * 2;
        if (Center.x + bounds < pos.x - agentHalfSize)
            return;
        if (Center.x - bounds > pos.x + agentHalfSize)
            return;

        if (Center.z + bounds < pos.z - agentHalfSize)
            return;
        if (Center.z - bounds > pos.z + agentHalfSize)
            return;

        for (int i = 0; i < m_listAreas.Count; i++)
        {
            onPathArea(m_listAreas[i]);
        }

        if (m_children[0] != null)
        {
            m_children[0].Traverse(onPathArea, pos, agentHalfSize);
            m_children[1].Traverse(onPathArea, pos, agentHalfSize);
            m_children[2].Traverse(onPathArea, pos, agentHalfSize);
            m_children[3].Traverse(onPathArea, pos, agentHalfSize);
        }
    }
}
