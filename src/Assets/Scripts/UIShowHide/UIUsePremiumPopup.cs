/*
 * Confirms spending premium currency either to finish the first crafting recipe or to finish a
 * vehicle repair. The current UIShowHide layout name, finishUpgradePopUp or premiumRepairPopUp,
 * decides which case applies in every method. OnEnable sets the texts, resolves the item ID and
 * renders the item through ShowBuild. Update recomputes the price each frame and closes the popup
 * once the price is zero or below. BuyClicked checks the wallet, then either opens the
 * out-of-premium layout or issues the collect or repair command.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIUsePremiumPopup : MonoBehaviour
{
    [SerializeField] private Text m_titleText;
    [SerializeField] private Text m_subtitleText;               // Ex.  "x01:43:08s will be shaved off the wait time! Use x102 premium?" 
    [SerializeField] private Text m_premiumText;
    [SerializeField] private UIItemRender m_garageItem;         // garage item being built
    [SerializeField] private Image m_abilityImage;              // ability image
    [SerializeField] private Text m_itemText;                   // name of garage item/ability

    /// <summary>
    /// This is the price shown on screen, recomputed every frame by Update. The crafting branch of
    /// BuyClicked passes this last computed value to the collect command.
    /// </summary>
    private int m_maxPremium;
    private string m_itemID;
    /// <summary>
    /// Filled only by UpdateRepairCost, and read by BuyClicked when it issues the repair command.
    /// </summary>
    private int m_repairAmount;
    private int m_repairCost;

    protected void Awake()
    {
        DebugUtils.Assert(m_titleText != null, "m_titleText");
        DebugUtils.Assert(m_subtitleText != null, "m_titleText");
        DebugUtils.Assert(m_premiumText != null, "m_premiumText");
        DebugUtils.Assert(m_garageItem != null, "m_garageItem");
        DebugUtils.Assert(m_abilityImage != null, "m_abilityImage");
        DebugUtils.Assert(m_itemText != null, "m_itemText");
    }


    protected void OnEnable()
    {
        if(!GameApplication.Created)
        {
            return;
        }
        if (UIShowHide.CurrentLayout.Equals("finishUpgradePopUp"))
        {
            m_titleText.text = LS.Get("tr.ui.finish_upgrade_title");
            m_subtitleText.text = LS.Get("tr.ui.finish_upgrade_subtitle");

            m_itemID = null;

            DebugUtils.Assert(StateCrafting.Inst.Recipes.Count > 0, "no recipes in use premium popup");
            StateRecipe stateRecipe = StateCrafting.Inst.Recipes[0];
            ConfigRecipe recipe = ConfigData.Inst.GetRecipe(stateRecipe.RecipeID);

            DebugUtils.Assert(recipe.GetOutputs().Length > 0, "verifier should have checked for zero output");
            // The first output of the first recipe decides which item the popup displays.
            ConfigRecipeItem output = recipe.GetOutputs()[0];
            m_itemID = output.m_resourceID;

            ShowBuild();
        }
        else if (UIShowHide.CurrentLayout.Equals("premiumRepairPopUp"))
        {
            m_titleText.text = LS.Get("tr.ui.premium_repair_title");
            m_subtitleText.text = LS.Get("tr.ui.premium_repair_subtitle");

			DebugUtils.Assert(!string.IsNullOrEmpty(SingletonMonoUI<UICampButtons>.Instance.RepairVehicleUid), "no vehicle to repair in use premium popup");
            StateVehicle stateVehicle = StateGarage.Inst.FindByUID(SingletonMonoUI<UICampButtons>.Instance.RepairVehicleUid);
            DebugUtils.Assert(stateVehicle != null, "no statevehicle in repair in use premium popup");
            m_itemID = stateVehicle.VehicleID;

            // Called here only so it fills the repair amount and cost fields; its return value is
            // not used.
            UpdateRepairCost(stateVehicle);

            ShowBuild();
        }
        else
        {
            DebugUtils.Assert(false, "wrong layout in use premium popup");
        }
    }

    public void CloseClicked()
    {
		SingletonMono<MapMain>.Instance.ClickSound();
		UIShowHide.AuxChangeLayout("back", true);
    }

    protected void Update()
    {
        // Reset each frame, so an unrecognized layout leaves 0 and the check below closes the
        // popup.
        m_maxPremium = 0;

        if (UIShowHide.CurrentLayout.Equals("finishUpgradePopUp"))
        {
            DebugUtils.Assert(StateCrafting.Inst.Recipes.Count > 0, "no recipes in use premium popup");
            StateRecipe stateRecipe = StateCrafting.Inst.Recipes[0];
            m_maxPremium = stateRecipe.RequiredPremium;
        }
        else if (UIShowHide.CurrentLayout.Equals("premiumRepairPopUp"))
        {
			DebugUtils.Assert(!string.IsNullOrEmpty(SingletonMonoUI<UICampButtons>.Instance.RepairVehicleUid), "no vehicle to repair in use premium popup");
            StateVehicle stateVehicle = StateGarage.Inst.FindByUID(SingletonMonoUI<UICampButtons>.Instance.RepairVehicleUid);
            DebugUtils.Assert(stateVehicle != null, "no statevehicle in repair in use premium popup");
            m_maxPremium = UpdateRepairCost(stateVehicle);
        }
        else
        {
            DebugUtils.Assert(false, "wrong layout in use premium popup");
        }

        // Zero or below means nothing is left to pay. Either the recipe's required premium has
        // dropped to zero, or UpdateRepairCost returned -1 because the vehicle is no longer at
        // zero health with repair time left.
        if (m_maxPremium <= 0)
        {
			UIShowHide.AuxChangeLayout("back", true);
        }

        m_premiumText.text = m_maxPremium.ToString();

        // Escape closes the popup unless the map layout is current.
        if (UIShowHide.CurrentLayout != "map" && Input.GetKeyDown(KeyCode.Escape))
        {
            SingletonMono<UIMap>.Instance.ClickSound();
            UIShowHide.AuxChangeLayout("back", true);
        }
    }

    private int UpdateRepairCost(StateVehicle stateVehicle)
    {
        // Repair is priced only for a vehicle at zero health with repair time remaining, and
        // StateData.SecondsToPremium converts the remaining seconds. In any other case it returns
        // -1, and the stored amount and cost keep their earlier values.
        float timeLeft = stateVehicle.TotalRepairTimeLeft;
        int health = stateVehicle.TrueHealth;

        if (health == 0 && timeLeft > 0)
        {
            m_repairAmount = stateVehicle.TrueRepairAmount;
            m_repairCost = StateData.SecondsToPremium(timeLeft);
            return m_repairCost;
        }
        return -1;
    }

    public void BuyClicked()
    {
		SingletonMono<MapMain>.Instance.ClickSound();
		if (UIShowHide.CurrentLayout.Equals("finishUpgradePopUp"))
        {
            DebugUtils.Assert(StateCrafting.Inst.Recipes.Count > 0, "no recipes in use premium popup");
            StateRecipe stateRecipe = StateCrafting.Inst.Recipes[0];

            // The affordability check uses the recipe's current required premium.
            if (stateRecipe.RequiredPremium > StateWallet.Inst.Premium)
            {
                UIShowHide.AuxChangeLayout("outOfPremium", true);
            } else
            {
                SingletonMono<MapTutorial>.Instance.CompleteCollectVehicle();

                ConfigRecipe configRecipe = ConfigData.Inst.GetRecipe(stateRecipe.RecipeID);
                if (configRecipe != null)
                {
                    ConfigRecipeItem configRecipeOutputItem = configRecipe.GetOutputs()[0];
                    if (configRecipeOutputItem != null)
                    {
                        ConfigItem configItem = ConfigData.Inst.GetItem(configRecipeOutputItem.m_resourceID);
                        if (configItem != null)
                        {
                            m_itemText.text = LS.Format(configItem.Text, string.Empty);

                            // For a level-1 vehicle, a driver line is chosen by appending a random
                            // index 0 to 4 to the talk key, since the integer Random.Range
                            // excludes its maximum.
                            int level = ConfigItem.ParseLevel(configItem.ID);
                            if (configItem.Type == ItemType.Vehicle && level == 1)
                            {
                                int talkIndex = UnityEngine.Random.Range(0, 5);
                                SingletonMono<UIDriverButtons>.Instance.AddDriverTalk(LS.Format("tr.driver_talk.new_vehicle" + 
                                    talkIndex.ToString(), LS.Get(configItem.Text)));
                                SingletonMono<UIDriverButtons>.Instance.ShowNotification();
                                SingletonMonoUI<UICampButtons>.Instance.ShowNotification();
                            }
                        }
                    }
                }

                // show a popup
                UICollectPopup.CollectableItemType type = UICollectPopup.CollectableItemType.Ability;
                // The type stays Ability when the item is neither a weapon nor a vehicle.
                if (ConfigData.Inst.IsAWeapon(m_itemID))
                {
                    type = UICollectPopup.CollectableItemType.Weapon;
                } else if (ConfigData.Inst.IsAVehicle(m_itemID))
                {
                    type = UICollectPopup.CollectableItemType.Vehicle;
                }
                // The collect popup receives the ID returned by ConfigItem.ParseBaseID, not the
                // full item ID.
                SingletonMonoUI<UICollectPopup>.Instance.AddCollectableItem(ConfigItem.ParseBaseID(m_itemID), type, false);

                // The command runs after the notifications and the collect popup entry are queued,
                // and then the popup returns to the previous layout.
                GameCollectRecipeCommand.DoIt(stateRecipe.RecipeID, m_maxPremium);
                UIShowHide.AuxChangeLayout("back", true);
            }
        } else if (UIShowHide.CurrentLayout.Equals("premiumRepairPopUp"))
        {
            // The cost is recomputed right before charging, so it reflects the repair time
            // remaining at the moment of the click.
            UpdateRepairCost(StateGarage.Inst.FindByUID(SingletonMonoUI<UICampButtons>.Instance.RepairVehicleUid));

            if (m_repairCost > StateWallet.Inst.Premium)
            {
                UIShowHide.AuxChangeLayout("outOfPremium", true);
            }
            else
            {
				GameRepairVehicleCommand.DoIt(SingletonMonoUI<UICampButtons>.Instance.RepairVehicleUid, 
										m_repairAmount, m_repairCost);
                UIShowHide.AuxChangeLayout("back", true);
            }
        }
        else
        {
            DebugUtils.Assert(false, "should be in use premium popup");
        }
    }

    private void ShowBuild()
    {
        // Both display widgets start hidden, and only the one matching the item type is
        // re-enabled. Items of any other type show neither widget and keep the previous name text.
        m_garageItem.gameObject.SetActive(false);
        m_abilityImage.gameObject.SetActive(false);

        ConfigItem configItem = ConfigData.Inst.GetItem(m_itemID);
        if (configItem.Type == ItemType.Vehicle || configItem.Type == ItemType.Weapon || configItem.Type == ItemType.Ability)
        {
            // Builds the localized name, then the level label, then the level parsed from the ID,
            // all separated by single spaces.
            m_itemText.text = LS.Format(configItem.Text) + " " + LS.Get("tr.lvl") + " " + ConfigItem.ParseLevel(m_itemID).ToString();

            ConfigWeapon weapon;

            switch (configItem.Type)
            {
                case ItemType.Vehicle:
                    ConfigVehicle vehicle = ConfigData.Inst.GetVehicle(configItem.ID);
                    // A vehicle is rendered together with the weapon from its base weapon slot 0.
                    weapon = ConfigData.Inst.GetWeapon(vehicle.GetBaseWeapon(0).ID);
                    m_garageItem.gameObject.SetActive(true);
                    m_garageItem.Init(configItem.ID, weapon);
                    m_garageItem.ManualUpdate();
                    break;

                case ItemType.Weapon:
                    m_garageItem.gameObject.SetActive(true);
                    weapon = ConfigData.Inst.GetWeapon(configItem.ID);
                    m_garageItem.Init(null, weapon);
                    m_garageItem.ManualUpdate();
                    break;

                case ItemType.Ability:
                    m_abilityImage.gameObject.SetActive(true);
                    m_abilityImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem.InventoryIconSmall);
                    break;
            }
        }
    }
}
