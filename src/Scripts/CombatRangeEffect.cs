/*
 * Draws a flat range indicator around a combat unit as a procedurally built mesh of 64 arcs, whose
 * shape depends on the type passed to Init: a filled disk, a dashed ring, or a visibility fan.
 * Init must run first, since it caches the MeshFilter, builds the mesh and assigns the material.
 * For the visibility type, UpdateRangeVisibility is called per update: UpdateRangeVisibile
 * raycasts outward at every arc angle to find where obstacles cut the range,
 * UpdateRangeVisibileMesh moves the fan's rim vertices to those points, and a three-phase tint
 * state machine flashes the color while an enemy is visible.
 */
using UnityEngine;

public partial class CombatRangeEffect : MonoBehaviour
{
    /// <summary>
    /// Angular resolution shared by every mesh and by the visibility raycasts: 64 arcs put
    /// neighbouring angles 2π/64 (5.625°) apart.
    /// </summary>
    private const int NumArcs = 64;
    /// <summary>
    /// Distance the visibility mesh is moved from the host unit toward the camera.
    /// </summary>
    private const float RangeHeight = 10f;
    /// <summary>
    /// Visibility edges are refined in 30ths of an arc, so up to 29 extra raycasts are cast
    /// wherever visibility changes between two neighbouring arcs.
    /// </summary>
    private const int NumSmoothSteps = 30;

    /// <summary>
    /// Below this maximum radius the visibility effect is not updated and SetMeshRenderer keeps its
    /// renderer off.
    /// </summary>
    private const float m_disabledRadius = 0.1f;

    [SerializeField]
    private Material[] m_materials;

    private bool m_initialized;

    private float m_fadeStart = 60f;
    private float m_fadeAlphaStart = 1f;
    private float m_killSize = 100f;
    /// <summary>
    /// Starts as Invalid so the first Init always builds a mesh; later Init calls with the same
    /// type keep the existing mesh.
    /// </summary>
    private RangeEffectType m_type = RangeEffectType.Invalid;
    /// <summary>
    /// Raycast length for the visibility fan; rim UVs divide by it, and the disabled-radius check
    /// keeps it at 0.1 or more whenever visibility is updated.
    /// </summary>
    private float m_radiusMax = 1f;
    private MeshFilter m_meshFilter;

    /// <summary>
    /// Per-arc visible distance and the matching horizontal offset from the ray origin, filled by
    /// UpdateRangeVisibile and read by UpdateRangeVisibileMesh.
    /// </summary>
    private float[] m_rvArcs = new float[NumArcs];
    private Vector3[] m_rvArcsPos = new Vector3[NumArcs];
    /// <summary>
    /// Last tint written through SetColorTint or SetColorTintAlpha; applied to the shader property
    /// named by m_colorName.
    /// </summary>
    private Color m_tint;
    private string m_colorName;
    private bool m_enemyVisible;
    /// <summary>
    /// When false, the terrain layer is left out of the visibility raycast mask, so only bunkers,
    /// terrain structures, terrain edges and breakable structures block the view.
    /// </summary>
    private static TweakableBool sm_TerrainAffectsVisibilty = new TweakableBool("AI.Terrain Affects Visibility", true);
    private float m_speed = 1f;

    /// <summary>
    /// Layer indices cached by CreateRangeVisibility and combined into a raycast mask in
    /// RangeGetDistance.
    /// </summary>
    private int m_terrainLayer;
    private int m_vehicleLayer;
    private int m_bunkerLayer;
    private int m_terrainStructureLayer;
    private int m_terrainEdgeLayer;
    private int m_breakableStructureLayer;

    private Color m_tintStart;
    private Color m_tintEnd;
    /// <summary>
    /// Flash state: 0 waits with the normal color, 1 fades to the high color and holds it while an
    /// enemy is visible, 2 fades back; m_tintStartTime marks when phases 1 and 2 began.
    /// </summary>
    private int m_tintPhase;
    private float m_tintStartTime;
    /// <summary>
    /// True while the no-weapon material is on the renderer, so materials are swapped only when the
    /// host gains or loses its primary weapon.
    /// </summary>
    private bool m_noWeaponMaterial;

    private CombatUnit m_hostUnit;
    private Transform m_parent;

    public float FadeStart
    {
        get { return m_fadeStart; }
        set { m_fadeStart = value; }
    }

    public float FadeAlphaStart
    {
        get { return m_fadeAlphaStart; }
        set { m_fadeAlphaStart = value; }
    }

    public float KillSize
    {
        get { return m_killSize; }
        set { m_killSize = value; }
    }

    public float RadiusMax
    {
        set { m_radiusMax = value; }
    }

    public bool EnemyVisible
    {
        set { m_enemyVisible = value; }
    }

    public float Speed
    {
        get { return m_speed; }
        set { m_speed = value; }
    }

    public Transform Parent
    {
        get { return m_parent; }
        set { m_parent = value; }
    }


    /// <summary>
    /// Builds a filled disk of radius 1 as a triangle fan: vertex 0 is the center, vertices 1 to 64
    /// lie on the rim, and vertex 65 repeats vertex 1 so the 64th triangle (0, 64, 65) closes the
    /// circle.
    /// </summary>
    protected void CreateDisk()
    {
        var arcs = new Vector3[NumArcs];
        var mesh = new Mesh();
        const int num = NumArcs + 2;

        m_meshFilter.mesh = mesh;

        // set up vertex array
        var verts = new Vector3[num];
        var normals = new Vector3[num];
        var uvs = new Vector2[num];
        for (int i = 0; i < num; i++)
        {
            verts[i] = Vector3.zero;
            normals[i] = Vector3.up;
            uvs[i] = Vector2.zero;
        }

        // set up triangle array -- fan
        const int NumTris = NumArcs * 1;
        var tris = new int[NumTris * 3];
        for (int i = 1; i < NumTris + 1; i++)
        {
            tris[(i - 1) * 3] = 0;
            tris[(i - 1) * 3 + 1] = i;
            tris[(i - 1) * 3 + 2] = i + 1;
        }

        // Vertices are assigned before triangles because Unity rejects triangle indices beyond the
        // current vertex count; the zeroed arrays reserve all 66 vertices, and the real positions
        // are written afterwards.
        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.normals = normals;
        mesh.triangles = tris;

        for (int i = 0; i < NumArcs; i++)
        {
            var angle = i / (float) NumArcs * 2f * Mathf.PI;
            arcs[i] = new Vector3(Mathf.Sin(angle) * 1, 0f, Mathf.Cos(angle) * 1);

            if (i == 0)
            {
                arcs[NumArcs - 1] = arcs[0];
            }
        }

        verts[0] = Vector3.zero;
        uvs[0] = Vector2.zero;
        // U is 0 at the center and 1 on the rim, so the material can shade by radius.
        for (int i = 0; i < NumArcs; i++)
        {
            verts[i + 1] = arcs[i];
            uvs[i + 1] = new Vector2(1, 0);

            if (i == 0)
            {
                // add extra verts for wrap around
                verts[NumArcs + 1] = verts[1];
                uvs[NumArcs + 1] = uvs[1];
            }
        }

        mesh.uv = uvs;
        mesh.vertices = verts;
        mesh.RecalculateBounds();

        // Captures the renderer's current material color as the tint later returned by
        // GetColorTint.
        m_tint = GetComponent<Renderer>().material.GetColor("_Color");
    }

    /// <summary>
    /// Builds a dashed ring: even vertices sit on radius 1 and odd ones on radius 0.95, one pair
    /// per arc angle.
    /// </summary>
    protected void CreateRangeLine()
    {
        var mesh = new Mesh();
        const int num = NumArcs * 2;

        m_meshFilter.mesh = mesh;

        // set up vertex array

        var verts = new Vector3[num];
        var normals = new Vector3[num];
        var uvs = new Vector2[num];
        for (int k = 0; k < num; k++)
        {
            verts[k] = Vector3.zero;
            normals[k] = Vector3.up;
            uvs[k] = Vector2.zero;
        }

        // set up triangle array
        const int numTris = NumArcs;
        var tris = new int[numTris * 3];
        int t = 0, i = 0;
        // Each pass stitches arcs i and i+1 into one quad and then skips to i+2, giving 32 quads
        // with a gap after each; for i = 2 the triangles are (6, 5, 4) and (7, 5, 6), joining
        // vertices 4–5 of arc 2 with 6–7 of arc 3.
        while (i < NumArcs)
        {
            tris[t * 6] = i * 2 + 2;
            tris[t * 6 + 1] = i * 2 + 1;
            tris[t * 6 + 2] = i * 2;
            tris[t * 6 + 3] = i * 2 + 3;
            tris[t * 6 + 4] = i * 2 + 1;
            tris[t * 6 + 5] = i * 2 + 2;
            i += 2;
            t++;
        }

        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.normals = normals;
        mesh.triangles = tris;

        // Vertices for arcs

        for (int j = 0; j < NumArcs; j++)
        {
            var angle = j / (float) NumArcs * 2f * Mathf.PI;

            verts[j * 2] = new Vector3(Mathf.Sin(angle) * 1, 0f, Mathf.Cos(angle) * 1);
            verts[j * 2 + 1] = new Vector3(Mathf.Sin(angle) * 0.95f, 0f, Mathf.Cos(angle) * 0.95f);

            // U alternates 0 and 1 from one arc to the next, so it runs 0 to 1 across each dash,
            // while V is 0 on the outer edge and 1 on the inner.
            uvs[j * 2] = new Vector2(j % 2, 0);
            uvs[j * 2 + 1] = new Vector2(j % 2, 1);
        }

        mesh.uv = uvs;
        mesh.vertices = verts;
        mesh.RecalculateBounds();

        m_tint = GetComponent<Renderer>().material.GetColor("_Color");
    }

    /// <summary>
    /// Prepares the visibility type: caches the layers and flash colors, and allocates the same
    /// 66-vertex fan as CreateDisk but leaves every vertex at the origin, since
    /// UpdateRangeVisibileMesh supplies the rim on each update.
    /// </summary>
    protected void CreateRangeVisibility()
    {
        m_terrainLayer = LayerMask.NameToLayer(UIPaths.LayerTerrain);
        m_vehicleLayer = LayerMask.NameToLayer(UIPaths.LayerVehicle);
        m_bunkerLayer = LayerMask.NameToLayer(UIPaths.LayerBunker);
        m_terrainStructureLayer = LayerMask.NameToLayer(UIPaths.LayerTerrainStructure);
        m_terrainEdgeLayer = LayerMask.NameToLayer(UIPaths.LayerTerrainEdge);
        m_breakableStructureLayer = LayerMask.NameToLayer(UIPaths.LayerBreakableStructure);

        m_tintStart = SingletonMono<ColorManager>.Instance.RangeVisibilityStart;
        m_tintEnd = SingletonMono<ColorManager>.Instance.RangeVisibilityEnd;

        var mesh = new Mesh();
        const int num = NumArcs + 2;

        m_meshFilter.mesh = mesh;

        // set up vertex array
        var verts = new Vector3[num];
        var normals = new Vector3[num];
        var uvs = new Vector2[num];
        for (int i = 0; i < num; i++)
        {
            verts[i] = Vector3.zero;
            normals[i] = Vector3.up;
            uvs[i] = Vector2.zero;
        }

        // set up triangle array -- fan
        const int NumTris = NumArcs;
        var tris = new int[NumTris * 3];
        for (int i = 1; i < NumTris + 1; i++)
        {
            tris[(i - 1) * 3] = 0;
            tris[(i - 1) * 3 + 1] = i;
            tris[(i - 1) * 3 + 2] = i + 1;
        }

        mesh.vertices = verts;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.triangles = tris;
    }

    /// <summary>
    /// Can be called again to switch types; the mesh is rebuilt only when the type changes, but the
    /// material is reassigned on every call.
    /// </summary>
    public void Init(RangeEffectType type)
    {
        m_meshFilter = GetComponent<MeshFilter>();
        DebugUtils.Assert(m_meshFilter != null, "no mesh filter component");

        if (type != m_type)
        {
            m_type = type;

            switch (type)
            {
                case RangeEffectType.BlastWave:
                    CreateDisk();
                    m_colorName = "_TintColor";
                    break;

                case RangeEffectType.Range:
                    CreateDisk();
                    m_colorName = "_Color";
                    break;

                case RangeEffectType.RangeLine:
                    CreateRangeLine();
                    m_colorName = "_Color";
                    break;

                case RangeEffectType.RangeVisibility:
                    CreateRangeVisibility();
                    m_colorName = "_Color";
                    break;
            }
        }

        if (type == RangeEffectType.RangeVisibility)
        {
            // The visibility type loads its material by path and clears the no-weapon flag,
            // because this replaces any no-weapon material set earlier.
            GetComponent<Renderer>().material = (Material) Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + SingletonMono<CombatMain>.Instance.MainParameters.vehicleRangeMaterial, true);
            m_noWeaponMaterial = false;
        }
        else if ((int) type < m_materials.Length)
        {
            // Other types index m_materials by their enum value; a type beyond the array keeps
            // whatever material the renderer already had.
            GetComponent<Renderer>().material = m_materials[(int) type];
        }

        m_initialized = true;
    }

    public Color GetColorTint()
    {
        return m_tint;
    }

    public void SetColorTint(Color tint)
    {
        m_tint = tint;
        GetComponent<Renderer>().material.SetColor(m_colorName, m_tint);
    }

    /// <summary>
    /// Changes only the alpha of the stored tint, keeping the RGB from the last SetColorTint or
    /// from the color captured when the mesh was built.
    /// </summary>
    public void SetColorTintAlpha(float alpha)
    {
        m_tint.a = alpha;
        GetComponent<Renderer>().material.SetColor(m_colorName, m_tint);
    }

    /// <summary>
    /// Per-update driver for the visibility type: does nothing before Init or while the maximum
    /// radius is under the disabled threshold, otherwise recomputes the visible outline, rebuilds
    /// the fan, places the effect and advances the flash.
    /// </summary>
    public void UpdateRangeVisibility(CombatUnit hostUnit)
    {
        if (m_initialized == false || m_radiusMax < m_disabledRadius)
        {
            return;
        }

        m_hostUnit = hostUnit;

        UpdateRangeVisibile();
        UpdateRangeVisibileMesh();

        const float scale = 1f;

        // The mesh holds offsets relative to this transform with identity rotation and unit scale,
        // so the fan keeps its world size while its center is pushed 10 units from the unit toward
        // the camera.
        transform.position = hostUnit.transform.position + (Camera.main.transform.position - hostUnit.transform.position).normalized * RangeHeight;
        transform.localScale = new Vector3(scale, 1f, scale);
        transform.rotation = Quaternion.identity;

        // Measured before any phase change below, so a phase entered on this frame starts counting
        // from the next frame.
        float elapsedTime = Time.time - m_tintStartTime;

        Color startColor, endColor;



        // no weapon mounted special case
        if (m_hostUnit.PrimaryWeapon == null)
        {
            // Without a weapon both flash colors are the same day or night color, so the phase
            // machine still runs but the color does not visibly change.
            startColor = SingletonMono<CombatMain>.Instance.MainParameters.nightMap ? SingletonMono<ColorManager>.Instance.RangeVisibilityPrimaryNight : SingletonMono<ColorManager>.Instance.RangeVisibilityPrimaryDay;
            endColor = startColor;

            if (m_noWeaponMaterial == false)
            {
                // only change if not done already
                GetComponent<Renderer>().material = (Material) Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + UIPaths.MaterialVisibilityAreaNoWeapon, true);
                m_noWeaponMaterial = true;
            }
        }
        else
        {
            startColor = m_tintStart;
            endColor = m_tintEnd;

            if (m_noWeaponMaterial)
            {
                // only change if not done already
                GetComponent<Renderer>().material = (Material) Utilities.GetAsset(UIPaths.COMBAT_UI_MATERIALS + SingletonMono<CombatMain>.Instance.MainParameters.vehicleRangeMaterial, true);
                m_noWeaponMaterial = false;
            }
        }


        // Phase 1 fades start to end over 0.3 s using 3.3333333 × elapsed as the lerp factor, e.g.
        // 0.15 s gives 0.5, then holds the end color until no enemy is visible; phase 2 runs the
        // same fade backwards and returns to phase 0, which sets no color.
        switch (m_tintPhase)
        {
            // waiting to flash - normal color
            case 0:
                if (m_enemyVisible)
                {
                    m_tintPhase = 1;
                    m_tintStartTime = Time.time;
                }
                break;

            // flash high color for 0.3 seconds
            case 1:
                if (elapsedTime < 0.3f)
                {
                    GetComponent<Renderer>().material.SetColor("_Color", Color.Lerp(startColor, endColor, 3.3333333f * elapsedTime));
                }
                else
                {
                    if (!m_enemyVisible)
                    {
                        m_tintPhase = 2;
                        m_tintStartTime = Time.time;
                    }
                }
                break;

            // fade back for 0.3 seconds
            case 2:
                if (elapsedTime < 0.3f)
                {
                    GetComponent<Renderer>().material.SetColor("_Color", Color.Lerp(endColor, startColor, 3.3333333f * elapsedTime));
                }
                else
                {
                    m_tintPhase = 0;
                }
                break;
        }
    }

    /// <summary>
    /// Copies the mesh arrays, moves rim vertices 1–64 to the measured outline and repeats vertex 1
    /// at 65 to close the fan; U becomes the fraction of full range reached, e.g. a hit at 20 with
    /// m_radiusMax 50 gives 0.4.
    /// </summary>
    private void UpdateRangeVisibileMesh()
    {
        var mesh = m_meshFilter.mesh;
        var verts = mesh.vertices;
        var uvs = mesh.uv;

        verts[0] = Vector3.zero;
        uvs[0] = Vector2.zero;
        for (int i = 0; i < NumArcs; i++)
        {
            verts[i + 1] = m_rvArcsPos[i];
            uvs[i + 1] = new Vector2(m_rvArcs[i] / m_radiusMax, 0);

            if (i == 0)
            {
                // add extra verts for wrap around
                verts[NumArcs + 1] = verts[1];
                uvs[NumArcs + 1] = uvs[1];
            }
        }

        mesh.uv = uvs;
        mesh.vertices = verts;
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// For the visibility type the renderer stays off whenever the radius is below the disabled
    /// threshold, and hiding it resets the flash to phase 0 with the start color so the next
    /// showing begins unflashed.
    /// </summary>
    public void SetMeshRenderer(bool enabled)
    {
        if (m_type == RangeEffectType.RangeVisibility)
        {
            bool enable = enabled && m_radiusMax >= m_disabledRadius;
            GetComponent<MeshRenderer>().enabled = enable;

            if (!enable)
            {
                m_tintPhase = 0;
                GetComponent<Renderer>().material.SetColor("_Color", m_tintStart);
            }
        }
        else
        {
            GetComponent<MeshRenderer>().enabled = enabled;
        }
    }

    /// <summary>
    /// Casts one ray per arc angle from the host's position, and where visibility flips between two
    /// neighbouring arcs, sweeps sub-angles between them so the vertex lands on the obstacle's edge
    /// instead of a whole arc away.
    /// </summary>
    public void UpdateRangeVisibile()
    {
        Vector3 pos = m_hostUnit.transform.position;

        bool visible;

        bool sel;
        bool lastVisible = false;
        float lastArc = 0f;

        if (m_hostUnit.PrimaryWeapon != null && m_hostUnit.PrimaryWeapon.Muzzle != null)
        {
            // Rays start at muzzle height, taken from the muzzle's local Y above the unit's
            // position, or 5 units up when there is no weapon or muzzle.
            pos.y += m_hostUnit.PrimaryWeapon.Muzzle.localPosition.y;
        }
        else
        {
            pos.y += 5f;
        }

        for (int i = 0; i < NumArcs; i++)
        {
            float angle = i / (float) NumArcs * 2f * Mathf.PI;

            m_rvArcs[i] = RangeGetDistance(pos, angle, out visible, out m_rvArcsPos[i]);

            // smooth between the found boundaries for more accurate visibility
            if (i != 0)
            {
                if (visible != lastVisible)
                {
                    // Samples at fractions j/30 of the angle step, about 0.19° apart, from the
                    // previous arc toward this one.
                    for (int j = 1; j < NumSmoothSteps; j++)
                    {
                        Vector3 interpArcPos;
                        float interpArc = RangeGetDistance(pos, Mathf.Lerp(lastArc, angle, j / (float) NumSmoothSteps), out sel, out interpArcPos);

                        // Coming out of a blocked arc, keep adopting blocked samples and stop at
                        // the first clear one, so the vertex takes the last blocked direction;
                        // going into a blocked arc, adopt the first blocked sample and stop.
                        // Either way the vertex moves to that sub-angle and its offset points that
                        // way.
                        if (!lastVisible)
                        {
                            if (sel != lastVisible)
                            {
                                break;
                            }

                            m_rvArcs[i] = interpArc;
                            m_rvArcsPos[i] = interpArcPos;
                        }
                        else
                        {
                            if (!sel)
                            {
                                m_rvArcs[i] = interpArc;
                                m_rvArcsPos[i] = interpArcPos;
                                break;
                            }
                        }
                    }
                }
            }


            // The next comparison uses this arc's own angle and raycast result, not any refined
            // sample.
            lastArc = angle;
            lastVisible = visible;

            if (i == 0)
            {
                // wrap around
                m_rvArcs[NumArcs - 1] = m_rvArcs[0];
                m_rvArcsPos[NumArcs - 1] = m_rvArcsPos[0];
            }
        }
    }

    /// <summary>
    /// Raycasts horizontally from pos in the direction (sin, 0, cos) of angle, so angle 0 points
    /// along +Z; returns m_radiusMax and sets visible when nothing on the mask is hit within that
    /// length, otherwise the hit distance, with arcPos the offset from pos to that point.
    /// </summary>
    private float RangeGetDistance(Vector3 pos, float angle, out bool visible, out Vector3 arcPos)
    {
        Vector3 dir = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
        int mask = 1 << m_bunkerLayer | 1 << m_terrainStructureLayer | 1 << m_terrainEdgeLayer | 1 << m_breakableStructureLayer;
        if (sm_TerrainAffectsVisibilty.Value)
            mask |= 1 << m_terrainLayer;
        RaycastHit hit;
        visible = !Physics.Raycast(pos, dir, out hit, m_radiusMax, mask);
        float dist = visible ? m_radiusMax : hit.distance;
        arcPos = dir * dist;
        return dist;
    }
}
