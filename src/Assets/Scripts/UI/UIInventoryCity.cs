/*
 * Holds the widgets of one city entry in the inventory screen and exposes them through properties
 * so the owning UIInventoryLayout can fill prices, currencies and arrows. SetID binds the entry to
 * its layout and city ID. EnableCity greys and locks or restores the entry and shows its level.
 * Clicked passes the city ID back to the layout, which must happen after SetID.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIInventoryCity : MonoBehaviour
{
	[SerializeField]
	Button m_cityButton;
	[SerializeField]
	Image m_cityButtonImage;
	[SerializeField]
	Text m_cityButtonName;
	[SerializeField]
	Image m_cityLockImage;
	[SerializeField]
	Text m_cityLevel;
	[SerializeField]
	GameObject m_stormAnim;

	/// <summary>
	/// The per-slot arrays are read by index; Awake checks indices 0 to 6, so each array needs at
	/// least seven entries.
	/// </summary>
	[SerializeField]
	GameObject[] m_highPriceAnim;

	[SerializeField]
	Image[] m_currencyImage;
	[SerializeField]
	Text[] m_amount;
	[SerializeField]
	GameObject[] m_arrowPriceHigh;
	[SerializeField]
	GameObject[] m_arrowPriceLow;

	public Button CityButton
	{
		get { return m_cityButton; }
		set { m_cityButton = value; }
	}

	public Image CityButtonImage
	{
		get { return m_cityButtonImage; }
		set { m_cityButtonImage = value; }
	}

	public Text CityButtonName
	{
		get { return m_cityButtonName; }
		set { m_cityButtonName = value; }
	}

	public Image CityLockImage
	{
		get { return m_cityLockImage; }
		set { m_cityLockImage = value; }
	}

	public Text CityLevel
	{
		get { return m_cityLevel; }
		set { m_cityLevel = value; }
	}

	public GameObject StormAnim
	{
		get { return m_stormAnim; }
		set { m_stormAnim = value; }
	}

	public GameObject[] HighPriceAnim
	{
		get { return m_highPriceAnim; }
		set { m_highPriceAnim = value; }
	}

	public Image[] CurrencyImage
	{
		get { return m_currencyImage; }
		set { m_currencyImage = value; }
	}

	public Text[] Amount
	{
		get { return m_amount; }
		set { m_amount = value; }
	}

	public GameObject[] ArrowPriceHigh
	{
		get { return m_arrowPriceHigh; }
		set { m_arrowPriceHigh = value; }
	}

	public GameObject[] ArrowPriceLow
	{
		get { return m_arrowPriceLow; }
		set { m_arrowPriceLow = value; }
	}

	private UIInventoryLayout m_uiInventoryLayout;

	private string m_cityId;

	private Color m_cityButtonImageColor;
	private Color m_cityButtonNameColor;

	void Awake()
	{
		DebugUtils.Assert(m_cityButton != null,     "m_cityButton");
		DebugUtils.Assert(m_cityButtonImage != null,          "m_cityButtonImage");
		DebugUtils.Assert(m_cityButtonName != null,          "m_cityButtonName");
		DebugUtils.Assert(m_cityLockImage != null,          "m_cityLockImage");
		DebugUtils.Assert(m_cityLevel != null,          "m_cityLevel");
		DebugUtils.Assert(m_stormAnim != null,          "m_stormAnim");

		for (int i = 0; i < 7; ++i)
		{
			DebugUtils.Assert(m_highPriceAnim[i] != null,          "m_highPriceAnim");
			DebugUtils.Assert(m_currencyImage[i] != null,        "m_currencyImage");
			DebugUtils.Assert(m_amount[i] != null,        "m_amount");
			DebugUtils.Assert(m_arrowPriceHigh[i] != null,        "m_arrowPriceHigh");
			DebugUtils.Assert(m_arrowPriceLow[i] != null,        "m_arrowPriceLow");
		}

		// The inspector colors are saved so EnableCity(true) can restore them after the entry has
		// been greyed.
		m_cityButtonImageColor = m_cityButtonImage.color;
		m_cityButtonNameColor = m_cityButtonName.color;
	}

	public void SetID(UIInventoryLayout uiInventoryLayout, string id)
	{
		m_uiInventoryLayout = uiInventoryLayout;
		m_cityId = id;
	}

	public void EnableCity(bool enable, int level)
	{
		// A disabled Button component ignores clicks while its GameObject stays visible.
		m_cityButton.enabled = enable;
		// Locked cities get a flat grey of 0.6 on both the button image and the name.
		m_cityButtonImage.color = enable ? m_cityButtonImageColor : new Color(0.6f, 0.6f, 0.6f);
		m_cityButtonName.color = enable ? m_cityButtonNameColor : new Color(0.6f, 0.6f, 0.6f);
		m_cityLockImage.gameObject.SetActiveIfNotActive(!enable);
		// The level is written whether or not the city is enabled.
		m_cityLevel.text = level.ToString();
	}
	
	public void Clicked()
	{
		// Before SetID there is no layout, so clicks are ignored.
		if (m_uiInventoryLayout != null)
		{
			m_uiInventoryLayout.CityClicked(m_cityId);
		}
	}
}
