using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Add this to the parent of a background object and it will scale itself according to canvas size.
/// </summary>
[ExecuteInEditMode]
public class UIBackgroundScaler : MonoBehaviour
{
	[SerializeField]
	private float m_referenceWidth = 1920.0f;

	[SerializeField]
	private float m_referenceHeight = 1080.0f;

	protected void Update()
	{

		Canvas c = GetComponentInParent<Canvas> ();
		RectTransform canvastrans = c.GetComponent<RectTransform> ();
		CanvasScaler cs = GetComponentInParent<CanvasScaler> ();
		RectTransform t = GetComponent<RectTransform> ();
		// Only the canvas height drives the size, which keeps the reference aspect ratio. For
		// example, height 1440 over reference y 1080 gives 1.333, so 2560×1440.
		float scaler = canvastrans.rect.height / cs.referenceResolution.y;
        float sizeX = m_referenceWidth * scaler;
        float sizeY = m_referenceHeight * scaler;
		t.SetSize (new Vector2 (sizeX, sizeY));
	}
}
