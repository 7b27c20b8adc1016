/*
 * Groups per-map settings into three serializable nested classes that Unity edits inline in the
 * inspector, and exposes each group through a read-only property. CombatMain keeps a settable
 * reference of the MainParameters type, so one group can be handed on separately from this
 * component.
 */
using UnityEngine;

public class CombatMapParameters : MonoBehaviour
{
	[SerializeField] private MainParameters m_mainParameters;
	[SerializeField] private CameraParameters m_cameraParameters;
	[SerializeField] private FogParameters m_fogParameters;

	public MainParameters MapMainParameters
	{
		get { return m_mainParameters; }
	}

	public CameraParameters MapCameraParameters
	{
		get { return m_cameraParameters; }
	}

	public FogParameters MapFogParameters
	{
		get { return m_fogParameters; }
	}

	/// <summary>
	/// The Serializable attribute lets Unity store these plain classes inside the owning
	/// component's serialized data.
	/// </summary>
	[System.Serializable]
	public class MainParameters
	{
		public string vehicleRangeMaterial;
		public bool nightMap;
		public float fogOfWarHeight;
	}

	[System.Serializable]
	public class CameraParameters
	{
		public Color ambientLight;
	}

	[System.Serializable]
	public class FogParameters
	{
		public bool enabled;
		public Color color;
		public float startOffset;
		public float endOffset;
	}
}
