/*
 * Shows the items unlocked at the player's current level. OnEnable acts only when the layout is
 * "levelupPopUp": it plays a jingle, builds the list and subscribes so the list is rebuilt after
 * each asset-bundle load. OnDisable unsubscribes, clears the grid and turns the asset-loading
 * popup back on. Init hides everything, collects matching items and adds cells through InitItems.
 * It reveals the content only once the asset bundle manager is idle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class UILevelupPopup : MonoBehaviour
{
    [SerializeField]
    private Text m_levelText = null;

    [SerializeField]
    private Text m_emptyLevelText = null;

    [SerializeField]
    private GameObject m_uiLevelUpPrefab = null;

    [SerializeField]
    private Transform m_grid = null;

    [SerializeField]
    private GameObject m_content = null;

    [SerializeField]
    private GameObject m_emptyContent = null;

    [SerializeField]
    private GameObject m_infoText = null;

    [SerializeField]
    ScrollRect m_scrollRect = null;

    ///
    /// Asserts
    ///
	protected void Awake()
    {
        DebugUtils.Assert(m_levelText != null, "m_levelText");
        DebugUtils.Assert(m_emptyLevelText != null, "m_emptyLevelText");
        DebugUtils.Assert(m_uiLevelUpPrefab != null, "m_uiLevelUpPrefab");
        DebugUtils.Assert(m_grid != null, "m_grid");
        DebugUtils.Assert(m_scrollRect != null, "m_scrollRect");
        DebugUtils.Assert(m_content != null, "m_content");
        DebugUtils.Assert(m_emptyContent != null, "m_emptyContent");
        DebugUtils.Assert(m_infoText != null, "m_infoText");
    }

	protected void OnEnable()
    {
        if (!SingletonMonoPersistent<GameApplication>.Created)
        {
            return;
        }

        if (UIShowHide.CurrentLayout == "levelupPopUp")
        {
            SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Jingles, AudioID.LevelUp, 1.0f);
            Init();

            // A value of 1 puts the scroll view at its top.
            m_scrollRect.verticalNormalizedPosition = 1.0f;

            UIMapEvents.OnAssetBundleLoaded += OnAssetBundleLoaded;
        }
    }

	protected void OnDisable()
    {
        if (!SingletonMonoPersistent<GameApplication>.Created)
        {
            return;
        }

        UIMapEvents.OnAssetBundleLoaded -= OnAssetBundleLoaded;

        m_grid.DeleteAllChildObjects();

        // Init leaves the loading popup disabled when bundles were still busy, so closing restores
        // it here.
        SingletonMono<UIAssetLoadingPopup>.Instance.EnableAssetLoadingPopup(true);
    }

    private void OnAssetBundleLoaded()
    {
        Init();
    }

    public void CloseClicked()
    {
        SingletonMono<MapMain>.Instance.ClickSound();

        UIShowHide.AuxChangeLayout("back");
    }

    private void Init()
    {
        int icount = 0;
        int dcount = 0;

        // The loading popup stays off while the list builds. It is turned back on only when
        // bundles are idle; otherwise a later OnAssetBundleLoaded call runs Init again.
        SingletonMono<UIAssetLoadingPopup>.Instance.EnableAssetLoadingPopup(false);

        m_grid.gameObject.SetActive(false);
        m_content.gameObject.SetActive(false);
        m_emptyContent.gameObject.SetActive(false);
        m_infoText.gameObject.SetActive(false);
        m_grid.DeleteAllChildObjects();

        // Set the level in the text components
        m_emptyLevelText.text = m_levelText.text = LS.Format("tr.ui.levelup_text_0", StateData.Inst.Level.ToString());

        // An item is new if its minimum level equals the current level, it has one of the four
        // shown types, and FindPreviousLevel returns null for its ID.
        var newStuff = ConfigData.Inst.Items.FindAll(i => (i.MinimumLevel == StateData.Inst.Level) && 
                                                          (i.Type == ItemType.Vehicle || i.Type == ItemType.Weapon || i.Type == ItemType.Ability || i.Type == ItemType.Driver) &&
                                                          (StateInventory.Inst.FindPreviousLevel(i.ID) == null));

        // Sorting in reverse string order puts "car.2" before "car.1", so the first entry of each
        // prefix group is the highest.
        newStuff.Sort((x, y) => -string.Compare(x.ID, y.ID));

        // Drivers are counted apart because only vehicles, weapons and abilities make the info
        // text appear.
        dcount += InitItems(newStuff, ItemType.Driver);

        icount += InitItems(newStuff, ItemType.Vehicle);
        icount += InitItems(newStuff, ItemType.Weapon);
        icount += InitItems(newStuff, ItemType.Ability);

        if (SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.IsIdle())
        {
            SingletonMono<UIAssetLoadingPopup>.Instance.EnableAssetLoadingPopup(true);

            if ((dcount > 0) || (icount > 0))
            {
                m_content.gameObject.SetActive(true);
                m_grid.gameObject.SetActive(true);

                // If we have any leveled items we are going to show the info
                m_infoText.SetActive(icount > 0);
            }
            else
            {
                m_emptyContent.SetActive(true);
            }
        }
    }

    private int InitItems(List<ConfigItem> newStuff, ItemType itemType)
    {
        string prevId = null;
        int itemCount = 0;

        for (int i = 0; i < newStuff.Count; i++)
        {
            if (newStuff[i].Type == itemType)
            {
                // A cell is made only when the ID prefix before the first dot differs from the
                // previous list entry. For example, the sorted entries "car.2" and "car.1" give
                // one cell for "car.2".
                if ((prevId == null) || (prevId.Split('.')[0] != newStuff[i].ID.Split('.')[0]))
                {
                    UILevelUpItem levelUpItem = Utilities.InstantiateUIPrefab(m_uiLevelUpPrefab, m_grid, true).GetComponent<UILevelUpItem>();
                    levelUpItem.Init(newStuff[i]);
                    itemCount++;
                }
            }

            // prevId follows every entry, whatever its type, so an entry of another type between
            // two same-prefix entries lets both get cells.
            prevId = newStuff[i].ID;
        }

        return itemCount;
    }

	private void Update()
    {
        if (SingletonMonoPersistent<GameApplication>.Created)
        {
            // Escape closes the popup unless the map layout is current.
            if ((UIShowHide.CurrentLayout != "map") && Input.GetKeyDown(KeyCode.Escape))
            {
                CloseClicked();
            }
        }
    }
}
