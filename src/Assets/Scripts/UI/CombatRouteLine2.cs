/*
 * Draws a flat ribbon along a route of points as one mesh, sized once by Init, which must run
 * after Awake has created the end-point marker. Add samples terrain height for each new point,
 * lifts it, smooths the newest few points and rebuilds their vertex pairs. Progress consumes
 * points from the front by hiding the segments behind them. m_first and m_last bound the live
 * points, and positions sit one slot after their vertex pairs, with slot 0 and slot m_last+1
 * holding extrapolated guide points used only for tangents.
 */
using UnityEngine;

public class CombatRouteLine2 : MonoBehaviour
{
    private const float LineHeightOffset = 0.75f;

    /// <summary>
    /// m_first counts points consumed by Progress and m_last counts points added; both count
    /// points, not slots of m_positions.
    /// </summary>
    private int m_first = 0;
    private int m_last = 0;

    private int m_size;

    private Mesh m_mesh;
    private MeshFilter m_meshFilter;
    private MeshRenderer m_meshRenderer;
    /// <summary>
    /// Slot k+1 holds point k, and the two extra slots hold a guide point before the first point
    /// and after the last one, so CalculateTangent can always take a central difference.
    /// </summary>
    private Vector3[] m_positions;

    private Vector3[] m_vertices;
    private Vector3[] m_normals;
    private Vector2[] m_uvs;
    private int[] m_tris;

    private float m_width = 1;

    public bool HasLine
    {
        get
        {
            return m_meshRenderer.enabled;
        }
    }


    public int Count
    {
        get
        {
            return m_last - m_first;
        }
    }

    public int AddedSoFar
    {
        get
        {
            return m_last;
        }
    }

    public int First
    {
        get
        {
            return m_first;
        }
    }

    GameObject m_endPoint;
    private void Awake()
    {
        // Created here because Init calls Reset, which already hides this marker, so Awake must
        // have run before Init.
        m_endPoint = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatRouteLineEndPoint, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Allocates for size points and size-1 segments: two vertices per point and six indices per
    /// segment, so size 3 gives 6 vertices and 12 indices. The triangle list is filled as
    /// EnableSeg(true) would fill it, then blanked by Reset, so the mesh starts empty while its
    /// array lengths stay fixed.
    /// </summary>
    public void Init(int size, float width)
    {
        this.m_size = size;

        m_width = width;

        m_meshFilter = GetComponent<MeshFilter>();
        m_meshRenderer = GetComponent<MeshRenderer>();

        m_mesh = new Mesh();
        m_meshFilter.mesh = m_mesh;

        m_positions = new Vector3[m_size + 2];

        int verts = m_size * 2;
        int tris = (m_size - 1) * 6;

        m_vertices = new Vector3[verts];
        m_normals = new Vector3[verts];
        m_uvs = new Vector2[verts];
        m_tris = new int[tris];

        for (int i = 0; i < verts; i++)
        {
            m_normals[i] = Vector3.up;
        }

        for (int i = 0; i < m_size; i++)
        {
            // Vertex 2k is one edge and 2k+1 the other, so V runs 0 to 1 across the ribbon; U
            // stays 0 until Add sets it for each point.
            m_uvs[i * 2].x = 0;
            m_uvs[i * 2].y = 0;
            m_uvs[i * 2 + 1].x = 0;
            m_uvs[i * 2 + 1].y = 1;
        }

        // Segment i joins pair i to pair i+1 with the triangles (2i, 2i+3, 2i+1) and (2i, 2i+2,
        // 2i+3).
        for (int i = 0; i < m_size - 1; i++)
        {
            m_tris[i * 6 + 0] = i * 2;
            m_tris[i * 6 + 1] = i * 2 + 3;
            m_tris[i * 6 + 2] = i * 2 + 1;
            m_tris[i * 6 + 3] = i * 2;
            m_tris[i * 6 + 4] = i * 2 + 2;
            m_tris[i * 6 + 5] = i * 2 + 3;
        }

        m_mesh.vertices = m_vertices;
        m_mesh.normals = m_normals;
        m_mesh.uv = m_uvs;
        m_mesh.triangles = m_tris;

        Reset();
    }

    /// <summary>
    /// Index 0 is the first point not yet consumed; the +1 skips the leading guide slot.
    /// </summary>
    public Vector3 At(int index)
    {
        return m_positions[m_first + index + 1];
    }

    public Vector3 Last
    {
        get
        {
            // Add has already incremented m_last, so with the one-slot shift this is the newest
            // point.
            return m_positions[m_last];
        }
    }

    /// <summary>
    /// Only edits the arrays; the mesh changes on the next UpdateMesh.
    /// </summary>
    public void Reset()
    {
        m_first = 0;
        m_last = 0;
        for (int i = 0; i < m_size - 1; i++)
        {
            EnableSeg(i, false);
        }
        m_meshRenderer.enabled = false;
        m_endPoint.SetActiveIfNotActive(false);
    }

    /// <summary>
    /// A hidden segment keeps its six indices but points them all at one vertex, so its triangles
    /// collapse to nothing while the array length and the other segments' indices stay unchanged.
    /// </summary>
    private void EnableSeg(int index, bool enable)
    {
        if (enable)
        {
            m_tris[index * 6 + 0] = index * 2;
            m_tris[index * 6 + 1] = index * 2 + 3;
            m_tris[index * 6 + 2] = index * 2 + 1;
            m_tris[index * 6 + 3] = index * 2;
            m_tris[index * 6 + 4] = index * 2 + 2;
            m_tris[index * 6 + 5] = index * 2 + 3;
        }
        else
        {
            m_tris[index * 6 + 0] = index * 2;
            m_tris[index * 6 + 1] = index * 2;
            m_tris[index * 6 + 2] = index * 2;
            m_tris[index * 6 + 3] = index * 2;
            m_tris[index * 6 + 4] = index * 2;
            m_tris[index * 6 + 5] = index * 2;
        }
    }

    /// <summary>
    /// Segment m_first-1 ends at the current first point, and hiding it before advancing leaves one
    /// visible segment behind the new first point. Example: with m_first 1, segment 0 is hidden and
    /// m_first becomes 2, while segment 1 from point 1 to point 2 stays. Once every added point is
    /// consumed, the renderer and marker are hidden.
    /// </summary>
    public void Progress()
    {
        if (m_first > 0)
        {
            EnableSeg(m_first - 1, false);
        }
        m_first++;
        UpdateMesh();
        if (m_first >= m_last)
        {
            m_meshRenderer.enabled = false;
            if (m_endPoint != null)
            {
                m_endPoint.SetActiveIfNotActive(false);
            }
        }
    }

    /// <summary>
    /// Points past size are dropped silently. The first point only seeds the guide slots from
    /// startDir and draws nothing. Each later point enables the segment into it, sets its U to
    /// alternate 0 and 1 when reverse is set or to 0.5 otherwise, and turns the renderer on.
    /// </summary>
    public void Add(Vector3 v, Vector3 startDir, bool reverse)
    {
        if (m_last >= m_size)
        {
            return;
        }

        float height = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(v) + LineHeightOffset;
        m_positions[m_last + 1] = new Vector3(v.x, height, v.z);

        if (m_last == 0)
        {
            // Guide slot before the first point; the slot after the point is overwritten by the
            // next Add.
            m_positions[0] = v - startDir;
            m_positions[2] = m_positions[1] + startDir;
            CalculateTangent(0);
        }

        Vector3 offset = Vector3.zero;
        if (m_last > 0)
        {
            // The newest step is repeated past the new point as a guide slot, so the last tangent
            // follows that step.
            offset = m_positions[m_last + 1] - m_positions[m_last];
            m_positions[m_last + 2] = m_positions[m_last + 1] + offset;
            EnableSeg(m_last - 1, true);
            if (reverse)
            {
                SetUVs(m_last, m_last % 2);
            }
            else
            {
                SetUVs(m_last, 0.5f);
            }
            m_meshRenderer.enabled = true;
        }

        // Runs at most four times, from slot m_last downward, so older points keep their shape.
        // Pair 0 is rebuilt afterwards because smoothing slot 1 moves the slots it reads.
        for (int i = m_last, j = 0; i > 0 && j < 4; i--, j++)
        {
            PerformSmoothing(i);
            CalculateTangent(i);
        }
        CalculateTangent(0);

        m_last++;

        UpdateMesh();

        if (m_endPoint != null)
        {
            m_endPoint.SetActiveIfNotActive(true);
            m_endPoint.transform.position = Last;
        }
    }

    /// <summary>
    /// Pulls the middle slot 35% toward the midpoint of its neighbours and pushes each neighbour
    /// 20% the other way. It then moves the neighbours along the line between them so they end
    /// exactly 4 units apart. Example: neighbours 6 apart give a factor of (4-6)*0.5/6 = -1/6, so
    /// each moves 1 unit inward. Coincident neighbours skip the spacing step.
    /// </summary>
    private void PerformSmoothing(int index1)
    {
        DebugUtils.Assert(index1 > 0 && index1 <= m_last, "PerformSmoothing");

        Vector3 ave = m_positions[index1 - 1] * 0.5f + m_positions[index1 + 1] * 0.5f;
        Vector3 smooth = ave - m_positions[index1];
        m_positions[index1 - 1] -= smooth * 0.2f;
        m_positions[index1] += smooth * 0.35f;
        m_positions[index1 + 1] -= smooth * 0.2f;

        Vector3 dist = m_positions[index1 + 1] - m_positions[index1 - 1];
        float magnitude = dist.magnitude;
        if (magnitude > 0)
        {
            const float idealDist = 4;
            float factor = (idealDist - magnitude) * 0.5f / magnitude;
            dist *= factor;
            m_positions[index1 - 1] -= dist;
            m_positions[index1 + 1] += dist;
        }
    }

    private void SetUVs(int index, float x)
    {
        m_uvs[index * 2].x = x;
        m_uvs[index * 2].y = 0;
        m_uvs[index * 2 + 1].x = x;
        m_uvs[index * 2 + 1].y = 1;
    }

    /// <summary>
    /// Uses the chord from the slot before the point to the slot after it.
    /// </summary>
    private void CalculateTangent(int index)
    {
        Vector3 dir = m_positions[index + 2] - m_positions[index];
        // Perpendicular to the chord in the XZ plane, so the ribbon's width ignores slope; the
        // vertex pair sits m_width to either side of the point.
        Vector3 tangent = new Vector3(dir.z, 0, -dir.x);
        tangent.Normalize();
        Vector3 normal = Vector3.Cross(dir.normalized, tangent);

        m_vertices[index * 2] = m_positions[index + 1] - m_width * tangent;
        m_vertices[index * 2 + 1] = m_positions[index + 1] + m_width * tangent;
        m_normals[index * 2] = normal;
        m_normals[index * 2 + 1] = normal;
    }

    public void UpdateMesh()
    {
        // Mesh setters copy the arrays, so in-place edits show only after this reassignment;
        // bounds are recomputed so culling follows the moved points.
        m_mesh.vertices = m_vertices;
        m_mesh.normals = m_normals;
        m_mesh.uv = m_uvs;
        m_mesh.triangles = m_tris;
        m_mesh.RecalculateBounds();
    }
}
