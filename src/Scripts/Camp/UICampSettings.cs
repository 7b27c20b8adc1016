/*
 * Keeps inspector-set ambient lighting and fog values behind read-only properties, and builds two
 * LTSpline curves when the component is enabled. OnEnable turns the camera path and camera target
 * transform arrays into splines and derives a snap point count from the path spline. Both splines
 * are rebuilt on every enable and only reflect transform positions at that moment.
 */
using UnityEngine;

public class UICampSettings : MonoBehaviour
{
    [SerializeField]
    // ambient lighting
    [Header("Ambient")]
    Color m_ambientColor;
    public Color AmbientColor { get { return m_ambientColor; } }

    [SerializeField]
    float m_ambientIntensity = 0.6f;
    public float AmbientIntensity { get { return m_ambientIntensity; } }

    [SerializeField]
    // fog
    [Header("Fog")]
    bool m_fog = true;
    public bool Fog { get { return m_fog; } }

    [SerializeField]
    FogMode m_fogMode = FogMode.Linear;
    public FogMode FogMode { get { return m_fogMode; } }

    [SerializeField]
    Color m_fogColor = Color.white;
    public Color FogColor { get { return m_fogColor; } }

    [SerializeField]
    float m_fogStartDistance = 10.0f;
    public float FogStartDistance { get { return m_fogStartDistance; } }

    [SerializeField]
    float m_fogEndDistance = 180.0f;
    public float FogEndDistance { get { return m_fogEndDistance; } }


	[SerializeField]
	// camera paths
	[Header("Camera Path")]
	public Transform[] m_cameraPath;

	[SerializeField]
	public Transform[] m_cameraTargets;

	LTSpline m_cameraSpline;
	LTSpline m_cameraTargetSpline;

	int m_numSnapPoints;


	public Transform[] CameraPath { get { return m_cameraPath; } }
	public Transform[] CameraTargets { get { return m_cameraTargets; } }


	public LTSpline CameraSpline { get { return m_cameraSpline; } }
	public LTSpline CameraTargetSpline { get { return m_cameraTargetSpline; } }

	public int NumSnapPoints { get { return m_numSnapPoints; } }


	void OnEnable()
	{
		// Positions are copied as Vector3 values, so moving the transforms later changes nothing
		// until the next enable.
		m_cameraSpline = CreateSpline( m_cameraPath );
		m_cameraTargetSpline = CreateSpline( m_cameraTargets );

		// For example, a path spline whose pts holds 10 entries gives 7 snap points.
		m_numSnapPoints = m_cameraSpline.pts.Length - 3;
	}

	/// <summary>
	/// Returns null for a null array or fewer than four transforms. Null entries keep the default
	/// Vector3.zero in the copied positions.
	/// </summary>
	LTSpline CreateSpline( Transform[] points )
	{
		if(points != null && points.Length >= 4 )
		{
			Vector3[] positions = new Vector3[points.Length];
			
			for(int i = 0; i < points.Length; ++i)
			{
				if( points[i] != null )
					positions[i] = points[i].transform.position;
			}

			return new LTSpline( positions );
		}

		return null;
	}
}
