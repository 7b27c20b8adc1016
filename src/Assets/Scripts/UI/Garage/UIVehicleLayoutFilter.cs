/*
 * Singleton header of the garage vehicle list. It owns the title text, the selected-button
 * highlight that UIVehicleFilter tabs reparent, and the selection Mode those tabs read.
 * NotifyFilterChange sets an upper-cased localized title for the filter, and BackClicked resets
 * the shared filter to Unlocked before leaving the layout. Each frame, UICommon.ActiveWorkshopItem
 * refreshes the work-in-progress widgets.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIVehicleLayoutFilter : SingletonMono<UIVehicleLayoutFilter>
{
    public enum VehicleMode
    {
        Normal,
        SelectVehicle,
        SelectTurret
    }

    [SerializeField] private Text m_titleText;
    [SerializeField] private RectTransform m_selectedButton;
    [SerializeField] private UIItemRender m_wipItem;
    [SerializeField] private Image m_wipAbilityImage;
    [SerializeField] private GameObject m_wipProgressGroup;
    [SerializeField] private GameObject m_wipGlow;
    [SerializeField] private Image m_wipProgressBar;
    [SerializeField] private Text m_wipProgressTimer;

    /// <summary>
    /// Defaults to Normal. UIVehicleFilter shows its background and badges only in that mode.
    /// </summary>
    private VehicleMode m_mode;

    public RectTransform SelectedButton { get { return m_selectedButton; } }

	public VehicleMode Mode { get { return m_mode; } set { m_mode = value; } }

	protected void Awake()
    {
        base.Awake();
        
        DebugUtils.Assert(m_titleText != null, "m_titleText");
        DebugUtils.Assert(m_selectedButton != null, "m_selectedButton");
        DebugUtils.Assert(m_wipItem != null, "m_wipItem");
        DebugUtils.Assert(m_wipAbilityImage != null, "m_wipAbilityImage");
        DebugUtils.Assert(m_wipProgressGroup != null, "m_wipProgressGroup");
        DebugUtils.Assert(m_wipGlow != null, "m_wipGlow");
        DebugUtils.Assert(m_wipProgressBar != null, "m_wipProgressBar");
        DebugUtils.Assert(m_wipProgressTimer != null, "m_wipProgressTimer");
    }

    private void OnEnable()
    {
        if (!GameApplication.Created || SingletonMono<TutorialManager>.Created == false)
        {
            return;
        }
    }

    private void OnDisable()
    {
        if (!GameApplication.Created || SingletonMono<TutorialManager>.Created == false)
        {
            return;
        }
    }

    private void Update()
    {
        UICommon.ActiveWorkshopItem(m_wipGlow, m_wipProgressGroup, m_wipProgressTimer, m_wipProgressBar, m_wipItem, m_wipAbilityImage);
    }

    public void BackClicked()
    {
		SingletonMono<UIMap>.Instance.ClickSound();
        SingletonMonoUI<UIWorkshopLayout>.Instance.ResetActiveScrollRectPos();
        // The reset happens before the layout change, so tabs that are enabled later push Unlocked
        // back through NotifyFilterChange.
        UIVehicleFilter.CurrentFilter = VehicleFilter.Unlocked;

        // The back tutorial step counts only after the build-second-vehicle tracker step is
        // completed.
        if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.build_second_vehicle"))
        {
			TutorialEvents.NotifyTutorialCompleted("mt.workshop.back");
		}

		UIShowHide.AuxChangeLayout("back", true);
    }

    public void NotifyFilterChange(VehicleFilter filter)
    {
        // Any filter without a case here leaves the previous title text unchanged.
        switch (filter)
        {
            case VehicleFilter.Unlocked:
                m_titleText.text = LS.Get("tr.ui.garage_popup_unlocked_units").ToUpper();
                break;

            case VehicleFilter.Recon:
                m_titleText.text = LS.Get("tr.ui.garage_popup_recon_units").ToUpper();
                break;

            case VehicleFilter.Armored:
                m_titleText.text = LS.Get("tr.ui.garage_popup_armored_units").ToUpper();
                break;

            case VehicleFilter.Artillery:
                m_titleText.text = LS.Get("tr.ui.garage_popup_artillery_units").ToUpper();
                break;

            case VehicleFilter.Assault:
                m_titleText.text = LS.Get("tr.ui.garage_popup_assault_units").ToUpper();
                break;

            case VehicleFilter.Support:
                m_titleText.text = LS.Get("tr.ui.garage_popup_support_units").ToUpper();
                break;

            case VehicleFilter.Bunker:
                m_titleText.text = LS.Get("tr.ui.garage_popup_bunker_units").ToUpper();
                break;
        }
    }

    public void ProgressClicked()
    {
        // The finish-upgrade popup opens only while a crafting recipe exists, since
        // UIUsePremiumPopup reads Recipes[0] as soon as it is enabled.
        if (StateCrafting.Inst.Recipes.Count > 0)
        {
            SingletonMono<UIMap>.Instance.ClickSound();
            UIShowHide.AuxChangeLayout("finishUpgradePopUp", true);
        }
    }
}
