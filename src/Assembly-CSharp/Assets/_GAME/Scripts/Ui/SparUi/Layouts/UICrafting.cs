/*
 * Holds the image and amount text for one resource entry in a crafting view, with read-write
 * access to both, and asserts on wake that both references are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICraftingResource : MonoBehaviour
{
	[SerializeField] private Image m_resourceImage = null;
	[SerializeField] private Text m_resourceAmount = null;

	public Image ResourceImage
	{
		get { return m_resourceImage; }
		set { m_resourceImage = value; }
	}

	public Text ResourceAmount
	{
		get { return m_resourceAmount; }
		set { m_resourceAmount = value; }
	}

	void Awake()
	{
		DebugUtils.Assert(m_resourceImage != null, "m_resourceImage");
		DebugUtils.Assert(m_resourceAmount != null, "m_resourceAmount");
	}
}
