/*
 * Drives one garage item card for a weapon or ability item. Init reads the item's state flags for
 * a base resource id and shows its name, level, description, and stat bars or energy cost. It then
 * shows either the choose/locked buttons (garage and turret-select modes) or the build, upgrade,
 * get-now and missing-resource controls with their recipe requirements. Click handlers open a
 * shared confirmation popup through ShowUpgradeRecipe, recording a PanelMode that UpgradeOkClicked
 * later uses to start or collect the recipe. Update polls the crafting recipe each frame to
 * refresh the countdown, and Init must run first because every handler relies on the ids and flags
 * it stores.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIGarageItemPanel : MonoBehaviour
{
    /// <summary>
    /// Checks that every serialized reference is wired in the inspector, then gives the weapon
    /// image its own material instance.
    /// </summary>
    protected void Awake()
    {
        DebugUtils.Assert(m_text != null, "text");
        DebugUtils.Assert(m_levelText != null, "m_levelText");
        DebugUtils.Assert(m_levelGroup != null, "m_levelGroup");
        DebugUtils.Assert(m_weaponImage != null, "m_weaponImage");
        DebugUtils.Assert(m_upgradeButton != null, "m_upgradeButton");
        DebugUtils.Assert(m_buildButton != null, "m_buildButton");
        DebugUtils.Assert(m_nextBuildLabel != null, "m_nextBuildGroup");
        DebugUtils.Assert(m_nextUpgradeLabel != null, "m_nextUpgradeLabel");
        DebugUtils.Assert(m_buildMissingResLabel != null, "m_buildMissingResLabel");
        DebugUtils.Assert(m_upgradeMissingResLabel != null, "m_upgradeMissingResLabel");
        DebugUtils.Assert(m_getNowButton != null, "m_getNowButton");
        DebugUtils.Assert(m_chooseButton != null, "m_chooseButton");
        DebugUtils.Assert(m_cantChooseButton != null, "m_cantChooseButton");
        DebugUtils.Assert(m_cantChooseLock != null, "m_cantChooseLock");
        DebugUtils.Assert(m_cantChooseLockLevelText != null, "m_cantChooseLockLevelText");
        DebugUtils.Assert(m_chooseButtonText != null, "m_chooseButtonText");
        DebugUtils.Assert(m_collectButton != null, "m_collectButton");
        DebugUtils.Assert(m_energyGroup != null, "m_energyGroup");
        DebugUtils.Assert(m_energyCosts != null, "m_energyCosts");
        DebugUtils.Assert(m_statsGroup != null, "m_statsGroup");
        DebugUtils.Assert(m_dmgGroup != null, "m_dmgGroup");
        DebugUtils.Assert(m_dmgText != null, "m_dmgText");
        DebugUtils.Assert(m_peneGroup != null, "m_peneGroup");
        DebugUtils.Assert(m_peneBar != null, "m_peneBar");
        DebugUtils.Assert(m_rangeGroup != null, "m_rangeGroup");
        DebugUtils.Assert(m_rangeBar != null, "m_rangeBar");
        DebugUtils.Assert(m_accuracyGroup != null, "m_accuracyGroup");
        DebugUtils.Assert(m_accuracyBar != null, "m_accuracyBar");
        DebugUtils.Assert(m_nextBuildText != null, "m_nextBuildText");
        DebugUtils.Assert(m_nextUpgradeText != null, "m_nextUpgradeText");
        DebugUtils.Assert(m_getNowText != null, "m_getNowText");
        DebugUtils.Assert(m_desc != null, "m_desc");
        DebugUtils.Assert(m_weaponRender != null, "m_weaponRender");
        DebugUtils.Assert(m_prefabRecipe != null, "m_prefabRecipe");
        DebugUtils.Assert(m_upgradeContent != null, "m_upgradeContent");
        DebugUtils.Assert(m_getNowCost != null, "m_getNowCost");
        DebugUtils.Assert(m_upgradeCost != null, "m_upgradeCost");
        DebugUtils.Assert(m_upgradeTitle != null, "m_upgradeTitle");
        DebugUtils.Assert(m_getNowItem != null, "m_getNowItem");
        DebugUtils.Assert(m_upgradeCoins != null, "m_upgradeCoins");
        // The loop bounds assume the inspector arrays hold at least three resource slots and seven
        // specialist slots; Init later fills them only up to their actual lengths.
        for (int i = 0; i < 3; i++)
        {
            DebugUtils.Assert(m_upgradeItem[i] != null, "m_upgradeItem");
        }
        for (int i = 0; i < 7; i++)
        {
            DebugUtils.Assert(m_upgradeSpecialist[i] != null, "m_upgradeSpecialist");
        }
        // Only the first stat-upgrade entry is ever used, for the damage or effect gain preview.
        DebugUtils.Assert(m_statUpgradeItem[0] != null, "m_statUpgradeItem");
        DebugUtils.Assert(m_bottomGroup != null, "m_bottomGroup");
        DebugUtils.Assert(m_chooseGroup != null, "m_chooseGroup");
        DebugUtils.Assert(m_buttonOk != null, "m_buttonOk");
        DebugUtils.Assert(m_buttonCancel != null, "m_buttonCancel");
        DebugUtils.Assert(m_abilityImage != null, "m_abilityImage");

        // Copying the material means the _GrayScale changes made in UpdateVehicleImage affect only
        // this card, not every image sharing the original material asset.
        m_weaponImage.material = new Material(m_weaponImage.material);
    }

    /// <summary>
    /// Clears the popup flag each time the panel is enabled, so the
    /// ShowUpgradeRecipe(m_showUpgradeRecipe) call at the end of the next Init hides the popup.
    /// </summary>
    private void OnEnable()
    {
        m_showUpgradeRecipe = false;
    }

    public void Init(InstallationType type, string baseResID)
    {
        // Without a running game application the config and state singletons used below are not
        // available, so the card is left as it was.
        if (!GameApplication.Created)
        {
            return;
        }

        // Resets all per-item state and hides every optional control, so that nothing from a
        // previously shown item leaks into this one; the branches below re-enable only what the
        // new state calls for.
        m_type = type;
        m_resourceID = null;
        m_recipeID = null;
        m_abilityImage.gameObject.SetActive(false);
        m_upgradeButton.SetActive(false);
        m_buildButton.SetActive(false);
        m_nextBuildLabel.SetActive(false);
        m_nextUpgradeLabel.SetActive(false);
        m_buildMissingResLabel.SetActive(false);
        m_upgradeMissingResLabel.SetActive(false);
        m_getNowButton.SetActive(false);
        m_collectButton.SetActive(false);
        m_chooseGroup.SetActive(false);
        m_chooseButton.SetActive(false);
        m_cantChooseButton.SetActive(false);
        m_bottomGroup.SetActive(false);
        m_weaponImage.color = UnityEngine.Color.white;
        m_owned = false;
        m_inProgress = false;
        m_missingResources = false;
        m_installed = false;

        for (int i = 0; i < m_upgradeItem.Length; i++)
        {
            m_upgradeItem[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < m_upgradeSpecialist.Length; i++)
        {
            m_upgradeSpecialist[i].gameObject.SetActive(false);
        }

        // The vehicle is only checked for existence here; if none is selected, Init stops with all
        // controls hidden and the text, stats and popup untouched.
        StateVehicle stateVehicle = StateGarage.Inst.FindByID(UIGarageVehiclePanel.SelectedVehicleID);
        DebugUtils.DevAssert(stateVehicle != null, "no state vehicle UIWeaponScrollContent");
        if (stateVehicle == null)
        {
            return;
        }

        // Get first state
        string itemID;
        // Returns the item's state as bit flags and, through out parameters, the owned resource
        // id, the next item id, the recipe id and the running recipe's UID; a non-null m_recipeUID
        // later makes Update poll the crafting recipe.
        ConfigItem.ItemState state = ConfigItem.GetItemState(baseResID, out m_resourceID, out itemID, out m_recipeID, out m_recipeUID);

        // When nothing is owned yet, the next item id stands in, so the level, text and stats
        // describe the item that could be built.
        if (m_resourceID == null)
        {
            m_resourceID = itemID;
        }

        // Show item info
        string level = string.Empty;
        // The level label is hidden when no id is known, since the level string then stays empty.
        if (m_resourceID != null)
        {
            level = ConfigItem.ParseLevel(m_resourceID).ToString();
        }

        m_levelText.text = level;
        m_levelGroup.SetActive(!string.IsNullOrEmpty(level));

        // Installed and Have both mark the item as owned, which UpdateVehicleImage uses to drop
        // the grayscale effect; the name comes from the owned id.
        if ((state & ConfigItem.ItemState.Installed) != 0)
        {
            m_owned = true;
            ConfigItem configItem = ConfigData.Inst.GetItem(m_resourceID);
            m_text.text = LS.Get(configItem.Text);
        }
        else if ((state & ConfigItem.ItemState.Have) != 0)
        {
            m_owned = true;
            ConfigItem configItem = ConfigData.Inst.GetItem(m_resourceID);
            m_text.text = LS.Get(configItem.Text);
        }
        else if (itemID != null)
        {
            // Not owned: the name comes from the buildable or upgradeable item id instead.
            ConfigItem configItem = ConfigData.Inst.GetItem(itemID);
            m_text.text = LS.Get(configItem.Text);
        }

        // In selection modes only choose/locked controls appear; all build, upgrade and get-now
        // logic in the else branch is skipped.
        if (SingletonMonoUI<UIGarageLayout>.Instance.Mode == UIGarageLayout.GarageMode.Garage ||
            SingletonMonoUI<UIGarageLayout>.Instance.Mode == UIGarageLayout.GarageMode.SelectTurret)
        {
            bool showChoose = (state & ConfigItem.ItemState.Have) != 0;
            m_installed = (state & ConfigItem.ItemState.Installed) != 0;
            m_chooseButton.SetActive(showChoose);
            m_cantChooseButton.SetActive(!showChoose);

            // An already installed item shows the selected caption, and SelectClicked then only
            // navigates back without re-equipping.
            m_chooseButtonText.text = LS.Get(m_installed ? "tr.ui.button_item_selected" : "tr.ui.button_item_choose");
            m_cantChooseLock.SetActiveIfNotActive(false);
            // For an unowned, level-locked item, the lock text is filled with the item's minimum
            // level.
            if ((state & ConfigItem.ItemState.Locked) != 0 && (state & ConfigItem.ItemState.Have) == 0)
            {
                ConfigItem item = ConfigData.Inst.GetItem(itemID);
                m_cantChooseLockLevelText.text = item.MinimumLevel.ToString();
            }
        }
        else
        {
            // Recipe requirements are filled for any build or upgrade state, whether or not
            // resources are missing, so the popup can show what is lacking.
            if ((state & ConfigItem.ItemState.BuildMissingRes) != 0 ||
                (state & ConfigItem.ItemState.CanBuild) != 0 ||
                (state & ConfigItem.ItemState.UpgradeMissingRes) != 0 ||
                (state & ConfigItem.ItemState.CanUpgrade) != 0)
            {
                //  Get reqs
                ConfigRecipe configRecipe = ConfigData.Inst.GetRecipe(m_recipeID);
                // The recipe's own ID replaces the stored one, and UpgradeOkClicked then starts
                // that recipe.
                m_recipeID = configRecipe.ID;
                ConfigRecipeItem[] input = configRecipe.GetInput();
                if (input != null)
                {
                    int countResources = 0;
                    int countSpecialists = 0;
                    // Each input goes to one of three displays: coins to the dedicated coin
                    // widget, specialists to the specialist slots, everything else to the resource
                    // slots. Vehicle, weapon and ability inputs are not shown at all.
                    foreach (ConfigRecipeItem item in input)
                    {
                        ConfigItem configItem = ConfigData.Inst.GetItem(item.m_resourceID);
                        if (ConfigData.Inst.IsAVehicle(configItem.ID) ||
                            ConfigData.Inst.IsAWeapon(configItem.ID) ||
                            ConfigData.Inst.IsAnAbility(configItem.ID))
                        {
                            continue;
                        }
                        if (item.m_resourceID.Equals(UIPaths.ItemCoins))
                        {
                            m_upgradeCoins.Image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem.InventoryIcon);
                            int amount = StateInventory.Inst.GetAmount(configItem.ID);
                            // Text reads required then owned, e.g. 500 coins needed with 320 held
                            // shows "500/320"; progress is 320/500 = 0.64 and the complete flag is
                            // false.
                            m_upgradeCoins.Amount.text = item.m_amount.ToString() + "/" + amount.ToString();
                            m_upgradeCoins.SetProgress(((float)amount / (float)item.m_amount), (amount >= item.m_amount), false);
                            m_upgradeCoins.ShowDescription(false);
                            m_upgradeCoins.gameObject.SetActive(true);
                        }
                        else if (Array.IndexOf(UIPaths.ItemSpecialists, item.m_resourceID) != -1)
                        {
                            // Specialists beyond the number of slots are silently not shown.
                            if (countSpecialists < m_upgradeSpecialist.Length)
                            {
                                UIInventoryItemRecipeSpecialist recipe = m_upgradeSpecialist[countSpecialists];
                                recipe.Image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem.InventoryIcon);
                                int amount = StateInventory.Inst.GetAmount(configItem.ID);
                                recipe.SetProgress((amount >= item.m_amount));
                                m_upgradeSpecialist[countSpecialists].gameObject.SetActive(true);
                                countSpecialists++;
                            }
                        }
                        else
                        {
                            // Resources beyond the number of slots are also dropped; the counter
                            // advances only when a slot is filled.
                            if (countResources < m_upgradeItem.Length)
                            {
                                UIInventoryItemRecipe recipe = m_upgradeItem[countResources];
                                recipe.Image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem.InventoryIcon);
                                int amount = StateInventory.Inst.GetAmount(configItem.ID);
                                // Example: needing 5 with 8 in stock gives progress 1.6 and the
                                // complete flag true, since 8 >= 5.
                                float progress = ((float)amount / (float)item.m_amount);
                                bool show = amount >= item.m_amount;
                                recipe.Amount.text = item.m_amount.ToString() + "/" + amount.ToString();
                                recipe.ShowDescription(false);
                                recipe.SetProgress(progress, show, false);
                                m_upgradeItem[countResources].gameObject.SetActive(true);
                                countResources++;
                            }
                        }
                    }
                }
            }

            // Only the first matching flag in this chain sets the action control, in the order
            // in-progress, collectable, locked, build-missing, upgrade-missing, can-build,
            // can-upgrade; a collectable item gets no control here.
            if ((state & ConfigItem.ItemState.InProgress) != 0)
            {
                StateRecipe recipe = StateCrafting.Inst.FindRecipe(m_recipeID);
                if (recipe != null)
                {
                    m_getNowButton.SetActive(true);
                    // Text is the remaining time on one line and the premium price on the next;
                    // Update keeps both current each frame.
                    m_getNowText.text = Utilities.TimeToString(recipe.TrueFinishedIn) + "\n" + LS.Format("tr.ui.button_get_now_0", recipe.RequiredPremium);
                    m_getNowItem.Image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + ConfigData.Inst.GetItem(UIPaths.ItemPremium).InventoryIcon);
                    m_getNowItem.Amount.text = recipe.RequiredPremium.ToString() + "/" + StateData.Inst.Wallet.Premium.ToString();
                    m_getNowItem.ShowDescription(false);
                    // Missing resources here means too little premium currency; ShowUpgradeRecipe
                    // uses this flag to gray out and disable the OK button.
                    m_missingResources = StateData.Inst.Wallet.Premium < recipe.RequiredPremium;
                    m_getNowItem.SetProgress(((float)StateData.Inst.Wallet.Premium / (float)recipe.RequiredPremium), !m_missingResources, false);
                    m_inProgress = true;
                    m_getNowButton.SetActive(true);
                }
            }
            else if ((state & ConfigItem.ItemState.CanCollect) != 0)
            {
            }
            else if ((state & ConfigItem.ItemState.Locked) != 0)
            {
                // The lock shows the minimum level on the upgrade label for owned items and on the
                // build label otherwise.
                if ((state & ConfigItem.ItemState.Have) != 0)
                {
                    m_nextUpgradeLabel.SetActive(true);
                    ConfigItem item = ConfigData.Inst.GetItem(itemID);
                    m_nextUpgradeText.text = "" + item.MinimumLevel;
                }
                else
                {
                    m_nextBuildLabel.SetActive(true);
                    ConfigItem item = ConfigData.Inst.GetItem(itemID);
                    m_nextBuildText.text = "" + item.MinimumLevel;
                }
            }
            else if ((state & ConfigItem.ItemState.BuildMissingRes) != 0)
            {
                // Both missing-resource states set m_missingResources, so the popup opened from
                // these labels will not allow confirming.
                m_buildMissingResLabel.SetActive(true);
                m_missingResources = true;
            }
            else if ((state & ConfigItem.ItemState.UpgradeMissingRes) != 0)
            {
                m_upgradeMissingResLabel.SetActive(true);
                m_missingResources = true;
            }
            else if ((state & ConfigItem.ItemState.CanBuild) != 0)
            {
                m_buildButton.SetActive(true);
            }
            else if ((state & ConfigItem.ItemState.CanUpgrade) != 0)
            {
                m_upgradeButton.SetActive(true);
            }
        }

        // Stat and energy groups start hidden and are shown only for the ability or weapon branch
        // matched below.
        m_dmgGroup.SetActive(false);
        m_energyCosts.SetActive(false);
        m_energyGroup.SetActive(false);
        m_statsGroup.SetActive(false);
        m_dmgGroup.SetActive(false);
        m_peneGroup.SetActive(false);
        m_rangeGroup.SetActive(false);
        m_accuracyGroup.SetActive(false);

        m_desc.text = null;
        // Falls back to the base id with "1" appended (e.g. base "X" becomes "X1") only when
        // neither an owned nor a next item id was found.
        string configID = (m_resourceID == null) ? baseResID + "1" : m_resourceID;

        // The stat preview starts empty; it is shown later only if a branch writes a non-empty
        // gain text.
        m_statUpgradeItem[0].Amount.text = string.Empty;
        if (configID != null)
        {
            ConfigItem item = ConfigData.Inst.GetItem(configID);
            m_desc.text = LS.Format(item.Description);
            if (ConfigData.Inst.IsAnAbility(configID))
            {
                m_abilityImage.gameObject.SetActive(true);
                m_abilityImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + item.InventoryIconSmall);
                m_energyGroup.SetActive(true);
                m_energyCosts.SetActive(true);
                ConfigAbility ability = ConfigData.Inst.GetAbility(configID);
                // Shows one energy pip per unit of cost, counting child indices from zero: with
                // cost 2 and four children, children 0 and 1 are active and 2 and 3 are hidden.
                for (int i = (m_energyCosts.transform.childCount - 1); i >= 0; i--)
                {
                    m_energyCosts.transform.GetChild(i).gameObject.SetActive(i < ability.Cost);
                }

                // The gain preview compares this ability with the ability produced by its recipe;
                // with no recipe the preview stays empty.
                ConfigRecipe recipe = string.IsNullOrEmpty(m_recipeID) ? null : ConfigData.Inst.GetRecipe(m_recipeID);
                ConfigRecipeItem recipeItem = (recipe != null) ? recipe.GetAbilityOutput() : null;
                if (recipeItem != null)
                {
                    ConfigItem updatedItem = ConfigData.Inst.GetItem(recipeItem.m_resourceID);
                    if (updatedItem != null)
                    {
                        ConfigAbility ability3 = ConfigData.Inst.GetAbility(updatedItem.ID);
                        if (ability3 != null)
                        {
                            // Percent gain rounded to a whole number: effect 20 upgrading to 25
                            // gives round(100 * 5 / 20) = 25.
                            float diff = Mathf.RoundToInt(100 * (ability3.Effect - ability.Effect) / ability.Effect);
                            // Only positive gains are shown, as "+25%"; zero or negative changes
                            // leave the text empty, which hides the entry.
                            m_statUpgradeItem[0].Amount.text = (diff > 0.01f ? ("+" + diff.ToString() + "%") : string.Empty);
                            m_statUpgradeItem[0].Icon.sprite = m_effectIcon;
                        }
                    }
                }
            }
            else if (ConfigData.Inst.IsAWeapon(configID))
            {
                m_statsGroup.SetActive(true);
                m_dmgGroup.SetActive(true);
                m_peneGroup.SetActive(true);
                m_rangeGroup.SetActive(true);
                m_accuracyGroup.SetActive(true);
                ConfigWeapon wpn = ConfigData.Inst.GetWeapon(configID);
                // Hit force is truncated to an integer for display, so 42.9 shows as 42.
                m_dmgText.text = ((int)wpn.HitForce).ToString();
                // Penetration and accuracy are treated as 0–100 values and range as a fraction of
                // the configured maximum range, giving bar fills between 0 and 1 for in-range
                // values.
                m_peneBar.SetBar(wpn.Penetration / 100f);
                m_rangeBar.SetBar(wpn.AttackRange / ConfigConsts.Inst.MaxWeaponAttackRange);
                m_accuracyBar.SetBar(wpn.Accuracy / 100f);
                // Kept for the 3D render and for the per-frame ManualUpdate check in
                // UpdateVehicleImage.
                m_configWeapon = wpn;
                m_statUpgradeItem[0].Amount.text = string.Empty;

                ConfigRecipe recipe = string.IsNullOrEmpty(m_recipeID) ? null : ConfigData.Inst.GetRecipe(m_recipeID);
                ConfigRecipeItem recipeItem = (recipe != null) ? recipe.GetWeaponOutput() : null;
                if (recipeItem != null)
                {
                    ConfigItem updatedItem = ConfigData.Inst.GetItem(recipeItem.m_resourceID);
                    if (updatedItem != null)
                    {
                        ConfigWeapon updatedWeapon = ConfigData.Inst.GetWeapon(updatedItem.ID);
                        if (updatedWeapon != null)
                        {
                            // Shows the current damage plus the rounded gain, e.g. 40 upgrading to
                            // 52.4 gives " 40 + 12"; no gain above 0.01 leaves it empty.
                            m_statUpgradeItem[0].Amount.text = (updatedWeapon.HitForce - wpn.HitForce > 0.01f ? (" " + Mathf.RoundToInt(wpn.HitForce).ToString() + " + " + Mathf.RoundToInt(updatedWeapon.HitForce - wpn.HitForce).ToString()) : string.Empty);
                        }
                        m_statUpgradeItem[0].Icon.sprite = m_damageIcon;
                    }
                }
            }
        }
        // Hides the stat preview whenever neither branch produced a gain text.
        m_statUpgradeItem[0].gameObject.SetActive(m_statUpgradeItem[0].Amount.text != string.Empty);

        //  Update 3d Panel
        if (type == InstallationType.weapon)
        {
            // Only weapons get the 3D render, fed with the weapon config set above; other types
            // hide it.
            m_weaponRender.gameObject.SetActive(true);
            m_weaponRender.Init(null, m_configWeapon);
        }
        else
        {
            m_weaponRender.gameObject.SetActive(false);
        }

        //  Show upgrade/build/getnow panel
        ShowUpgradeRecipe(m_showUpgradeRecipe);

        //  Update image
        UpdateVehicleImage();
    }

    /// <summary>
    /// Per frame: while a recipe UID is known, refreshes the get-now countdown and premium cost,
    /// and reapplies the grayscale state.
    /// </summary>
    protected void Update()
    {
        if (m_recipeUID != null)
        {
            // The lookup uses the recipe id rather than the UID that gates this block.
            StateRecipe stateRecipe = StateCrafting.Inst.FindRecipe(m_recipeID);
            DebugUtils.DevAssert(stateRecipe != null, "stateRecipeID not found: " + m_recipeID);
            if (stateRecipe != null)
            {
                // Once a running recipe reaches zero, the inventory-changed event is raised
                // instead of updating the text; this repeats each frame while the condition holds.
                if (stateRecipe.TrueFinishedIn <= 0 && m_inProgress)
                {
                    UIMapEvents.NotifyUpdateInventory();
                }
                else
                {
                    // Premium balance is read fresh each frame, so the "required/owned" text
                    // follows wallet changes; the progress bar and OK button state are not updated
                    // here.
                    m_getNowText.text = Utilities.TimeToString(stateRecipe.TrueFinishedIn) + "\n" + LS.Format("tr.ui.button_get_now_0", stateRecipe.RequiredPremium);
                    m_getNowItem.Amount.text = stateRecipe.RequiredPremium.ToString() + "/" + StateData.Inst.Wallet.Premium.ToString();
                }
            }
        }
        // Runs every frame, so the grayscale state follows m_owned even between Init calls.
        UpdateVehicleImage();
    }

    /// <summary>
    /// Unowned items are drawn fully grayscale (1.0) on both the 2D image and the 3D render; owned
    /// items use 0.0.
    /// </summary>
    protected void UpdateVehicleImage()
    {
        if (m_owned)
        {
            m_weaponImage.material.SetFloat("_GrayScale", 0.0f);
            m_weaponRender.GrayScale(false);
        }
        else
        {
            m_weaponImage.material.SetFloat("_GrayScale", 1.0f);
            m_weaponRender.GrayScale(true);
        }

        // The 3D render is advanced manually, and only while the garage weapon layout is current
        // and a weapon config has been set.
        if(UIShowHide.CurrentLayout == "garageWeapon" && m_configWeapon != null)
        {
            m_weaponRender.ManualUpdate();
        }
    }

    /// <summary>
    /// Opens the popup in build mode like BuildClicked; the OK button is then disabled because Init
    /// set m_missingResources for this state.
    /// </summary>
    public void BuildMissingResourceClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();

        ShowUpgradeRecipe(true, PanelMode.Build);
    }

    /// <summary>
    /// Same as UpgradeClicked, with OK disabled by the missing-resources flag set in Init.
    /// </summary>
    public void UpgradeMissingResourceClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();

        ShowUpgradeRecipe(true, PanelMode.Upgrade);
    }

    public void BuildClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();

        ShowUpgradeRecipe(true, PanelMode.Build);
    }

    public void UpgradeClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();

        ShowUpgradeRecipe(true, PanelMode.Upgrade);
    }

    /// <summary>
    /// Opens the popup in get-now mode, which shows the premium cost instead of the recipe inputs.
    /// </summary>
    public void GetNowClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();

        ShowUpgradeRecipe(true, PanelMode.GetNow);
    }

    public void CollectClicked()
    {
    }

    /// <summary>
    /// Equips this card's item on the selected vehicle, replacing whatever item of the same type is
    /// currently equipped, then navigates back.
    /// </summary>
    public void SelectClicked()
    {
        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.CollectResource);

        // A missing selected vehicle only triggers the dev assert and does nothing else.
        bool res = !String.IsNullOrEmpty(UIGarageVehiclePanel.SelectedVehicleID);
        DebugUtils.DevAssert(res, "vehicle can't be null");

        if (res)
        {
            StateVehicle stateVehicle = StateGarage.Inst.FindByID(UIGarageVehiclePanel.SelectedVehicleID);
            DebugUtils.DevAssert(stateVehicle != null, "state vehicle is null");
            if (stateVehicle != null)
            {
                // Installed items skip the equip step but still navigate back.
                if (!m_installed)
                {
                    switch (m_type)
                    {
                        case InstallationType.weapon:
                            // The current weapon is unequipped first so the new one can take its
                            // place; an empty slot skips this step.
                            string weapon = stateVehicle.GetEquipedWeapon();
                            if (!String.IsNullOrEmpty(weapon))
                            {
                                GameUnequipItemCommand.DoIt(weapon, stateVehicle.VehicleID, InstallationType.weapon);
                            }
                            break;
                        case InstallationType.ability:
                            string ability = stateVehicle.GetEquipedAbility();
                            if (!String.IsNullOrEmpty(ability))
                            {
                                GameUnequipItemCommand.DoIt(ability, stateVehicle.VehicleID, InstallationType.ability);
                            }
                            break;
                        // An unexpected type only asserts; the equip below still runs.
                        default:
                            DebugUtils.DevAssert(false, "unknown installation type");
                            break;
                    }
                    // Equips the owned resource id resolved by Init, then raises the
                    // inventory-changed event.
                    GameEquipItemCommand.DoIt(m_resourceID, stateVehicle.VehicleID, m_type);
                    UIMapEvents.NotifyUpdateInventory();
                }
                UIShowHide.AuxChangeLayout("back");
            }
        }
    }

    /// <summary>
    /// Confirms the popup according to the mode stored by the last ShowUpgradeRecipe(true, ...)
    /// call.
    /// </summary>
    public void UpgradeOkClicked()
    {
        switch (m_panelMode)
        {
            case PanelMode.Build:
                // Build and upgrade both start the same stored recipe with an identical second
                // argument.
                GameStartRecipeCommand.DoIt(m_recipeID, 0);
                break;
            case PanelMode.Upgrade:
                GameStartRecipeCommand.DoIt(m_recipeID, 0);
                break;
            case PanelMode.GetNow:
                StateRecipe sr = StateCrafting.Inst.FindRecipe(m_recipeID);
                if (sr != null)
                {
                    // The collect popup receives the base id, with the type chosen as weapon if
                    // the resource is a weapon and ability otherwise.
                    SingletonMonoUI<UICollectPopup>.Instance.AddCollectableItem
                                                                           (ConfigItem.ParseBaseID(m_resourceID),
                                                                            ConfigData.Inst.IsAWeapon(m_resourceID) ? UICollectPopup.CollectableItemType.Weapon :
                                                                            UICollectPopup.CollectableItemType.Ability,
                                                                            true);
                    // Collects the running recipe by paying its current premium price, then
                    // switches to the collect popup layout.
                    GameCollectRecipeCommand.DoIt(m_recipeID, sr.RequiredPremium);
                    UIShowHide.AuxChangeLayout("collectPopUp");
                }
                break;
        }
        // Raised for every mode, including get-now with no running recipe.
        UIMapEvents.NotifyUpdateInventory();
    }

    /// <summary>
    /// Hides the popup; m_panelMode keeps its last value because it is only written when showing.
    /// </summary>
    public void UpgradeCancelClicked()
    {
        ShowUpgradeRecipe(false);
    }

    /// <summary>
    /// Shows or hides the confirmation popup and toggles the regular card content in the opposite
    /// way.
    /// </summary>
    private void ShowUpgradeRecipe(bool show, PanelMode panelMode = PanelMode.None)
    {
        // Hiding keeps the last mode, so UpgradeOkClicked still sees the mode chosen when the
        // popup was opened.
        if (show)
        {
            m_panelMode = panelMode;
        }

        m_showUpgradeRecipe = show;
        m_upgradeContent.SetActive(show);
        // Get-now shows the premium cost block; every other mode, including None, shows the recipe
        // input block.
        m_getNowCost.SetActive(show && (panelMode == PanelMode.GetNow));
        m_upgradeCost.SetActive(show && (panelMode != PanelMode.GetNow));
        if (panelMode == PanelMode.Build)
        {
            m_upgradeTitle.text = LS.Get("tr.ui.garage_popup_build");
        }
        else
        {
            if (panelMode == PanelMode.GetNow)
            {
                m_upgradeTitle.text = LS.Get("tr.ui.garage_popup_getnow");
            }
            else
            {
                m_upgradeTitle.text = LS.Get("tr.ui.garage_popup_upgrade");
            }
        }

        // The 3D render fades to 30% alpha behind an open popup and returns to opaque white when
        // it closes.
        m_weaponRender.ImageColor = show ? new Color(1.0f, 1.0f, 1.0f, 0.3f) : Color.white;
        // The stat gain preview is hidden in build mode, since building has no previous level to
        // compare against.
        m_statUpgradeItem[0].gameObject.SetActive((panelMode != PanelMode.Build) && m_statUpgradeItem[0].Amount.text != string.Empty);

        m_text.gameObject.SetActive(!show);
        m_energyGroup.SetActive(!show);
        m_desc.gameObject.SetActive(!show);
        m_statsGroup.gameObject.SetActive(!show);
        // The OK button is grayed out and made non-interactive when Init found missing resources
        // or too little premium.
        m_buttonOk.GetComponent<Image>().material.SetFloat("_GrayScale", (m_missingResources ? 1.0f : 0.0f));
        m_buttonOk.interactable = !m_missingResources;
        m_buttonCancel.interactable = true;
    }

    /// <summary>
    /// Popup modes; None is the default passed when hiding or when Init restores the popup state.
    /// </summary>
    public enum PanelMode
    {
        None = 0,
        Build = 1,
        Upgrade = 2,
        GetNow = 3
    }

    //  Header
    [SerializeField]
    private Text m_text;
    [SerializeField]
    private Text m_levelText;
    [SerializeField]
    private GameObject m_levelGroup;
    [SerializeField]
    private Image m_weaponImage;

    [SerializeField]
    private GameObject m_upgradeButton;
    [SerializeField]
    private GameObject m_buildButton;
    [SerializeField]
    private GameObject m_nextBuildLabel;
    [SerializeField]
    private GameObject m_nextUpgradeLabel;
    [SerializeField]
    private GameObject m_buildMissingResLabel;
    [SerializeField]
    private GameObject m_upgradeMissingResLabel;
    [SerializeField]
    private GameObject m_getNowButton;
    [SerializeField]
    private GameObject m_collectButton;

    [SerializeField]
    private GameObject m_chooseButton;
    [SerializeField]
    private GameObject m_cantChooseButton;
    [SerializeField]
    private GameObject m_cantChooseLock;
    [SerializeField]
    private Text m_cantChooseLockLevelText;
    [SerializeField]
    private Text m_chooseButtonText;

    [SerializeField]
    private Text m_nextBuildText;

    [SerializeField]
    private Text m_nextUpgradeText;

    [SerializeField]
    private Text m_getNowText;

    [SerializeField]
    private UIInventoryItemRecipe m_prefabRecipe;

    [SerializeField]
    private Image m_abilityImage;

    [SerializeField]
    private GameObject m_dmgGroup;
    [SerializeField]
    private Text m_dmgText;

    [SerializeField]
    private GameObject m_peneGroup;
    [SerializeField]
    private UIUnitStatBar m_peneBar;

    [SerializeField]
    private GameObject m_rangeGroup;
    [SerializeField]
    private UIUnitStatBar m_rangeBar;

    [SerializeField]
    private GameObject m_accuracyGroup;
    [SerializeField]
    private UIUnitStatBar m_accuracyBar;

    [SerializeField]
    private GameObject m_statsGroup;

    [SerializeField]
    private GameObject m_energyCosts;
    [SerializeField]
    private GameObject m_energyGroup;

    [SerializeField]
    private Text m_desc;
    [SerializeField]
    private UIItemRender m_weaponRender;


    //  Upgrade Popup
    [SerializeField]
    private GameObject m_upgradeContent;

    [SerializeField]
    private GameObject m_getNowCost;

    [SerializeField]
    private GameObject m_upgradeCost;

    [SerializeField]
    private Text m_upgradeTitle;

    [SerializeField]
    private UIInventoryItemRecipe m_upgradeCoins;

    /// <summary>
    /// Resource requirement slots filled in order from recipe inputs.
    /// </summary>
    [SerializeField]
    private UIInventoryItemRecipe[] m_upgradeItem;

    /// <summary>
    /// Specialist requirement slots, filled separately from the resource slots.
    /// </summary>
    [SerializeField]
    private UIInventoryItemRecipeSpecialist[] m_upgradeSpecialist;

    [SerializeField]
    private UIInventoryItemRecipe m_getNowItem;

    [SerializeField]
    private UIStatUpgradeItem[] m_statUpgradeItem;

    [SerializeField]
    private GameObject m_bottomGroup;

    [SerializeField]
    private GameObject m_chooseGroup;

    [SerializeField]
    private Sprite m_damageIcon;

    [SerializeField]
    private Sprite m_effectIcon;

    [SerializeField]
    private Button m_buttonOk;
    [SerializeField]
    private Button m_buttonCancel;

    /// <summary>
    /// Owned resource id, or the next item id when nothing is owned; used for equipping, stats and
    /// collecting.
    /// </summary>
    private string                          m_resourceID;
    /// <summary>
    /// Recipe to start or collect; replaced by the config recipe ID when requirements are loaded.
    /// </summary>
    private string                          m_recipeID;
    /// <summary>
    /// Non-null while a recipe UID was returned for the item, which makes Update poll the crafting
    /// state.
    /// </summary>
    private string                          m_recipeUID;
    private bool                            m_inProgress;
    private bool                            m_owned;
    /// <summary>
    /// Invalid until Init runs; SelectClicked switches on it to pick what to unequip.
    /// </summary>
    private InstallationType                m_type = InstallationType.Invalid;

    /// <summary>
    /// Set only in the weapon branch of Init.
    /// </summary>
    private ConfigWeapon                    m_configWeapon;
    private PanelMode m_panelMode;
    private bool                            m_showUpgradeRecipe;

    /// <summary>
    /// Computed in Init from the item state or premium balance; read when the popup opens to enable
    /// or disable OK.
    /// </summary>
    private bool m_missingResources;
    /// <summary>
    /// Set only in garage and turret-select modes; when true, SelectClicked skips re-equipping.
    /// </summary>
    private bool m_installed;
}
