using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Draws the ranges of all units as one combined mesh. Each range owns 360 vertices, which are 90
/// quads of four vertices each. The ranges are stored in creation order, and a range's index in
/// m_ranges sets where its quads sit in the mesh.
/// </summary>
public class CombatUnitRange : MonoBehaviour
{
    [SerializeField]
    private Material m_materialFriendly;

    [SerializeField]
    private Material m_materialEnemy;

    [SerializeField]
    private Material m_materialOutOfRange;

    // Source data
    private const int NumDashes = 180;

    private MeshFilter m_meshFilter;
    private Mesh m_mesh;
    private MeshRenderer m_meshRenderer;
    /// <summary>
    /// Half the band width: the outer edge sits at radius + width and the inner edge at radius -
    /// width.
    /// </summary>
    private const float LineWidth = 0.5f;
    private Vector2[] m_sourcePoints;
    private const float HeightOffset = 0.75f;

    private bool m_initialized;
    /// <summary>
    /// Range count that the mesh buffers were last sized for. Draw compares it with m_ranges.Count
    /// to detect ranges added through CreateRange.
    /// </summary>
    private int m_numInitializedRanges;

    /// <summary>
    /// Round-robin index of the range that gets a full CreateMesh rebuild this frame. This lets
    /// overlap hiding be refreshed for one range per frame even when nothing changes.
    /// </summary>
    private int m_phase;

    public class UnitRange
    {
        public Vector3 position;
        public float radius;
        public float radiusSqr;
        public bool selected;
        public bool enabled;
        /// <summary>
        /// Rebuilt by every Draw call. It holds the other ranges whose XZ centre distance is less
        /// than the sum of both radii.
        /// </summary>
        public List<UnitRange> overlapping;
        /// <summary>
        /// Centre and radius that the range's current vertices were built from. UpdateMesh offsets
        /// or scales the vertices from this baseline.
        /// </summary>
        public Vector3 prevPosition;
        public float prevRadius;
        public bool forceUpdate;
        public float flashFactor;
    }

    private List<UnitRange> m_ranges = new List<UnitRange>();

    protected void Start()
    {
        DebugUtils.Assert(m_materialFriendly != null, "m_materialFriendly");
        DebugUtils.Assert(m_materialEnemy != null, "m_materialEnemy");
        DebugUtils.Assert(m_materialOutOfRange != null, "m_materialOutOfRange");

        // Unit circle in XZ with x = sin and z = cos, so point 0 lies on +z. Example: i = 45 gives
        // theta = pi/2 and the point (1, 0).
        m_sourcePoints = new Vector2[NumDashes];
        for (int i = 0; i < NumDashes; ++i)
        {
            float theta = ((float)i / NumDashes) * 2 * Mathf.PI;
            m_sourcePoints[i] = new Vector2(Mathf.Sin(theta), Mathf.Cos(theta));
        }

        m_meshRenderer = GetComponent<MeshRenderer>();
    }

    public UnitRange CreateRange()
    {
        UnitRange newRange = new UnitRange();
        // The range is registered immediately. The next Draw sees the new count and resizes the
        // mesh in Initialize.
        newRange.overlapping = new List<UnitRange>();
        m_ranges.Add(newRange);
        return newRange;
    }

    public void UpdateRange(UnitRange range, Vector3 position, float radius, bool selected, bool enabled, float flashFactor)
    {
        // A full rebuild is requested when a range becomes enabled or its selection changes. The
        // flag lasts only until the next UpdateRange call resets it.
        if ((!range.enabled && enabled) || (range.selected != selected))
        {
            range.forceUpdate = true;
        }
        else
        {
            range.forceUpdate = false;
        }

        range.position = position;
        range.radius = radius;
        range.radiusSqr = radius * radius;
        range.selected = selected;
        range.enabled = enabled;
        range.flashFactor = flashFactor;
    }

    //-----------------------------------------------------------------------
    public bool Draw(bool enemy)
    {
        bool initializedMesh = false;
        bool anyFlashing = false;
        bool anyEnabled = false;

        // Returns whether anything was drawn. With no ranges or no enabled range, the renderer is
        // hidden and the mesh is left untouched.
        if (m_ranges.Count == 0)
        {
            m_meshRenderer.enabled = false;
            return false;
        }
        m_meshRenderer.enabled = true;

        if (!m_initialized || m_numInitializedRanges != m_ranges.Count)
        {
            Initialize();
            initializedMesh = true;
        }

        // Overlap detection compares every pair of ranges, O(n²), on the XZ plane. The same loop
        // notes whether any range is enabled and whether any selected range is flashing.
        foreach (UnitRange nr1 in m_ranges)
        {
            nr1.overlapping.Clear();
            foreach (UnitRange nr2 in m_ranges)
            {
                if (nr1 != nr2 && nr1.position.XZDistance(nr2.position) < nr1.radius + nr2.radius)
                {
                    nr1.overlapping.Add(nr2);
                }
            }

            // A selected range flashing above 0.01 switches the friendly material and forces full
            // rebuilds. It also hides every unselected range (see CreateMesh).
            if (nr1.flashFactor > 0.01f && nr1.selected)
            {
                anyFlashing = true;
            }
            if (nr1.enabled)
            {
                anyEnabled = true;
            }
        }

        if (!anyEnabled)
        {
            m_meshRenderer.enabled = false;
            return false;
        }

        // Change material for the unit
        if (enemy)
        {
            GetComponent<Renderer>().material = m_materialEnemy;
        }
        else
        {
            GetComponent<Renderer>().material = anyFlashing ? m_materialOutOfRange : m_materialFriendly;
        }

        // Copies of the vertex and UV arrays are edited and then written back as a whole. Bounds
        // are recalculated afterwards because vertices move.
        Vector3[] vertices = m_mesh.vertices;
        Vector2[] uvs = m_mesh.uv;

        for (int i = 0; i < m_ranges.Count; ++i)
        {
            // A full rebuild applies overlap hiding, visibility and UVs. The cheaper UpdateMesh
            // only shifts or scales the existing vertices of enabled ranges.
            if (initializedMesh || anyFlashing || m_ranges[i].forceUpdate || i == m_phase)
            {
                CreateMesh(i, m_ranges[i], anyFlashing, ref vertices, ref uvs);
            }
            else if (m_ranges[i].enabled)
            {
                UpdateMesh(i, m_ranges[i], ref vertices, ref uvs);
            }
        }

        // Assign the changes
        m_mesh.vertices = vertices;
        m_mesh.uv = uvs;
        m_mesh.RecalculateBounds();

        // Ranges.Count is non-zero here because of the early return above, so the modulo is well
        // defined.
        m_phase = (m_phase + 1) % m_ranges.Count;

        return true;
    }

    //-----------------------------------------------------------------------
    protected void CreateMesh(int start, UnitRange nr, bool anyFlashing, ref Vector3[] vertices, ref Vector2[] uvs)
    {
        Vector3 p1p = Vector3.zero;
        Vector3 p1m = Vector3.zero;
        Vector3 p2p = Vector3.zero;
        Vector3 p2m = Vector3.zero;

        CombatTerrainRaycast stc = SingletonMono<CombatTerrainRaycast>.Instance;
        int baseVertIdx = start * NumDashes * 2;
        // Example: flashFactor 0.8 on a selected range while flashing gives max(0.5, 0.8) = 0.8.
        // With flashFactor 0.3 the result is 0.3, so the 0.5 minimum wins.
        float width = Mathf.Max(LineWidth, LineWidth * (anyFlashing && nr.selected ? 2f * nr.flashFactor : 1));

        for (int j = 0; j < NumDashes; j += 2)
        {
            p1p.x = nr.position.x + m_sourcePoints[j].x * (nr.radius + width);
            p1p.z = nr.position.z + m_sourcePoints[j].y * (nr.radius + width);

            p1m.x = nr.position.x + m_sourcePoints[j].x * (nr.radius - width);
            p1m.z = nr.position.z + m_sourcePoints[j].y * (nr.radius - width);

            // A selected range joins point j to j + 2, wrapping 178 back to 0, which closes the
            // ring. Otherwise it joins j to j + 1, leaving a gap before the next quad, so the ring
            // is dashed.
            int j2 = nr.selected ? ((j == 178) ? 0 : j + 2) : j + 1;

            p2p.x = nr.position.x + m_sourcePoints[j2].x * (nr.radius + width);
            p2p.z = nr.position.z + m_sourcePoints[j2].y * (nr.radius + width);

            p2m.x = nr.position.x + m_sourcePoints[j2].x * (nr.radius - width);
            p2m.z = nr.position.z + m_sourcePoints[j2].y * (nr.radius - width);

            Vector2 diff = new Vector2();
            float flash = 0f;
            bool visible = nr.enabled && (!anyFlashing || nr.selected);
            if (visible)
            {
                if (nr.selected)
                {
                    flash = 0.5f;
                }
                else
                {
                    // For unselected ranges, a dash is hidden when its outer start point lies
                    // strictly inside any enabled overlapping circle. This removes the shared
                    // interior of overlapping ranges.
                    for (int i = 0; i < nr.overlapping.Count; ++i)
                    {
                        UnitRange nr2 = nr.overlapping[i];
                        if (nr2.enabled)
                        {
                            diff.x = p1p.x - nr2.position.x;
                            diff.y = p1p.z - nr2.position.z;
                            if (diff.sqrMagnitude < nr2.radiusSqr)
                            {
                                visible = false;
                                break;
                            }
                        }
                    }
                }
            }

            // The quad index is j / 2, so the first vertex is at j * 2 + base. Example: j = 4 in
            // range 1 gives 8 + 360 = 368.
            int vertIdx = (j * 2) + baseVertIdx;
            if (visible)
            {
                // Height is sampled at each outer vertex and copied to its inner partner, so each
                // edge across the band is level.
                p1p.y = stc.GetHeight(p1p) + HeightOffset;
                p1m.y = p1p.y;
                p2p.y = stc.GetHeight(p2p) + HeightOffset;
                p2m.y = p2p.y;
                vertices[vertIdx] = p1p;
                vertices[vertIdx + 1] = p1m;
                vertices[vertIdx + 2] = p2p;
                vertices[vertIdx + 3] = p2m;
            }
            else
            {
                // Hidden quads are flattened to y = 0. Swapping each outer/inner pair reverses the
                // winding of their triangles compared with the visible case.
                p1p.y = p1m.y = p2p.y = p2m.y = 0;
                vertices[vertIdx] = p1m;
                vertices[vertIdx + 1] = p1p;
                vertices[vertIdx + 2] = p2m;
                vertices[vertIdx + 3] = p2p;
            }

            // U runs 0 to 1 along the dash. V runs from flash at the outer edge to flash + 0.5 at
            // the inner edge, so selected ranges use the upper half of the texture (0.5–1) and
            // others the lower half.
            uvs[vertIdx].x = uvs[vertIdx + 1].x = 0;
            uvs[vertIdx + 2].x = uvs[vertIdx + 3].x = 1;
            uvs[vertIdx].y = uvs[vertIdx + 2].y = flash;
            uvs[vertIdx + 1].y = uvs[vertIdx + 3].y = flash + 0.5f;
        }

        // Records the baseline that later UpdateMesh calls offset from.
        nr.prevPosition = nr.position;
        nr.prevRadius = nr.radius;
    }

    //-----------------------------------------------------------------------
    protected void UpdateMesh(int start, UnitRange nr, ref Vector3[] vertices, ref Vector2[] uvs)
    {
        CombatTerrainRaycast stc = SingletonMono<CombatTerrainRaycast>.Instance;

        // Only the x0z offset is added, so heights come from fresh terrain samples and not from
        // the move.
        Vector3 diff = (nr.position - nr.prevPosition).x0z();
        float radiusRatio = nr.radius / nr.prevRadius;
        if (Mathf.Abs(diff.x) > 0.001f || Mathf.Abs(diff.z) > 0.001f)
        {
            int baseVertIdx = start * NumDashes * 2;
            if (Mathf.Abs(nr.prevRadius - nr.radius) < 0.01f)
            {
                // Just a move
                for (int j = 0; j < NumDashes; j += 2)
                {
                    int vertIdx = (j * 2) + baseVertIdx;

                    float y;
                    vertices[vertIdx] += diff;
                    // As in CreateMesh, the outer vertex's sampled height is reused for its inner
                    // partner.
                    vertices[vertIdx].y = y = stc.GetHeight(vertices[vertIdx]) + HeightOffset;
                    vertices[vertIdx + 1] += diff;
                    vertices[vertIdx + 1].y = y;
                    vertices[vertIdx + 2] += diff;
                    vertices[vertIdx + 2].y = y = stc.GetHeight(vertices[vertIdx + 2]) + HeightOffset;
                    vertices[vertIdx + 3] += diff;
                    vertices[vertIdx + 3].y = y;
                }
            }
            else
            {
                // Move+resize. Can't do buckley's, sigh.
                for (int j = 0; j < NumDashes; j += 2)
                {
                    int vertIdx = (j * 2) + baseVertIdx;

                    // Each vertex's offset from the old centre is scaled by radiusRatio. The band
                    // width scales with it, e.g. radius 10 → 12 turns a ±0.5 band into ±0.6.
                    vertices[vertIdx] = (vertices[vertIdx] - nr.prevPosition) * radiusRatio + nr.position;
                    vertices[vertIdx].y = stc.GetHeight(vertices[vertIdx]) + HeightOffset;
                    vertices[vertIdx + 1] = (vertices[vertIdx + 1] - nr.prevPosition) * radiusRatio + nr.position;
                    vertices[vertIdx + 1].y = stc.GetHeight(vertices[vertIdx + 1]) + HeightOffset;
                    vertices[vertIdx + 2] = (vertices[vertIdx + 2] - nr.prevPosition) * radiusRatio + nr.position;
                    vertices[vertIdx + 2].y = stc.GetHeight(vertices[vertIdx + 2]) + HeightOffset;
                    vertices[vertIdx + 3] = (vertices[vertIdx + 3] - nr.prevPosition) * radiusRatio + nr.position;
                    vertices[vertIdx + 3].y = stc.GetHeight(vertices[vertIdx + 3]) + HeightOffset;
                }
                nr.prevRadius = nr.radius;
            }
            nr.prevPosition = nr.position;
        }
    }

    //-----------------------------------------------------------------------
    protected void Initialize()
    {
        // The mesh and MeshFilter are set up only once. Later calls only reallocate the buffers
        // for the current range count.
        if (!m_initialized)
        {
            m_mesh = new Mesh();
            m_meshFilter = GetComponent<MeshFilter>();
            m_meshFilter.mesh = m_mesh;
        }

        Vector3[] vertices, normals;
        Vector2[] uvs;
        int[] triangles;

        int numVertices = NumDashes * 2 * m_ranges.Count;
        vertices = new Vector3[numVertices];
        normals = new Vector3[numVertices];
        uvs = new Vector2[numVertices];
        for (int i = 0; i < numVertices; ++i)
        {
            vertices[i] = Vector3.zero;
            normals[i] = Vector3.up;
            uvs[i] = Vector2.zero;
        }

        // Each range has 90 quads × 6 indices, which equals NumDashes × 3.
        triangles = new int[NumDashes * 3 * m_ranges.Count];

        for (int i = 0; i < m_ranges.Count; ++i)
        {
            int baseIdx = 0;
            int baseTriIdx = i * NumDashes * 3;
            int baseVertIdx = i * NumDashes * 2;
            for (int j = 0; j < NumDashes; j += 2)
            {
                // Two triangles per quad: (v+2, v+1, v) and (v+3, v+1, v+2). Here v and v+2 are
                // the outer points and v+1 and v+3 the inner points of a visible dash.
                triangles[baseIdx * 6 + baseTriIdx] = baseVertIdx + j * 2 + 2;
                triangles[baseIdx * 6 + 1 + baseTriIdx] = baseVertIdx + j * 2 + 1;
                triangles[baseIdx * 6 + 2 + baseTriIdx] = baseVertIdx + j * 2;
                triangles[baseIdx * 6 + 3 + baseTriIdx] = baseVertIdx + j * 2 + 3;
                triangles[baseIdx * 6 + 4 + baseTriIdx] = baseVertIdx + j * 2 + 1;
                triangles[baseIdx * 6 + 5 + baseTriIdx] = baseVertIdx + j * 2 + 2;
                ++baseIdx;
            }
        }

        // All vertices start at the origin with up normals, so nothing shows until Draw runs
        // CreateMesh on every range.
        m_mesh.vertices = vertices;
        m_mesh.normals = normals;
        m_mesh.uv = uvs;
        m_mesh.triangles = triangles;

        m_initialized = true;
        m_numInitializedRanges = m_ranges.Count;
    }
}
