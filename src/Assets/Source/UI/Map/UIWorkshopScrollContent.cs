/*
 * Fills the workshop's horizontal scroll row with one panel per vehicle and sets its initial
 * scroll position. RebuildPanels keeps base vehicle configs, sorts them by minimum level, and
 * applies the current vehicle filter. It acquires and initializes a panel for each vehicle left,
 * registers the panels with the tutorial, and sets a pending flag. The next LateUpdate uses that
 * flag once to restore a saved scroll position or to center on a chosen panel. Update and
 * LateUpdate both pass the panel list to UIUtils to recheck which panels are visible.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

///////////////////////////////////////////////////////////////////////////////
/// class : UIWorkshopScrollContent
///	This is the horizontal layout content script that goes on the inventory 
///	scroll view (HoriztonalLayoutGroup script).
///////////////////////////////////////////////////////////////////////////////
public class UIWorkshopScrollContent : UIScrollContent
{
	/// <summary>
	/// m_panels and m_panelsSC hold the same objects in the same order, so an index is valid in
	/// both.
	/// </summary>
	List<UIWorkshopPanel> m_panels;     // the attached workshop panels
    List<ScrollRectPanel> m_panelsSC;   // scroll control version of the above

    /// <summary>
    /// Set by RebuildPanels, consumed by one LateUpdate, and cleared on enable.
    /// </summary>
    bool m_pendingSetPos;
    /// <summary>
    /// Holds the number of panels built, so m_vehicleIdx - 1 is the last panel.
    /// </summary>
    int m_vehicleIdx;
    /// <summary>
    /// Index of the last panel whose vehicle is not locked. It is 0 when none is unlocked.
    /// </summary>
    int m_lastUnlockedVehicle;

	///////////////////////////////////////////////////////////////////////////////
	///	func:	Awake
	///////////////////////////////////////////////////////////////////////////////
	protected override void Awake()
	{
		base.Awake();
	}

	///////////////////////////////////////////////////////////////////////////////
	///	func:	Start
	///////////////////////////////////////////////////////////////////////////////
	protected void Start()
	{

	}

	///////////////////////////////////////////////////////////////////////////////
	///	func:	OnEnable
	///////////////////////////////////////////////////////////////////////////////
	void OnEnable()
	{
        base.OnEnable();
        // Drops any repositioning still pending from before the object was disabled.
        m_pendingSetPos = false;
	}

	///////////////////////////////////////////////////////////////////////////////
	///	func:	RebuildPanels
	///////////////////////////////////////////////////////////////////////////////
	protected override void RebuildPanels()
	{
        int panelIdx = 0;
        int lastUnlockedVehicle = 0;

		// The scroll view's object stays inactive while panels are acquired and initialized, and
		// is activated again once the list is built.
		ScrollRect scrollRect = GetComponentInParent<ScrollRect>() as ScrollRect;
		scrollRect.gameObject.SetActive( false );

		// Make a sorted list of vehicles to use for the panels
		List<ConfigVehicle> vehicles = ConfigData.Inst.Vehicles.FindAll( cv => 
			{
				// we only want the actual vehicles
				if ( cv.Size == UnitSize.Invalid )
					return false;

				// we only want .1 of the vehicles
				if ( cv.ID.EndsWith( ".1" ) == false )
					return false;

				// Only configs with a valid size and an ID ending in ".1" are kept. For example,
				// "x.1" stays and "x.2" is dropped.
				return true;
			}
		);

		// create the panels
		m_panels = new List<UIWorkshopPanel>();
		// Sorts ascending by MinimumLevel of the ConfigItem with the same ID. List.Sort is
		// unstable, so vehicles of equal level may come in any order.
		vehicles.Sort( (cva, cvb) => 
			{
				ConfigItem a = ConfigData.Inst.GetItem( cva.ID ), b = ConfigData.Inst.GetItem( cvb.ID );
				if ( a.MinimumLevel < b.MinimumLevel )
					return -1;
				else if ( a.MinimumLevel == b.MinimumLevel )
					return 0;
				return 1;
			}
		);

		for ( int i = 0; i < vehicles.Count; ++i )
		{
			ConfigVehicle cv = vehicles[i];
			string baseId = ConfigItem.ParseBaseID( cv.ID );
			if ( string.IsNullOrEmpty( baseId ) )
				continue;

            string bundleId, fileId, info, code;
            ConfigItem.ItemState state = ConfigItem.GetItemState( baseId, out bundleId, out fileId, out info, out code );
            // A vehicle counts as locked only if it is not owned and the Locked bit is set. An
            // owned vehicle counts as unlocked even when Locked is set.
            bool isLocked = ( ( ( state & ConfigItem.ItemState.Have ) == 0 ) && ( ( state & ConfigItem.ItemState.Locked ) != 0 ) );

			// check to see if this vehicle should be shown by filter settings
			if ( UIVehicleFilter.CurrentFilter == VehicleFilter.Unlocked )
			{
				// The Unlocked filter drops Invalid-class vehicles, Hq vehicles and locked
				// vehicles.
				if ( cv.Class == VehicleClass.Invalid )
					continue;
				if ( cv.Class == VehicleClass.Hq )
					continue;
				if ( isLocked )
					continue;
			}
			else		// class
			{
				// A vehicle is kept when its class equals the selected class. When the selected
				// class is Invalid, Hq vehicles are kept as well. For example, selecting Invalid
				// shows Hq and Invalid-class vehicles only.
				if ( ( UIVehicleFilter.CurrentClass != cv.Class ) && ( ( UIVehicleFilter.CurrentClass != VehicleClass.Invalid ) || ( cv.Class != VehicleClass.Hq ) ) )
					continue;
			}

            // A null object or a missing component skips the vehicle without using up an index.
            GameObject panelObj = Acquire();
			if ( panelObj == null )
				continue;
			UIWorkshopPanel newPanel = panelObj.GetComponent<UIWorkshopPanel>();
			DebugUtils.DevAssert( newPanel != null, "no UIWorkshopPanel" );
			if ( newPanel == null )
				continue;

			newPanel.Init( baseId );
            // panelIdx counts only the panels actually added, so this index matches positions in
            // m_panels.
            if ( !isLocked )
                lastUnlockedVehicle = panelIdx;

			m_panels.Add( newPanel );
			++panelIdx;
		}

		// The same panels, typed as ScrollRectPanel, are passed to the UIUtils positioning and
		// visibility helpers.
		m_panelsSC = m_panels.ConvertAll<ScrollRectPanel>( x => { return x; } );

		scrollRect.gameObject.SetActive( true );

		// register the panels with the tutorial
		for ( int i = 0; i < m_panels.Count; ++i )
			SingletonMono<TutorialManager>.Instance.LateRegisterUIIDs( m_panels[i].gameObject );

		m_vehicleIdx = panelIdx;
        m_lastUnlockedVehicle = lastUnlockedVehicle;
		m_pendingSetPos = true;
	}
		
	///////////////////////////////////////////////////////////////////////////////
	///	func:	Update
	///////////////////////////////////////////////////////////////////////////////
	void Update()
	{
		base.Update();
        CheckPanelVisiblity();
	}

	///////////////////////////////////////////////////////////////////////////////
	///	func:	LateUpdate
	///////////////////////////////////////////////////////////////////////////////
	void LateUpdate()
	{
		// This runs only on the first LateUpdate after a rebuild.
		if ( ! m_pendingSetPos )
			return;

        float scrollRectPos;
        ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
        RectTransform viewPort = transform.parent.GetComponentInParent<RectTransform>();
        HorizontalLayoutGroup contentGroup = GetComponent<HorizontalLayoutGroup>();

        // first priority is the scroll rect position
        if ( SingletonMonoUI<UIWorkshopLayout>.Instance.GetActiveScrollRectPos( out scrollRectPos ) )
            scrollRect.horizontalNormalizedPosition = scrollRectPos;
        else
        {
            // With no saved position, the Unlocked filter centers on the last panel, which is the
            // highest level shown. Other filters center on the last unlocked vehicle.
            if ( UIVehicleFilter.CurrentFilter == VehicleFilter.Unlocked )
                UIUtils.CenterOnPanel( m_vehicleIdx - 1, m_panelsSC, viewPort, scrollRect, contentGroup );
            else
                UIUtils.CenterOnPanel( m_lastUnlockedVehicle, m_panelsSC, viewPort, scrollRect, contentGroup );
        }

        // Visibility is rechecked right after the scroll position changes.
        CheckPanelVisiblity();

        m_pendingSetPos = false;
	}

    void CheckPanelVisiblity()
    {
        // The panel list stays null until the first RebuildPanels.
        if ( m_panelsSC != null )
        {
            RectTransform viewPort = transform.parent.GetComponentInParent<RectTransform>();
            ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
            HorizontalLayoutGroup contentGroup = GetComponent<HorizontalLayoutGroup>();
            UIUtils.CheckScrollRectPanelVisibility( m_panelsSC, viewPort, scrollRect, contentGroup );
        }
    }
}
