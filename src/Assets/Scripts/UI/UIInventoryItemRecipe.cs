/*
 * Shows one recipe ingredient entry: an icon, an amount label, a progress ring and an optional
 * description. SetProgress only stores the ring fill, colours and visibility. Update writes those
 * values into the ring's own material copy and the labels every frame, so a change shows on the
 * next frame. The width setters change the preferred width on the amount or description object
 * when it has a LayoutElement.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInventoryItemRecipe : MonoBehaviour
{
	[SerializeField]
	private Image							m_image;

	[SerializeField]
	private Text							m_amount;

	[SerializeField]
	private Image                           m_circle;

	[SerializeField]
	private GameObject						m_description;

	private bool							m_initialized;
	private float							m_progress = 0f;
	private Color							m_circleColor = Color.white;
	private Color							m_amountColor = Color.white;
	private bool							m_circleEnabled;

	public Image Image
	{
		get { return m_image; }
	}

	public Text Amount
	{
		get { return m_amount; }
	}

	public Image Circle
	{
		get { return m_circle; }
	}

	public Text Description
	{
		// Looks up the Text on the description object on every access rather than caching it.
		get { return m_description.GetComponent<Text>(); }
	}

	private void Awake()
	{
		#region Assert section
		DebugUtils.Assert(m_image != null, "m_image");
		DebugUtils.Assert(m_amount != null, "m_amount");
		DebugUtils.Assert(m_circle != null, "m_circle");
		DebugUtils.Assert(m_description != null, "m_description");
		#endregion

		if(!m_initialized)
		{
			// Copies the shared material so that this entry's _Range and _Color writes do not
			// reach every other ring that uses the same material.
			m_circle.material = new Material(m_circle.material);
			m_initialized = true;
		}
	}


	private void Update()
	{
		m_circle.material.SetFloat("_Range", m_progress);
		m_circle.material.SetColor("_Color", m_circleColor);
		m_amount.color = m_circleEnabled ? Color.white : m_circleColor;
		m_circle.gameObject.SetActive(m_circleEnabled);
		m_amount.color = m_amountColor;
	}

	public void SetProgress(float progress, bool available, bool disableCircle = false)
	{
		// Progress is clamped to 0..1, so 1.4 fills the ring fully and -0.2 empties it.
		m_progress = Mathf.Clamp01(progress);
		m_circleColor = available ? SingletonMono<ColorManager>.Instance.ItemAvailable : SingletonMono<ColorManager>.Instance.ItemUnavailable;
		m_amountColor = available ? Color.white : SingletonMono<ColorManager>.Instance.ItemUnavailable;
		m_circleEnabled = !disableCircle;
	}

	public void SetResourceName(string name, bool fixWidth = true)
	{
		// Setting a name always shows the description, and fixWidth then widens the amount column
		// to 150.
		m_description.SetActive(true);
		m_description.GetComponent<Text>().text = name;
		if (fixWidth)
		{
			LayoutElement layout = m_amount.GetComponent<LayoutElement>();
			if (layout != null)
				layout.preferredWidth = 150f;
		}
	}

    public void ShowDescription(bool show)
    {
        m_description.SetActive(show);
    }

	public void SetAmountWidth(float width)
	{
		LayoutElement layout = m_amount.GetComponent<LayoutElement>();
		if (layout != null)
			layout.preferredWidth = width;
	}

    public void SetDescriptionWidth(float width)
    {
        LayoutElement layout = m_description.GetComponent<LayoutElement>();
        if (layout != null)
            layout.preferredWidth = width;
    }
}
