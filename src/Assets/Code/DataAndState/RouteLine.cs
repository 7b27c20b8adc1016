using System.Collections.Generic;
using UnityEngine;

// A ribbon mesh along a list of points; the points before the start index are left out (driven past).
public class RouteLine : MonoBehaviour
{
    public float LineWidth = 1f;
    public float LineHeightOffset = 0f;
    public System.Func<Vector3, float> GetHeight;

    Mesh m_mesh;
    List<Vector3> m_points = new List<Vector3>();

    protected void Awake()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter == null)
        {
            filter = gameObject.AddComponent<MeshFilter>();
        }
        m_mesh = filter.mesh;
    }

    public void CreateLine(List<Vector3> points)
    {
        m_points = new List<Vector3>(points);
        for (int i = 0; i < m_points.Count; ++i)
        {
            Vector3 p = m_points[i];
            if (GetHeight != null)
            {
                p.y = GetHeight(p);
            }
            m_points[i] = p;
        }
    }

    public void UpdateLine(int start)
    {
        m_mesh.Clear();
        int n = m_points.Count - start;
        if (n < 2)
        {
            return;
        }

        Vector3[] verts = new Vector3[n * 2];
        Vector2[] uvs = new Vector2[n * 2];
        int[] tris = new int[(n - 1) * 6];
        float length = 0f;
        for (int i = 0; i < n; ++i)
        {
            int k = start + i;
            Vector3 dir = m_points[Mathf.Min(k + 1, m_points.Count - 1)] - m_points[Mathf.Max(k - 1, start)];
            Vector3 side = new Vector3(-dir.z, 0f, dir.x).normalized * (LineWidth * 0.5f);
            Vector3 p = m_points[k] + Vector3.up * LineHeightOffset;
            if (i > 0)
            {
                length += Vector3.Distance(m_points[k], m_points[k - 1]);
                int v = i * 2 - 2, t = (i - 1) * 6;
                tris[t] = v; tris[t + 1] = v + 2; tris[t + 2] = v + 1;
                tris[t + 3] = v + 1; tris[t + 4] = v + 2; tris[t + 5] = v + 3;
            }
            verts[i * 2] = p + side;
            verts[i * 2 + 1] = p - side;
            uvs[i * 2] = new Vector2(length, 0f);
            uvs[i * 2 + 1] = new Vector2(length, 1f);
        }
        m_mesh.vertices = verts;
        m_mesh.uv = uvs;
        m_mesh.triangles = tris;
    }
}
