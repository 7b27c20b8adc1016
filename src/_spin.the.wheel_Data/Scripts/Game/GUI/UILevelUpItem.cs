/*
 * Fills one level-up cell from a ConfigItem. It shows a level line for dotted IDs and a visual
 * chosen by item type. Types outside the four cases show no visual and keep the old name text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevelUpItem: MonoBehaviour
{
    [SerializeField]
    private UIItemRender m_itemRender = null;

    [SerializeField]
    private Image m_abilityImage = null;

    [SerializeField]
    private Image m_driverImage = null;

    [SerializeField] 
    private Text m_name = null;

    [SerializeField] 
    private Text m_level = null;

    ///
    /// Asserts
    /// 
    private void Awake()
    {
        DebugUtils.Assert(m_itemRender != null, "m_itemRender");
        DebugUtils.Assert(m_abilityImage != null, "m_abilityImage");
        DebugUtils.Assert(m_driverImage != null, "m_driverImage");
        DebugUtils.Assert(m_name != null, "m_name");
        DebugUtils.Assert(m_level != null, "m_level");
    }

    /// <summary>
    /// Inits the item
    /// </summary>
	public void Init(ConfigItem configItem)
    {
        int itemLevel = 0;

        // Everything is hidden first, so only the visual that the matching case enables appears.
        m_itemRender.gameObject.SetActive(false);
        m_abilityImage.enabled = false;
        m_driverImage.enabled = false;

        // Only IDs containing a dot carry a level, which ConfigItem.ParseLevel reads. Other IDs
        // get an empty level text rather than keeping an old one.
        if (configItem.ID.Contains("."))
        {
            itemLevel = ConfigItem.ParseLevel(configItem.ID);
            m_level.text = LS.Format("tr.ui.levelup_item_level", itemLevel);
        }
        else
        {
            m_level.text = string.Empty;
        }

        switch(configItem.Type)
        {
            case ItemType.Ability:
                {
                    m_abilityImage.enabled = true;
                    // Abilities use the small inventory icon, while drivers use the portrait path
                    // with the full icon.
                    m_abilityImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem.InventoryIconSmall);
                    m_name.text = LS.Format(configItem.Text, string.Empty);
                }
                break;

            case ItemType.Driver:
                {
                    m_driverImage.enabled = true;
                    m_driverImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PORTRAITS + configItem.InventoryIcon);
                    m_name.text = LS.Format(configItem.Text, string.Empty);
                }
                break;

            case ItemType.Weapon:
                {
                    m_name.text = LS.Format(configItem.Text, string.Empty);

                    // The weapon render appears only if the config lookup finds the weapon;
                    // otherwise the cell shows just the name.
                    ConfigWeapon weapon = ConfigData.Inst.GetWeapon(configItem.ID);
                    if(weapon != null)
                    {
                        m_itemRender.gameObject.SetActive(true);
                        m_itemRender.Init(null, weapon);
                        m_itemRender.ManualUpdate();
                    }
                }
                break;

            case ItemType.Vehicle:
                {
                    // Vehicles take the name through LS.Get rather than LS.Format, and the render
                    // is given the item ID instead of a weapon.
                    m_name.text = LS.Get(configItem.Text);

                    m_itemRender.gameObject.SetActive(true);
                    m_itemRender.Init(configItem.ID, null);
                    m_itemRender.ManualUpdate();
                }
                break;
        }
    }
}
