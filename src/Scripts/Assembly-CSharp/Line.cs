/*
 * Builds a flat ribbon mesh along a polyline. Init allocates two vertices per point and the
 * triangle strip, and Set stores points. Done offsets each point sideways by m_width and uploads
 * vertices and normals, so it must follow the Set calls.
 */
using UnityEngine;

public class Line : MonoBehaviour
{
	private int m_size;

	private Mesh m_mesh;

	private Vector3[] m_positions;

	private Vector3[] m_vertices;

	private Vector3[] m_normals;

	private float m_width = 1f;

	public void Init(int size, float width)
	{
		m_size = size;
		m_width = width;
		MeshFilter component = GetComponent<MeshFilter>();
		m_mesh = new Mesh();
		component.mesh = m_mesh;
		// Two padding slots: Set(-1, ...) and Set(size, ...) fill entries 0 and size+1, which set
		// the direction at the first and last points.
		m_positions = new Vector3[m_size + 2];
		int num = m_size * 2;
		int num2 = (m_size - 1) * 6;
		m_vertices = new Vector3[num];
		m_normals = new Vector3[num];
		Vector2[] uv = new Vector2[num];
		int[] array = new int[num2];
		for (int i = 0; i < num; i++)
		{
			m_normals[i] = Vector3.up;
		}
		for (int j = 0; j < m_size; j++)
		{
			uv[j * 2].x = 0f;
			// V grows by one per point, so a texture repeats once per segment.
			uv[j * 2].y = j;
			uv[j * 2 + 1].x = 1f;
			uv[j * 2 + 1].y = j;
		}
		for (int k = 0; k < m_size - 1; k++)
		{
			array[k * 6] = k * 2;
			array[k * 6 + 1] = k * 2 + 3;
			array[k * 6 + 2] = k * 2 + 1;
			array[k * 6 + 3] = k * 2;
			array[k * 6 + 4] = k * 2 + 2;
			array[k * 6 + 5] = k * 2 + 3;
		}
		m_mesh.vertices = m_vertices;
		m_mesh.normals = m_normals;
		m_mesh.uv = uv;
		m_mesh.triangles = array;
	}

	public void Set(int index, Vector3 vtx)
	{
		m_positions[index + 1] = vtx;
	}

	private void CalculateTangent(int index)
	{
		Vector3 vector = m_positions[index + 2] - m_positions[index];
		// Perpendicular to the travel direction in the XZ plane. The ribbon spans 2 × m_width
		// across, and the normal is the cross product of the direction and this side vector.
		Vector3 vector2 = new Vector3(vector.z, 0f, 0f - vector.x);
		vector2.Normalize();
		Vector3 normal = Vector3.Cross(vector.normalized, vector2);
		m_vertices[index * 2] = m_positions[index + 1] - m_width * vector2;
		m_vertices[index * 2 + 1] = m_positions[index + 1] + m_width * vector2;
		m_normals[index * 2] = normal;
		m_normals[index * 2 + 1] = normal;
	}

	public void Done()
	{
		for (int i = 0; i < m_size; i++)
		{
			CalculateTangent(i);
		}
		m_mesh.vertices = m_vertices;
		m_mesh.normals = m_normals;
		m_mesh.RecalculateBounds();
	}
}
