/*
 * Runs the out-of-fuel popup. Each frame, Update works out how much fuel is missing and picks
 * either the "wait" and "buy" layers or the "full" layer. It fills the texts and lets
 * UIShowHideChildren show or hide children by those layer names. BuyClicked works out the same
 * premium cost, then either switches to the out-of-premium layout or spends premium on fuel and
 * goes back. Opening, trying, buying and closing are each logged to analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIOutOfFuelPopup : MonoBehaviour, UIShowHideChildrenLayerIfc
{
	[SerializeField] private Text m_fillUpText;
	[SerializeField] private Text m_waitText;
	[SerializeField] private Text m_premiumText;

	/// <summary>
	/// Layer names that UIShowHideChildren.ShowHideChildren reads through Layers; Update clears and
	/// refills them every frame.
	/// </summary>
	private HashSet<string> m_layers = new HashSet<string>();
	public HashSet<string> Layers { get { return m_layers; } }

	protected void Awake()
	{
		DebugUtils.Assert(m_fillUpText != null, "m_fillUpText");
		DebugUtils.Assert(m_waitText != null, "m_waitText");
		DebugUtils.Assert(m_premiumText != null, "m_premiumText");
	}

	protected void OnEnable()
	{
		if (!SingletonMonoPersistent<GameApplication>.Created)
		{
			return;
		}
		
		// analytics
		AnalyticsHub.LogTutorialCompleted("track.fuel_popup.open");	
	}
	
	protected void Update()
	{
		// build layers		
		m_layers.Clear();
		
		// Seconds until the next fuel drop, measured against the server timestamp; shown as the
		// wait time.
		int rechargeS = StateConvoy.Inst.NextFuelDropAtTS - StateManager.Instance.GetServerTS();
		int fillUp = ConfigConsts.Inst.MaxFuel - StateData.Inst.Convoy.Fuel;
		
		// fillUp is zero or less when the tank holds MaxFuel, which selects the "full" layer
		// instead of the wait and buy options.
		if (fillUp > 0)
		{
			m_layers.Add("wait");
			m_layers.Add("buy");

			// The premium price rounds up: with a cost factor of 0.5 and 7 missing fuel, 3.5
			// becomes 4. BuyClicked uses the same formula, so the shown price matches the amount
			// it checks against the wallet.
			int cost = Mathf.CeilToInt(ConfigConsts.Inst.PremiumFuelCostFactor * fillUp);
			m_fillUpText.text = LS.Format("tr.ui.out_of_fuel_fill_up", fillUp);
			m_waitText.text = LS.Format("tr.ui.out_of_fuel_fill_up_wait", Utilities.TimeToString(rechargeS));
			m_premiumText.text = string.Empty + cost;
		}
		else
		{
			m_layers.Add("full");
			m_fillUpText.text = LS.Format("tr.ui.out_of_fuel_is_full");			
		}
		
		UIShowHideChildren.ShowHideChildren(this);
		
		// Process android back button.
		if (UIShowHide.CurrentLayout != "map" &&
			Input.GetKeyDown(KeyCode.Escape))
		{
			CloseClicked();
		}
	}
	
	public void BuyClicked()
	{
		SingletonMono<MapMain>.Instance.ClickSound();

		int fillUp = ConfigConsts.Inst.MaxFuel - StateData.Inst.Convoy.Fuel;
		int cost = Mathf.CeilToInt(ConfigConsts.Inst.PremiumFuelCostFactor * fillUp);		
 
		// Too little premium logs a try and switches to the out-of-premium layout, leaving fuel
		// unchanged.
		if (cost > StateWallet.Inst.Premium)
		{
			// analytics
			AnalyticsHub.LogTutorialCompleted("track.fuel_popup.try");

			UIShowHide.AuxChangeLayout("outOfPremium");
			return;
		}

		// analytics
		AnalyticsHub.LogTutorialCompleted("track.fuel_popup.buy");
		
		GameUsePremiumForFuelCommand.DoIt();
		
		// try to restore pending move -- SP otherwise times out ...
		SingletonMono<MapConvoy>.Instance.TryCompletePendingMove();
		
		// back to map
		UIShowHide.AuxChangeLayout("back");
	}
	
	public void CloseClicked()
	{
		SingletonMono<MapMain>.Instance.ClickSound();

		// analytics
		AnalyticsHub.LogTutorialCompleted("track.fuel_popup.close");
		
		UIShowHide.AuxChangeLayout("back");
	}
	
	#region UIShowHideChildrenLayerIfc
	GameObject UIShowHideChildrenLayerIfc.gameObject { get { return this.gameObject; } }
	#endregion
}
