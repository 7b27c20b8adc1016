/*
 * Each frame, while a main camera exists, passes the camera distance through MathUtils.LerpTo with
 * the near/far distances and min/max scales, then clamps, giving a uniform scale within that
 * range.
 */
using UnityEngine;

public class ScaleWithCamera : MonoBehaviour {

	[SerializeField]
	float m_minScale = 0.011f;

	[SerializeField]
	float m_maxScale = 0.02f;

	[SerializeField]
	float m_cameraNear = 30;

	[SerializeField]
	float m_cameraFar = 90;

	protected void Update() {
		if( Camera.main != null ) {
			float d = Vector3.Distance( Camera.main.transform.position, transform.position );
			float s = MathUtils.LerpTo( m_cameraNear, m_cameraFar, d, m_minScale, m_maxScale );
			s = Mathf.Clamp( s, m_minScale, m_maxScale );
			transform.localScale = new Vector3( s, s, s );
		}
	}

}
