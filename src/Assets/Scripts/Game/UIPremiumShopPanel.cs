/*
 * Shows one store product. Init fills the header, description, icon and premium amount from the
 * product's config entry, adds the store's formatted price, and keeps the product id for
 * BuyClicked to pass to StoreHub. While the premium shop layout is current, the panel pushes a
 * tutorial once and pops it on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPremiumShopPanel : MonoBehaviour
{
	[SerializeField] private Text m_header;
	[SerializeField] private Text m_desc;
	[SerializeField] private Image m_image;
	[SerializeField] private Text m_premium;
	[SerializeField] private Text m_price;
	
	private string m_productId;
	/// <summary>
	/// True only while this panel holds a pushed tutorial, so each push is matched by one pop in
	/// OnDisable.
	/// </summary>
	private bool m_tutorialPushed = false;

	#region MonoBehaviour
	public void Awake()
	{
		DebugUtils.Assert(m_header != null, "m_header");
		DebugUtils.Assert(m_desc != null, "m_desc");
		DebugUtils.Assert(m_image != null, "m_image");
		DebugUtils.Assert(m_premium != null, "m_premium");
		DebugUtils.Assert(m_price != null, "m_price");
	}

	private void OnEnable()
	{
		if (!UIShowHide.CurrentLayout.Equals("premiumShopScreen"))
		{
			return;
		}
		
		if (!m_tutorialPushed)
		{
			// Stores the result of the push, so a refused push is tried again on the next enable.
			m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc.premiumShopScreen_tutorial");
		}	
	}
	
	private void OnDisable()
	{
		if (m_tutorialPushed)
		{
			TutorialEvents.NotifyTutorialPop("tc.premiumShopScreen_tutorial");
			m_tutorialPushed = false;
		}	
	}

	#endregion
	
	/// <summary>
	/// Has to run before BuyClicked, which purchases whatever m_productId holds.
	/// </summary>
	public void Init(string productIdentfier, string formattedPrice)
	{
		m_productId = productIdentfier;
		ConfigStoreProduct product = ConfigData.Inst.GetStoreProduct(m_productId);
		
		m_header.text = LS.Format(product.Text);
		m_desc.text = LS.Format(product.Description);
		m_image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + product.Icon);
		
		ConfigStoreProduct configProduct = ConfigData.Inst.GetStoreProduct(productIdentfier);
		m_premium.text = configProduct.GetPremium().ToString();
		m_price.text = formattedPrice;
	}
	
	#region ButtonClicks
	public void BuyClicked()
	{
		SingletonMono<MapMain>.Instance.ClickSound();
		SingletonMonoPersistent<StoreHub>.Instance.PurchaseProduct(m_productId);
	}
	#endregion
}
