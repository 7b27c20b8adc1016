/*
 * Drives one garage filter tab. Clicking a tab stores its filter in a static field that every tab
 * shares, then tells the workshop layout and the UIVehicleLayoutFilter singleton. On each UI or
 * inventory update, the tab whose filter is current moves the shared selected-button highlight
 * under its own background image. Each frame, a tab that is not current shows an upgrade badge for
 * its vehicle class while the mode is Normal. Event handlers are added in OnEnable and removed in
 * OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIVehicleFilter : MonoBehaviour
{
    // these have to synch w/ UIVehicleFilter.CurrentClass
    public static readonly string[] VehicleFilterIDs = new string[] {
        "tr.ui.garage_popup_all_units",
        "tr.ui.garage_popup_active_units",
        "tr.ui.garage_popup_armored_units",
        "tr.ui.garage_popup_recon_units",
        "tr.ui.garage_popup_artillery_units",
        "tr.ui.garage_popup_assault_units",
        "tr.ui.garage_popup_support_units",
        "tr.ui.garage_popup_hq_units",
        "tr.ui.garage_popup_bunker_units"
    };

    [SerializeField] private VehicleFilter m_myFilter;
    [SerializeField] private Image m_notification;
    [SerializeField] private Image m_notificationCantBuild;
    [SerializeField] private Image m_bgButtonImage;

    /// <summary>
    /// Static, so all tab instances read and write one current filter; it starts at Unlocked.
    /// </summary>
    public static VehicleFilter m_currentFilter = VehicleFilter.Unlocked;
    public static VehicleFilter CurrentFilter { get { return m_currentFilter; } set { m_currentFilter = value; } }
    public static VehicleClass CurrentClass { get { return VehicleFilterToVehicleClass(m_currentFilter); } }
    
    // conversion val => class used in InvalidVehicleDialog
    public static VehicleClass VehicleFilterToVehicleClass(VehicleFilter gf)
    {
        // The mapping goes by enum member name: a filter whose name is also a VehicleClass member
        // maps to that member, and any other filter gives None.
        if(!System.Enum.IsDefined(typeof(VehicleClass), gf.ToString()))
        {
            return VehicleClass.None;
        }

        return Utilities.EnumParse<VehicleClass>(gf.ToString());
    }

    public void ButtonClicked()
    {
		SingletonMono<UIMap>.Instance.ClickSound();
		SingletonMonoUI<UIWorkshopLayout>.Instance.ResetActiveScrollRectPos();

        // The tab tutorial step is reported only once the tracker tabs tutorial is already
        // completed.
        if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.tabs"))
        {
            TutorialEvents.NotifyTutorialCompleted("mt.workshop.tabs.tab");
        }

        // This is set before the notifications below, so OnUpdateUI handlers comparing
        // CurrentFilter see the new value and the clicked tab takes the highlight.
        m_currentFilter = m_myFilter;

        UIMapEvents.NotifyUpdateUI();
        SingletonMonoUI<UIWorkshopLayout>.Instance.NotifyFilterChange(m_myFilter);
        SingletonMono<UIVehicleLayoutFilter>.Instance.NotifyFilterChange(m_myFilter);
    }

    protected void Start()
    {
        DebugUtils.Assert(m_bgButtonImage != null, "m_bgButtonImage");
        DebugUtils.Assert(m_notification != null, "m_notification");
        DebugUtils.Assert(m_notificationCantBuild != null, "m_notificationCantBuild");

        OnUpdateUI();

        if(m_notification != null)
        {
            m_notification.gameObject.SetActive(false);
        }
        if(GameApplication.Created)
        {
			// This runs only once the game application exists, and pushes the shared filter so the
			// layout title matches it.
			SingletonMono<UIVehicleLayoutFilter>.Instance.NotifyFilterChange( m_currentFilter );
		}
	}

	protected void OnEnable()
    {
        UIMapEvents.OnUpdateInventory += OnUpdateInventory;
        UIMapEvents.OnUpdateUI += OnUpdateUI;

        // The background image hosts the selected highlight, and it is visible only in Normal
        // mode.
        m_bgButtonImage.gameObject.SetActive( SingletonMono<UIVehicleLayoutFilter>.Instance.Mode == UIVehicleLayoutFilter.VehicleMode.Normal );

        if (GameApplication.Created)
        {
            SingletonMono<UIVehicleLayoutFilter>.Instance.NotifyFilterChange( m_currentFilter );
        }
	}

    protected void OnDisable()
    {
        UIMapEvents.OnUpdateInventory -= OnUpdateInventory;
        UIMapEvents.OnUpdateUI -= OnUpdateUI;
    }

    public void OnUpdateInventory()
    {
        // find the selected button and reparent it to our Image, since we're active
        if (CurrentFilter == m_myFilter)
        {
            // worldPositionStays false keeps the highlight's local layout values, and sibling
            // index 0 draws it behind the tab's other children.
            SingletonMono<UIVehicleLayoutFilter>.Instance.SelectedButton.SetParent(m_bgButtonImage.transform, false);
            SingletonMono<UIVehicleLayoutFilter>.Instance.SelectedButton.SetSiblingIndex(0);
        }
    }

    public void OnUpdateUI()
    {
        OnUpdateInventory();
    }

    private void Update()
    {
        if (!SingletonMono<UIMap>.Created || !SingletonMono<UIVehicleLayoutFilter>.Created)
        {
            return;
        }

        if (SingletonMono<UIMap>.Instance.VehicleClassUpgrades == null)
        {
            return;
        }

        bool normalUpgrades = false;
        bool mrUpgrades = false;

        // The Unlocked tab uses the overall active totals. Every other tab indexes the per-class
        // arrays with the integer value of its mapped VehicleClass.
        if (m_myFilter == VehicleFilter.Unlocked)
        {
            normalUpgrades = SingletonMono<UIMap>.Instance.ActiveVehicleUpgrades > 0;
            mrUpgrades = SingletonMono<UIMap>.Instance.ActiveVehicleUpgradesMR > 0;
        }
        else
        {
            normalUpgrades = SingletonMono<UIMap>.Instance.VehicleClassUpgrades[(int)VehicleFilterToVehicleClass(m_myFilter)] > 0;
            // The MR badge is suppressed whenever the normal badge applies, so a tab shows at most
            // one badge.
            mrUpgrades = !normalUpgrades && SingletonMono<UIMap>.Instance.VehicleClassUpgradesMR[(int)VehicleFilterToVehicleClass(m_myFilter)] > 0;
        }

        if (m_notification != null)
        {
            m_notification.gameObject.SetActive(normalUpgrades && m_myFilter != m_currentFilter && SingletonMono<UIVehicleLayoutFilter>.Instance.Mode == UIVehicleLayoutFilter.VehicleMode.Normal);
        }
        if (m_notificationCantBuild != null)
        {
            m_notificationCantBuild.gameObject.SetActive( mrUpgrades && m_myFilter != m_currentFilter && SingletonMono<UIVehicleLayoutFilter>.Instance.Mode == UIVehicleLayoutFilter.VehicleMode.Normal);
        }   
    }

    /// <summary>
    /// Sets the shared filter without sending any notification, unlike ButtonClicked.
    /// </summary>
    public static void SetCurrent(VehicleFilter vf)
    {
        m_currentFilter = vf;
    }
}               
