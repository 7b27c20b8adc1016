/*
 * Animates a dashed line from a host unit to its target and a spinning reticle over the target,
 * then fades both out and hands the object back to a pool. Update does nothing until Init has run
 * after the object is taken from the pool. Each frame it grows the line toward the current
 * host-target distance, shrinks the reticle once the line is long enough, starts a delayed fade
 * after the reticle reaches its minimum, and rebuilds the dash mesh through DrawLine. When alpha
 * drops below zero, the object stops updating and releases itself under the pool ID given to Init.
 */
using UnityEngine;

public class CombatTargetLine : MonoBehaviour
{
    private const float LineHeightOffset = 0.75f;
    private const float LineDrawSpeed = 65f;
    private const float LineDashLength = 2f;
    private const float LineSpaceLength = 0.6f;
    private const float LineDashWidth = .7f;

    private const float ReticleHeightOffset = 4f;
    private const float StartReticlePerc = 60f;
    private const float ReticleDrawSpeed = 20f;
    private const float ReticleMaxSize = 45f; //MaxStart = 45 MinEnd = 25
    private const float ReticleMinSize = 25f;
    private const float ReticleRotation = 120f;

    private const float FadeOutDelay = 0.5f;
    private const float FadeSpeed = 2.5f;
    /// <summary>
    /// Caps the dashes built into one mesh.
    /// </summary>
    private const int MaxDashes = 256;

    [SerializeField]
    private GameObject m_reticle;

    /// <summary>
    /// Gates Update; it is cleared on release, so a pooled instance stays idle until its next Init.
    /// </summary>
    private bool m_initialized;
    /// <summary>
    /// Makes the fade three times faster.
    /// </summary>
    private bool m_suddenDeath;

    private CombatUnit m_host;
    private CombatUnit m_target;

    private int m_poolID;
    private bool m_immediate;

    private bool m_drawLine;
    /// <summary>
    /// Current drawn length in world units from the host.
    /// </summary>
    private float m_lineLength;
    private bool m_lineMaxLength;
    private bool m_drawReticle;
    private float m_reticleSize;
    private bool m_fadeOut;
    private float m_fadeAlpha;

    private Mesh m_lineMesh;
    private MeshFilter m_lineMeshFilter;
    private MeshRenderer m_meshRenderer;

    private Color m_color;

    protected void Awake()
    {
        DebugUtils.Assert(m_reticle != null, "m_reticle");

        m_lineMesh = new Mesh();
        m_lineMeshFilter = GetComponent<MeshFilter>();
        m_lineMeshFilter.mesh = m_lineMesh;
        m_meshRenderer = GetComponent<MeshRenderer>();

        m_reticle.SetActive(false);
    }

    /// <summary>
    /// Resets every animation field, so a reused pooled object starts with a zero-length line and a
    /// full-size reticle; alpha starts at the colour's own alpha.
    /// </summary>
    public void Init(CombatUnit host, CombatUnit target, int poolID, bool immediate, Color color)
    {
        this.m_host = host;
        this.m_target = target;
        this.m_poolID = poolID;
        this.m_immediate = immediate;
        this.m_color = color;

        m_suddenDeath = false;

        m_drawLine = true;
        m_lineLength = 0;
        m_lineMaxLength = false;
        m_drawReticle = false;
        m_reticleSize = ReticleMaxSize;
        m_fadeOut = false;
        m_fadeAlpha = color.a;

        m_initialized = true;
    }

    protected void Update()
    {
        if (!m_initialized)
        {
            return;
        }

        // A killed target only speeds up a fade; it doesn't start one.
        if (m_target.UnState == CombatUnit.UnitState.Killed)
        {
            m_suddenDeath = true;
        }

        // Full 3D distance, used as the length the line grows to; DrawLine counts dashes on the XZ
        // distance instead.
        float hostDist = Vector3.Distance(m_host.transform.position, m_target.transform.position);

        if (m_drawLine)
        {
            if (hostDist < 0)
            {
                m_drawLine = false;
                m_lineMaxLength = true;
            }
            else if (m_lineMaxLength)
            {
                m_lineLength = hostDist;
            }
            else
            {
                // 65 units per second, or 195 when immediate, so a 130-unit gap takes 2 seconds
                // normally; after reaching the gap, the line tracks it as the units move.
                m_lineLength += LineDrawSpeed * Time.deltaTime * (m_immediate ? 3 : 1);
                if (m_lineLength >= hostDist)
                {
                    m_lineLength = hostDist;
                    m_lineMaxLength = true;
                }
            }
        }

        // The reticle starts when the line reaches full length, when line length over the gap
        // exceeds 0.6, or at once when immediate.
        if (m_lineMaxLength || (m_lineLength / hostDist > LineSpaceLength) || m_immediate)
        {
            m_drawReticle = true;
            if (m_reticleSize != ReticleMinSize)
            {
                // Shrinks at 20 units per second, so going from 45 to 25 takes about one second.
                m_reticleSize -= ReticleDrawSpeed * Time.deltaTime;
            }
            // After clamping, the size equals the minimum, so neither branch runs again and the
            // fade is scheduled once.
            if (m_reticleSize < ReticleMinSize)
            {
                m_reticleSize = ReticleMinSize;
                Invoke("StartFadeOut", FadeOutDelay);
            }
        }

        if (m_fadeOut)
        {
            // At 2.5 per second, an alpha of 1 fades in 0.4 s, or in about 0.13 s after a sudden
            // death.
            m_fadeAlpha -= FadeSpeed * Time.deltaTime * (m_suddenDeath ? 3 : 1);
            if (m_fadeAlpha < 0)
            {
                m_fadeAlpha = 0;
                // Cleared before release so the pooled instance stops updating at once.
                m_initialized = false;

                m_drawLine = false;
                m_drawReticle = false;
                m_reticle.SetActive(false);

                SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(m_poolID, gameObject);
            }
        }

        //draw
        if (m_drawLine)
        {
            // The end lies m_lineLength along the host-to-target direction.
            DrawLine(m_host.transform.position, (m_target.transform.position - m_host.transform.position).normalized * m_lineLength + m_host.transform.position, m_host.Enemy, m_fadeAlpha);
        }

        m_reticle.SetActive(m_drawReticle);
        if (m_drawReticle)
        {
            // Placed 4 units from the target toward the camera, between the camera and the target.
            m_reticle.transform.position = (Camera.main.transform.position - m_target.transform.position).normalized * ReticleHeightOffset + m_target.transform.position;
            m_reticle.transform.localScale = new Vector3(m_reticleSize, 1, m_reticleSize);

            // Spins at 120 degrees per second around its local Y axis.
            m_reticle.transform.Rotate(new Vector3(0,ReticleRotation*Time.deltaTime,0));

            m_reticle.GetComponent<Renderer>().material.SetColor("_Color", new Color(m_color.r, m_color.g, m_color.b, m_fadeAlpha));
        }
    }

    /// <summary>
    /// Starts the fast fade at once, skipping any remaining growth and reticle delay.
    /// </summary>
    public void SuddenDeath()
    {
        m_suddenDeath = true;
        m_fadeOut = true;
    }

    /// <summary>
    /// Called by name through Invoke, so renaming it silently breaks the delayed fade.
    /// </summary>
    protected void StartFadeOut()
    {
        m_fadeOut = true;
    }
    
    /// <summary>
    /// Rebuilds the whole mesh on each call. Dashes are 2 long with 0.6 gaps, so the count is the
    /// XZ distance over 2.6, truncated and capped at 256; 10 units gives 3 dashes. With no whole
    /// dash, the renderer is hidden instead.
    /// </summary>
    protected void DrawLine(Vector3 start, Vector3 end, bool enemy, float fadeAlpha)
    {
        // Clearing first keeps the old triangle list from referring past the end of a shorter new
        // vertex array.
        m_lineMesh.Clear();

        Vector3[] vertices;
        Vector3[] normals;
        Vector2[] uvs;
        int[] tris;
        int numDashes = (int)(start.XZDistance(end) / (LineDashLength + LineSpaceLength));
        numDashes = Mathf.Min(numDashes, MaxDashes);
        if (numDashes == 0)
        {
            m_meshRenderer.enabled = false;
            return;
        }
        m_meshRenderer.enabled = true;
        int verts = numDashes * 4;
        vertices = new Vector3[verts];
        normals = new Vector3[verts];
        uvs = new Vector2[verts];
        for (int i = 0; i < verts; i++)
        {
            normals[i] = Vector3.up;
        }
        tris = new int[numDashes * 6];

        for (int i = 0; i < numDashes; i++)
        {
            // Dash i is a quad of vertices 4i to 4i+3, split into two triangles.
            tris[i * 6] = i * 4 + 2;
            tris[i * 6 + 1] = i * 4 + 1;
            tris[i * 6 + 2] = i * 4;
            tris[i * 6 + 3] = i * 4 + 3;
            tris[i * 6 + 4] = i * 4 + 1;
            tris[i * 6 + 5] = i * 4 + 2;
        }

        Vector3 tangent;
        Vector3 upperLeft;
        Vector3 upperRight;
        Vector3 lowerLeft;
        Vector3 lowerRight;

        CombatTerrainRaycast raycast = SingletonMono<CombatTerrainRaycast>.Instance;
        Vector3 startToEnd = (end - start);
        Vector3 startToEndNorm = startToEnd.normalized;

        for (int i = 0; i < numDashes; i++)
        {
            // Horizontal perpendicular to the line, scaled to 0.7 each side, so every dash is 1.4
            // wide.
            Vector3 rotatedTangent = new Vector3(-startToEnd.z, 0, startToEnd.x);
            tangent = rotatedTangent.normalized * LineDashWidth;
            Vector3 currentDashStart = start + startToEndNorm * i * (LineDashLength + LineSpaceLength);
            upperLeft = currentDashStart + tangent;
            lowerLeft = currentDashStart - tangent;
            upperRight = upperLeft + startToEndNorm * LineDashLength;
            lowerRight = lowerLeft + startToEndNorm * LineDashLength;

            int index = i * 4;
            // All four corners take the terrain height sampled at one corner, so each dash stays
            // flat even on a slope.
            upperLeft.y = lowerLeft.y = upperRight.y = lowerRight.y = raycast.GetHeight(upperLeft) + LineHeightOffset;
            vertices[index] = upperLeft;
            vertices[index + 1] = lowerLeft;
            vertices[index + 2] = upperRight;
            vertices[index + 3] = lowerRight;

            // U runs 0 to 1 along each dash and V 0 to 1 across it.
            uvs[index].x = 0;
            uvs[index + 1].x = 0;
            uvs[index + 2].x = 1;
            uvs[index + 3].x = 1;
            uvs[index].y = 0;
            uvs[index + 1].y = 1;
            uvs[index + 2].y = 0;
            uvs[index + 3].y = 1;
        }

        m_lineMesh.vertices = vertices;
        m_lineMesh.normals = normals;
        m_lineMesh.uv = uvs;
        m_lineMesh.triangles = tris;

        // Alpha comes from the fade state, while RGB keeps the colour given to Init.
        m_meshRenderer.material.SetColor("_Color", new Color(m_color.r, m_color.g, m_color.b, fadeAlpha));
    }
}
