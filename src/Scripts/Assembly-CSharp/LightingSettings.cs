/*
 * Copies the serialized skybox, ambient and fog values into Unity's global RenderSettings once on
 * Awake. They stay in effect for the scene until something else sets them.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class LightingSettings : MonoBehaviour
{
	[Header("Environment Lighting")]
	[SerializeField]
	private Material m_skybox;

	[SerializeField]
	private AmbientMode m_ambientMode = AmbientMode.Flat;

	[SerializeField]
	private Color m_ambientColor = Color.white;

	[SerializeField]
	private float m_ambientIntensity = 1f;

	[Header("Fog")]
	[SerializeField]
	private bool m_fog = true;

	[SerializeField]
	private Color m_fogColor = Color.white;

	[SerializeField]
	private FogMode m_fogMode = FogMode.Linear;

	[SerializeField]
	private float m_fogStartDistance;

	/// <summary>
	/// In Unity, start and end distances apply only to Linear fog mode, while density applies to
	/// the exponential modes.
	/// </summary>
	[SerializeField]
	private float m_fogEndDistance = 100f;

	[SerializeField]
	private float m_fogDensity = 0.01f;

	private void Awake()
	{
		RenderSettings.skybox = m_skybox;
		RenderSettings.ambientMode = m_ambientMode;
		RenderSettings.ambientLight = m_ambientColor;
		RenderSettings.ambientIntensity = m_ambientIntensity;
		RenderSettings.fog = m_fog;
		RenderSettings.fogColor = m_fogColor;
		RenderSettings.fogMode = m_fogMode;
		RenderSettings.fogStartDistance = m_fogStartDistance;
		RenderSettings.fogEndDistance = m_fogEndDistance;
		RenderSettings.fogDensity = m_fogDensity;
	}
}
