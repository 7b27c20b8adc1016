/*
 * Offers to finish a blocked action for premium currency when resources are missing. The current
 * layout picks the context: the production layout uses the building upgrade and point UID stored
 * statically on UIProductionPopup, and any other layout uses the recipe ID stored on
 * UIWorkshopPanel. OnEnable shows the premium cost on the button, GetNowClicked spends it through
 * a game command, and Escape backs out of the layout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMissingResourcesPopup : MonoBehaviour, UIShowHideChildrenLayerIfc
{
    [SerializeField]
    private Text    m_getNowButtonText;
    
    protected void Awake()
    {
        DebugUtils.Assert(m_getNowButtonText != null, "m_getNowButtonText");
    }

    /// <summary>
    /// Runs each time the popup is shown, so the price is recomputed from context that must be set
    /// before the layout change; the asserts check that it was.
    /// </summary>
    protected void OnEnable()
    { 
        // Systems are not setup yet
        if (!SingletonMonoPersistent<GameApplication>.Created) {
            return;
        }

        if (UIShowHide.CurrentLayout == Layout.productionMissingResourcesPopUp) {
            DebugUtils.Assert(UIProductionPopup.BuildUpgradeMissingRes != null, "UIProductionPopup.BuildUpgradeMissingRes");
            m_getNowButtonText.text = LS.Format(LSKeys.UiMissingResources0GetNow, UIProductionPopup.BuildUpgradeMissingRes.GetRequiredPremium());
        } else {
            DebugUtils.Assert(!string.IsNullOrEmpty(UIWorkshopPanel.RecipeIDMissingRes), "UIWorkshopPanel.RecipeIDMissingRes");
            var recipe = ConfigData.Inst.GetRecipe(UIWorkshopPanel.RecipeIDMissingRes);
            m_getNowButtonText.text = LS.Format(LSKeys.UiMissingResources0GetNow, recipe.GetRequiredPremium());
        }
	}

    public void GetNowClicked()
    {
        SingletonMono<MapMain>.Instance.ClickSound();

        if (UIShowHide.CurrentLayout == Layout.productionMissingResourcesPopUp) {
            DebugUtils.Assert(UIProductionPopup.BuildUpgradeMissingRes != null, "UIProductionPopup.BuildUpgradeMissingRes");
            DebugUtils.Assert(!String.IsNullOrEmpty(UIProductionPopup.BuildUpgradeMissingResPoiUID), "UIProductionPopup.BuildUpgradeMissingRes");

            int premiumRequired = UIProductionPopup.BuildUpgradeMissingRes.GetRequiredPremium();
            // Premium is compared before any command runs: a cost of 50 with 30 in the wallet
            // opens the out-of-premium layout and nothing is spent, while with 50 or more the
            // upgrade runs and the popup closes.
            if (premiumRequired > StateWallet.Inst.Premium) {
                UIShowHide.AuxChangeLayout(Layout.outOfPremium, true);
            } else {
                GameUpgradeProductionByUid.DoIt(UIProductionPopup.BuildUpgradeMissingResPoiUID, UIProductionPopup.BuildUpgradeMissingRes, premiumRequired);
                // Update all, due to chained upgrade
                UIMapEvents.NotifyUpdateInventory();
                UIShowHide.AuxChangeLayout(Layout.back, true);
            }
        } else {
            DebugUtils.Assert(!String.IsNullOrEmpty(UIWorkshopPanel.RecipeIDMissingRes), "UIWorkshopPanel.RecipeIDMissingRes");
            var recipe = ConfigData.Inst.GetRecipe(UIWorkshopPanel.RecipeIDMissingRes);
            int premiumRequired = recipe.GetRequiredPremium();
            if (premiumRequired > StateWallet.Inst.Premium) {
                UIShowHide.AuxChangeLayout(Layout.outOfPremium, true);
            } else {
                SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.CollectResource, 1.0f);
                GameStartRecipeCommand.DoIt(UIWorkshopPanel.RecipeIDMissingRes, premiumRequired);
                UIShowHide.AuxChangeLayout(Layout.back, true);
            }
        }
        // Inventory listeners are notified on every path, including the out-of-premium one where
        // nothing was spent.
        UIMapEvents.NotifyUpdateInventory();
    }

	protected void Update()
	{
        // Systems are not setup yet
        if (!SingletonMonoPersistent<GameApplication>.Created) {
            return;
        }

        // Escape is ignored while the map layout is current, so it only backs out of an open popup
        // layout.
        if (UIShowHide.CurrentLayout != Layout.map) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                SingletonMono<UIMap>.Instance.ClickSound();
                UIShowHide.AuxChangeLayout(Layout.back, true);
            }
        }
	}

    /// <summary>
    /// Explicit interface member so the layer system can reach this component's GameObject.
    /// </summary>
    UnityEngine.GameObject UIShowHideChildrenLayerIfc.gameObject { get { return gameObject; } }

    // UIShowHideChildrenLayerIfc
    //
    private HashSet<string> m_layers = new HashSet<string>();
    public HashSet<string> Layers { get { return m_layers; } }
}
