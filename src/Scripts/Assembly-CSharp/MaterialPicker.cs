/*
 * On Awake, picks the high or low material for this object's MeshRenderer from the device
 * performance level. With no GameApplication or no renderer, it changes nothing.
 */
using UnityEngine;

public class MaterialPicker : MonoBehaviour
{
	[SerializeField]
	private Material m_matLo;

	[SerializeField]
	private Material m_matHi;

	[Header("Enable HI on this performance level or higher:")]
	[SerializeField]
	private int m_performanceLevel = 5;

	private void Awake()
	{
		if (SingletonMonoPersistent<GameApplication>.Created)
		{
			MeshRenderer component = GetComponent<MeshRenderer>();
			if (component != null)
			{
				// With the default threshold of 5, performance levels 5 and above get m_matHi.
				if (SingletonMonoPersistent<GameApplication>.Instance.DevicePerfLevel >= m_performanceLevel)
				{
					component.material = m_matHi;
				}
				else
				{
					component.material = m_matLo;
				}
			}
		}
	}
}
