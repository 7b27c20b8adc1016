/*
 * Fills a popup with one entry per driver item from config, skipping the turret and HQ drivers,
 * and shows each entry's level lock and whether it is already in the convoy. Entries are rebuilt
 * on enable, but only while the driverPopup layout is current. A click puts the driver into the
 * slot given by SetSlot, or into a free slot, and swaps it with that slot's occupant. If this
 * leaves the driver's old slot empty, the first unlocked driver not in the convoy fills it, and
 * the layout then changes back. Escape also goes back while the map layout is not current.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// UI driver popup.
/// </summary>
public class UIDriverPopup : SingletonMono<UIDriverPopup>
{
    [SerializeField]
    GameObject m_driverPrefab;
    [SerializeField]
    RectTransform m_drivers;

    /// <summary>
    /// -1 means no slot was chosen, and DriverClicked then asks the convoy for a free one. Only
    /// SetSlot changes this value, so it persists across clicks.
    /// </summary>
    int m_slot = -1;

    void Awake()
    {
        base.Awake();
        DebugUtils.Assert(m_driverPrefab != null, "m_driverPrefab");
        DebugUtils.Assert(m_drivers != null, "m_drivers");
    }

    void OnEnable()
    {
        // Does nothing until the application singleton exists, since the rebuild reads config and
        // convoy state.
        if (SingletonMonoPersistent<GameApplication>.Created == false)
        {
            return;
        }
        // The object can be enabled under other layouts; entries are rebuilt only for the driver
        // popup layout.
        if (UIShowHide.CurrentLayout.Equals("driverPopup") == false)
        {
            return;
        }
        InitDrivers();
    }

    /// <summary>
    /// Sets the slot.
    /// </summary>
    /// <param name="slot">Slot.</param>
    public void SetSlot(int slot)
    {
        m_slot = slot;
    }

    void InitDrivers()
    {
        // Clears earlier entries so repeated enables do not stack duplicates.
        Utilities.DeleteAllChildObjects(m_drivers);
        List<ConfigItem> cis = ConfigData.Inst.Items.FindAll(
            delegate(ConfigItem x) {
                return x.Type == ItemType.Driver;
            });

        foreach (ConfigItem ci in cis)
        {
            if (ci.ID.Equals(UIPaths.DriverTurret))
            {
                continue;
            }
            if (ci.ID.Equals(UIPaths.DriverHQ))
            {
                continue;
            }
            ConfigDriver configDriver = ConfigData.Inst.GetDriver(ci.ID);
            // A driver item with no driver config is skipped rather than shown.
            DebugUtils.DevAssert(configDriver != null, "configDriver null");
            if (configDriver == null)
            {
                continue;
            }
            // Null when no convoy slot holds this driver; this sets the Equipped marker below.
            StateDriver stateDriver = StateConvoy.Inst.Drivers.Find(
                delegate (StateDriver x) {
                    return (x.DriverID == configDriver.ID);
                });
            GameObject go = Utilities.InstantiateUIPrefab(m_driverPrefab, m_drivers, true);
            UIDriver uiDriver = go.GetComponent<UIDriver>();
            if (uiDriver != null)
            {
                if (ci != null)
                {
                    uiDriver.Image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PORTRAITS + ci.InventoryIconSmall);
                    uiDriver.Name.text = LS.Get(ci.Text);
                }

                uiDriver.Stat.text = LS.Get("tr.driver_stat." + configDriver.Stat.ToString().ToLower()) + " " + LS.Get(configDriver.ValueText);
                uiDriver.SetID(configDriver.ID);

                // For example, level 4 with MinimumLevel 5 locks the entry, disables its button,
                // shows the required level and greys the portrait; level 5 unlocks it.
                bool lockDriver = StateData.Inst.Level < ci.MinimumLevel;
                uiDriver.GetComponent<Button>().interactable = !lockDriver;
                uiDriver.LockImage.enabled = lockDriver;
                uiDriver.LockLevel.enabled = lockDriver;
                uiDriver.LockLevel.text = ci.MinimumLevel.ToString();
                uiDriver.Image.material.SetFloat("_GrayScale", lockDriver ? 1 : 0);

                uiDriver.Equipped.SetActive(stateDriver != null);
            }
        }
    }
		
    /// <summary>
    /// Driver clicked.
    /// </summary>
    /// <param name="id">Identifier.</param>
    public void DriverClicked(string id)
    {
        SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.CollectResource, 1.0f);

        // The slot from SetSlot is used first, and a free slot is looked up only when none was
        // set. If the result is -1, no assignment happens below.
        int slot = m_slot;
        if (slot == -1)
        {
            slot = StateConvoy.Inst.FindFreeDriverSlot();
        }

        // This is the slot already holding the clicked driver, or -1 when no slot holds it.
        int driverIndex = StateConvoy.Inst.FindDriverIndex(id);
        // Clicking a driver that already sits in the target slot changes nothing here.
        if (driverIndex != slot && slot != -1)
        {
            // For example, driver A sits in slot 0 and is clicked for slot 2, which holds B. B
            // moves into slot 0 and then A goes into slot 2. If slot 2 was empty, slot 0 is
            // cleared instead.
            if (driverIndex != -1)
            {
                if (string.IsNullOrEmpty(StateConvoy.Inst.Drivers[slot].DriverID) == false)
                {
                    GameExchangeDriverCommand.DoIt(driverIndex, StateConvoy.Inst.Drivers[slot].DriverID);
                }
                else
                {
                    StateConvoy.Inst.Drivers[driverIndex].DriverID = string.Empty;
                }
            }
            GameExchangeDriverCommand.DoIt(slot, id);
        }

        // This refills the driver's old slot if the move emptied it. It uses the first config
        // driver that is unlocked and not in the convoy, stops after one assignment, and leaves
        // the slot empty if no driver qualifies.
        if (driverIndex != -1)
        {
            if (string.IsNullOrEmpty(StateConvoy.Inst.Drivers[driverIndex].DriverID))
            {
                List<ConfigItem> cis = ConfigData.Inst.Items.FindAll(
                    delegate(ConfigItem x) {
                        return x.Type == ItemType.Driver;
                    });

                foreach (ConfigItem ci in cis)
                {
                    if (ci.ID.Equals(UIPaths.DriverTurret))
                    {
                        continue;
                    }
                    if (ci.ID.Equals(UIPaths.DriverHQ))
                    {
                        continue;
                    }

                    if (StateData.Inst.Level >= ci.MinimumLevel)
                    {
                        ConfigDriver configDriver = ConfigData.Inst.GetDriver(ci.ID);
                        DebugUtils.DevAssert(configDriver != null, "configDriver null");
                        if (configDriver == null)
                        {
                            continue;
                        }
                        StateDriver stateDriver = StateConvoy.Inst.Drivers.Find(
                            delegate (StateDriver x) {
                                return (x.DriverID == configDriver.ID);
                            });
                        if (stateDriver == null)
                        {
                            GameExchangeDriverCommand.DoIt(driverIndex, configDriver.ID);
                            break;
                        }
                    }
                }
            }
        }
        // The layout changes back after every click, whether or not a slot changed.
        UIShowHide.AuxChangeLayout("back", true);
    }

    void Update()
    {
        if (SingletonMonoPersistent<GameApplication>.Created == false)
        {
            return;
        }
        // Escape leaves the popup only while the map layout is not current.
        if (UIShowHide.CurrentLayout != "map")
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                SingletonMono<UIMap>.Instance.ClickSound();
                UIShowHide.AuxChangeLayout("back", true);
            }
        }
    }
}
