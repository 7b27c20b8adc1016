/*
 * Exposes a camp marker's frame renderer and shadow object, and at Awake gives the frame its own
 * copy of its material.
 */
using UnityEngine;

public class UICampLocator : MonoBehaviour 
{
	[SerializeField] private MeshRenderer m_frame;
	public MeshRenderer Frame { get { return m_frame; } }

	[SerializeField] private GameObject m_shadow;
	public GameObject Shadow { get { return m_shadow; } }

	void Awake()
	{
		// instance new material
		if (m_frame != null)
		{		
			m_frame.material = new Material(m_frame.material);
		}
	}
}
