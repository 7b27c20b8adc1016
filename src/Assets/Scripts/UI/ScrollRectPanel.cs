using UnityEngine;

public class ScrollRectPanel : MonoBehaviour
{
	bool m_visible = true;

	public bool Visible
	{
		get { return m_visible; }
		set { m_visible = value; }
	}
}
