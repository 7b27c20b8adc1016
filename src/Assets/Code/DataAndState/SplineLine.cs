using System.Collections.Generic;
using UnityEngine;

// Catmull-Rom curve from b to c (a and d steer its ends), in the object's local space.
public class SplineLine : MonoBehaviour
{
    public int RaycastLayer { get; set; }

    Vector3 m_a, m_b, m_c, m_d;

    public List<Vector3> Init(Vector3 a, Vector3 b, Vector3 c, Vector3 d, int segments, float heightOffset, bool showLine)
    {
        m_a = a; m_b = b; m_c = c; m_d = d;
        Renderer lineRenderer = GetComponent<Renderer>();
        if (lineRenderer != null)
        {
            lineRenderer.enabled = showLine;
        }

        List<Vector3> points = new List<Vector3>();
        for (int i = 0; i <= segments; ++i)
        {
            Vector3 pos = GetPos((float)i / segments);
            RaycastHit hit;
            if (Physics.Raycast(new Ray(transform.TransformPoint(pos) + Vector3.up * 50f, Vector3.down), out hit, 100f, 1 << RaycastLayer))
            {
                pos = transform.InverseTransformPoint(hit.point + Vector3.up * heightOffset);
            }
            points.Add(pos);
        }
        return points;
    }

    public Vector3 GetPos(float t)
    {
        float t2 = t * t, t3 = t2 * t;
        return 0.5f * (2f * m_b + (m_c - m_a) * t + (2f * m_a - 5f * m_b + 4f * m_c - m_d) * t2 + (3f * m_b - m_a - 3f * m_c + m_d) * t3);
    }
}
