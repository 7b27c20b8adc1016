/*
 * Frames the premium shop with three states, worked out on enable and on every inventory update. A
 * busy store shows the busy object and no back button. A store that cannot take payments shows
 * m_available with the back button. In every other case only the back button layer is set. Escape
 * goes back from any layout but the map.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPremiumShopScreen : MonoBehaviour, UIShowHideChildrenLayerIfc
{
	readonly string BackButton = "backButton";
	
	[SerializeField] private GameObject m_available;
	[SerializeField] private GameObject m_busy;
	
	private HashSet<string> m_layers = new HashSet<string>();
	public HashSet<string> Layers { get { return m_layers; } }
	
	#region MonoBehaviour
	protected void Start()
	{
		DebugUtils.Assert(m_available != null, "m_available");
		DebugUtils.Assert(m_busy != null, "m_busy");
	}
	
	protected void OnEnable()
	{
		UIMapEvents.OnUpdateInventory += new UIMapEvents.UpdateInventoryDelegate(OnUpdateInventory);
		OnUpdateInventory();
	}
		
	protected void OnDisable()
	{
		UIMapEvents.OnUpdateInventory -= new UIMapEvents.UpdateInventoryDelegate(OnUpdateInventory);
	}
	#endregion

	#region events
	public void OnUpdateInventory()
	{	
		if (!SingletonMonoPersistent<GameApplication>.Created)
		{
			return;
		}

		m_layers.Clear();
		
		// Both objects are reset first, so at most one of them is turned back on below.
		m_busy.SetActive(false);
		m_available.SetActive(false);
		// Busy is checked first, so a busy store hides the back button even when payments are
		// unavailable; without a StoreHub, the last branch applies.
		if (SingletonMonoPersistent<StoreHub>.Created && StateManager.Instance.Settings.StoreBusy)
		{
			m_busy.SetActive(true);
		}
		else if (SingletonMonoPersistent<StoreHub>.Created && !SingletonMonoPersistent<StoreHub>.Instance.CanMakePayments)
		{
			m_available.SetActive(true);
			m_layers.Add(BackButton);
		}
		else
		{
			m_layers.Add(BackButton);
		}
		
		UIShowHideChildren.ShowHideChildren(this);
	}

	private void Update()
	{
		// Process android back button.
		if (SingletonMonoPersistent<GameApplication>.Created &&
			UIShowHide.CurrentLayout != "map" &&
			Input.GetKeyDown(KeyCode.Escape))
		{
			SingletonMono<UIMap>.Instance.ClickSound();
			UIShowHide.AuxChangeLayout("back");
		}
	}
	#endregion
	
	#region UIShowHideChildrenLayerIfc
	GameObject UIShowHideChildrenLayerIfc.gameObject { get { return this.gameObject; } }
	#endregion
}
