using UnityEngine;

public class MapLine : MonoBehaviour
{
	private const float LineHeightOffset = 0.75f;
	private const float LineDashLength = 1.0f;
	private const float LineSpaceLength = 0.4f;
	private const float LineDashWidth = 0.35f;

	/// <summary>
	/// The target prefab.
	/// </summary>
	[SerializeField] private GameObject m_targetPrefab;

	/// <summary>
	/// The line mesh.
	/// </summary>
	private Mesh m_lineMesh;

	/// <summary>
	/// The mesh filter attached to this object.
	/// </summary>
	private MeshFilter m_lineMeshFilter;

	/// <summary>
	/// The target object.
	/// </summary>
	private GameObject m_target;

	private Transform m_targetRing;

	protected void Awake()
	{
		m_lineMesh = new Mesh();
		m_lineMeshFilter = GetComponent<MeshFilter>();
		m_lineMeshFilter.mesh = m_lineMesh;

		DebugUtils.Assert(m_targetPrefab != null, "target prefab not linked");
		m_target = Utilities.InstantiateDynamicObject(m_targetPrefab, Vector3.zero);
		m_target.SetActive(false);
		m_targetRing = Utilities.FindNamedChildObject(m_target.transform, UIPaths.ObjectTargetRing);
	}

	public void DrawLine(Vector3 start, Vector3 end, float fadeAlpha)
	{
		// reduce a bit so it looks better
		start += (end - start).normalized * 2.5f;

		m_lineMesh.Clear();

		Vector3[] verts, normals;
		Vector2[] uvs;
		int[] tris;

		// Each dash plus gap spans 1.4 units (1.0 + 0.4). A 10-unit line gives 7 dashes.
		int numDashes = (int)(start.XZDistance(end) / 1.4f);

		if (numDashes == 0)
		{
			// we are to close, no line for you!
			return;
		}

		// Each dash is a quad: 4 vertices and 6 triangle indices.
		int numVerts = numDashes * 4;

		verts = new Vector3[numVerts];
		normals = new Vector3[numVerts];
		uvs = new Vector2[numVerts];

		for (int i = 0; i < numVerts; ++i)
		{
			normals[i] = Vector3.up;
		}

		tris = new int[numDashes * 6];

		for (int i = 0; i < numDashes; ++i)
		{
			// clockwise(?) triangles in our Quad
			tris[i * 6 + 0] = i * 4 + 2;
			tris[i * 6 + 1] = i * 4 + 1;
			tris[i * 6 + 2] = i * 4 + 0;

			tris[i * 6 + 3] = i * 4 + 3;
			tris[i * 6 + 4] = i * 4 + 1;
			tris[i * 6 + 5] = i * 4 + 2;
		}

		Vector3[] tmpVert = new Vector3[4];
		Vector3 runVector = end - start;
		Vector3 normlized = runVector.normalized;

		int terrainMask = 1 << LayerMask.NameToLayer(UIPaths.LayerTerrain);

		// Fill verts and uv arrays
		for (int i = 0; i < numDashes; ++i)
		{
			// create the verts in the local coordinate system
			// this makes it easier to rotate them
			Vector3 orthogonal = new Vector3(- runVector.z, 0.0f, runVector.x).normalized * LineDashWidth;

			// Lower-left corner of the quad will be our base vector
			Vector3 baseVector = start + normlized * (float)i * (LineDashLength + LineSpaceLength);

			tmpVert[0] = baseVector + orthogonal;
			tmpVert[1] = baseVector - orthogonal;

			tmpVert[2] = tmpVert[0] + normlized * LineDashLength;
			tmpVert[3] = tmpVert[1] + normlized * LineDashLength;

			for (int j = 0; j < 4; ++j)
			{
				RaycastHit hit;
				// Each corner sits 0.75 above the terrain. On a miss it keeps the height of the
				// endpoints.
				if (Physics.Raycast(new Ray(tmpVert[j] + new Vector3(0.0f, 50.0f, 0.0f), Vector3.down), out hit, 100.0f, terrainMask))
				{
					// set the height pos properly
					tmpVert[j].y = hit.point.y + LineHeightOffset;
				}
			}

			
			int vertIdx = i * 4;

			verts[vertIdx + 0] = tmpVert[0];
			verts[vertIdx + 1] = tmpVert[1];
			verts[vertIdx + 2] = tmpVert[2];
			verts[vertIdx + 3] = tmpVert[3];

			// u runs along the dash from 0 to 1, v across it.
			uvs[vertIdx + 0].x = uvs[vertIdx + 1].x = 0.0f;
			uvs[vertIdx + 2].x = uvs[vertIdx + 3].x = 1.0f;
			uvs[vertIdx + 0].y = uvs[vertIdx + 2].y = 0.0f;
			uvs[vertIdx + 1].y = uvs[vertIdx + 3].y = 1.0f;
		}

		m_lineMesh.vertices = verts;
		m_lineMesh.normals = normals;
		m_lineMesh.uv = uvs;
		m_lineMesh.triangles = tris;

		GetComponent<Renderer>().material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, fadeAlpha));
	}

	public void ShowTarget(Vector3 position, bool show, bool fade = false)
	{
		// Fading only tweens the ring's alpha to 0 over 0.25 s. It leaves the target active and
		// ignores the position.
		if (fade)
		{
			if (m_targetRing != null)
			{
				LeanTween.alpha(m_targetRing.gameObject, 0f, 0.25f);
			}
			else
			{
				m_target.SetActive(show);
			}
		}
		else
		{
			if (m_targetRing != null)
			{
				// cancel, set invisible immediately
				LeanTween.cancel(m_targetRing.gameObject);
				m_targetRing.gameObject.GetComponent<Renderer>().material.color = Color.white;
			}
			m_target.SetActive(show);
			m_target.transform.position = position;
		}
	}
}
