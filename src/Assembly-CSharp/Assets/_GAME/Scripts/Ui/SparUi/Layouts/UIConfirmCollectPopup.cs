/*
 * Each frame this rebuilds a popup for collecting the production at the point of interest where
 * the convoy currently stands. It picks either the "wait" or the "collect" child layer, depending
 * on whether production time remains, and fills the texts. It then passes itself to
 * UIShowHideChildren, which reads the chosen name from Layers. CollectClicked looks up the same
 * point again. If the wallet holds less premium than the collect cost, it switches to the
 * "outOfPremium" layout; otherwise it plays a sound, runs the collect command with that cost and
 * returns to "map". Both paths then raise an inventory update.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIConfirmCollectPopup : MonoBehaviour, UIShowHideChildrenLayerIfc
{
	[SerializeField] private Text m_collectText;
	[SerializeField] private Text m_waitText;
	[SerializeField] private Text m_collectButtonText;	
	[SerializeField] private Image m_resourceImage;
	
    /// <summary>
    /// Cleared and refilled on every Update, so it holds exactly one of "wait" or "collect"
    /// whenever ShowHideChildren runs.
    /// </summary>
    private HashSet<string> m_layers = new HashSet<string>();
    public HashSet<string> Layers { get { return m_layers; } }
	
    protected void Awake()
	{	
		DebugUtils.Assert(m_collectText != null, "m_collectText");
		DebugUtils.Assert(m_waitText != null, "m_waitText");
		DebugUtils.Assert(m_collectButtonText != null, "m_collectButtonText");
		DebugUtils.Assert(m_resourceImage != null, "m_resourceImage");
	}
	
	protected void OnEnable()
	{	
		if (!GameApplication.Created )
		{
			return;
		}
	}
	
	protected void Update()
	{
        // Clearing first stops a name from the previous frame from staying beside this frame's
        // choice when the timer runs out.
        m_layers.Clear();
        
        StatePOI poi = StatePointsOfInterest.Inst.FindByNode(StateConvoy.Inst.CurrentNode);
		DebugUtils.Assert(poi != null && !string.IsNullOrEmpty(poi.ProductionID), "statePOI confirm collect popup");
        ConfigProduction production = ConfigManager.Instance.ConfigData.GetProduction(poi.ProductionID, poi.Level, true);
        ConfigItem item = ConfigManager.Instance.ConfigData.GetItem(production.ProducedResource);
        
        m_resourceImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + item.InventoryIcon);
				
        // Any positive value means production is not ready yet; zero or a negative value takes the
        // collect branch.
        int seconds = poi.GetSecondsToNextProduction();
        
        if (seconds > 0)
        {
            m_layers.Add("wait");
            
            m_collectText.text = LS.Format("tr.ui.confirm_collect_get_now_text", 
                                           production.ProducedAmount,
                                           LS.Format(item.Text));
            
            m_waitText.text = LS.Format("tr.ui.confirm_collect_wait_text", 
                                        Utilities.TimeToString(poi.GetSecondsToNextProduction()));
            
            // The button shows the premium cost of skipping the wait, read at the time the frame
            // is built.
            m_collectButtonText.text = LS.Format("tr.ui.confirm_collect_0_get_now", poi.GetRequiredPremiumForCollect().ToString());
        }
        else
        {
            m_layers.Add("collect");
            
            m_collectText.text = LS.Format("tr.ui.confirm_collect_get_now_text", 
                                           production.ProducedAmount,
                                           LS.Format(item.Text));
        }
        
        UIShowHideChildren.ShowHideChildren(this);
	}
	
	public void CollectClicked()
	{
		SingletonMono<MapMain>.Instance.ClickSound();

        StatePOI statePOI = StatePointsOfInterest.Inst.FindByNode(StateConvoy.Inst.CurrentNode);
		DebugUtils.Assert(statePOI != null 
		                  && !string.IsNullOrEmpty(statePOI.ProductionID), "statePOI confirm collect popup");
		
        ConfigProduction production = ConfigManager.Instance.ConfigData.GetProduction(statePOI.ProductionID, statePOI.Level, true);
		
		// The check is strictly greater, so a cost of 5 with 5 premium in the wallet collects,
		// while a cost of 5 with 4 in the wallet opens "outOfPremium".
		if (statePOI.GetRequiredPremiumForCollect() > StateWallet.Inst.Premium)
		{
			// Not enough Premium
            UIShowHide.AuxChangeLayout("outOfPremium", true);
		}
		else
		{
            AudioGroupID audioGroup = AudioGroupID.UI;
            AudioID audioClipID = AudioID.CollectResource;
            
            SingletonMonoPersistent<AudioController>.Instance.PlayClip(audioGroup, audioClipID, 1f);
            GameCollectProdcutionByUid.DoIt(statePOI.UID, production.ProducedAmount, statePOI.GetRequiredPremiumForCollect());
            
            // change layout
            UIShowHide.AuxChangeLayout("map", true);
		}
	
        // Raised after either branch, so listeners refresh even when the player only reached the
        // out-of-premium layout.
        UIMapEvents.NotifyUpdateInventory();
	}
}
