using UnityEngine;
using UnityEngine.UI;

public class UIFlash : MonoBehaviour
{
	[SerializeField]
	float m_time = 0.6f;
	[SerializeField]
	float m_scale = 2f;

	public void Trigger()
	{
		LeanTween.cancel(gameObject);
		transform.localScale = Vector3.one;
		Graphic g = GetComponent<Graphic>();
		if (g != null)
		{
			g.color = new Color(g.color.r, g.color.g, g.color.b, 1f);
		}
		LeanTween.scale(gameObject, Vector3.one * m_scale, m_time);
		LeanTween.alpha(gameObject, 0f, m_time);
	}
}
