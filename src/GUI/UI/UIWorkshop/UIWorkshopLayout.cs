/*
 * Controls the workshop screen. It pushes its tutorial contexts when the screen is enabled inside
 * the workshop layout and pops them when it is disabled. It also stores a horizontal scroll
 * position for later restore, and handles Escape or the back button.
 */
using UnityEngine;

public class UIWorkshopLayout : SingletonMonoUI<UIWorkshopLayout>
{
	#region member variables
	/// <summary>
	/// Each flag records a successful push, so that every pop matches exactly one push and nothing
	/// is pushed twice.
	/// </summary>
	private bool m_helperTutorialPushed = false;
	private bool m_tutorialPushed = false;
	private bool m_haveActiveScrollRectPos = false;
	/// <summary>
	/// Only valid while m_haveActiveScrollRectPos is true; callers must check the return value of
	/// GetActiveScrollRectPos.
	/// </summary>
	private float m_activeScrollRectPos = float.MinValue;
	#endregion

	#region MonoBehaviour
	/// MonoBehaviour.Awake
	private new void Awake()
	{
		base.Awake();
	}

	private void OnEnable()
	{
		// Nothing happens until the application and tutorial manager singletons exist.
		if(!SingletonMonoPersistent<GameApplication>.Created || !SingletonMono<TutorialManager>.Created)
		{
			return;
		}

		if(SingletonMono<MapMain>.Created && UIShowHide.CurrentLayout == "workshop")
		{
			m_helperTutorialPushed = TutorialEvents.NotifyTutorialPush("tc.workshop_helper_tutorial");
			PushTutorial();
		}
	}

	private void PushTutorial()
	{
		if(!m_tutorialPushed)
		{
			m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc.workshop_tutorial");
			// Fire initial tutorial steps if the player has just been upgraded and so should do the initial workshop run thru
			if(SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.build_second_vehicle") &&
			   m_tutorialPushed)
			{
				TutorialEvents.NotifyTutorialTrigger("mt.workshop.start");
				if((SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.build_third_vehicle")))
				{
					TutorialEvents.NotifyTutorialTrigger("mt.workshop.third.start");
				}
				if(StateData.Inst.Level == MapTutorial.WorkshopTabsTutorialTriggerLevel)
				{
					TutorialEvents.NotifyTutorialTrigger("mt.workshop.tabs.start");
				}
			}
		}
	}

	private void PopTutorial()
	{
		if(m_tutorialPushed)
		{
			TutorialEvents.NotifyTutorialPop("tc.workshop_tutorial");
			m_tutorialPushed = false;
		}
	}

	private void OnDisable()
	{
		if(!SingletonMonoPersistent<GameApplication>.Created || !SingletonMono<TutorialManager>.Created)
		{
			return;
		}

		if(SingletonMono<MapMain>.Created)
		{
			PopTutorial();
			if(m_helperTutorialPushed)
			{
				TutorialEvents.NotifyTutorialPop("tc.workshop_helper_tutorial");
				m_helperTutorialPushed = false;
			}
		}
	}

	public void StoreActiveScrollRectPos()
	{
		// Stores the scroll position of the first ScrollRect under this object, or marks the
		// position as unavailable if there is none.
		UnityEngine.UI.ScrollRect ScrollRect = base.gameObject.GetComponentInChildren<UnityEngine.UI.ScrollRect>();
		if(ScrollRect != null)
		{
			m_activeScrollRectPos = ScrollRect.horizontalNormalizedPosition;
			m_haveActiveScrollRectPos = true;
		}
		else
		{
			m_haveActiveScrollRectPos = false;
		}
	}

	public bool GetActiveScrollRectPos(out float pos)
	{
		pos = m_activeScrollRectPos;
		return m_haveActiveScrollRectPos;
	}

	public void ResetActiveScrollRectPos()
	{
		m_haveActiveScrollRectPos = false;
	}

	private void Update()
	{
		// Escape goes back from any layout except the map.
		if (SingletonMonoPersistent<GameApplication>.Created &&
		    UIShowHide.CurrentLayout != "map" &&
		    Input.GetKeyDown(KeyCode.Escape))
		{
			BackClicked();
		}
	}
	#endregion
	public void BackClicked()
	{
		SingletonMono<UIMap>.Instance.ClickSound();
		// Leaving clears the saved scroll position and resets the vehicle filter to Unlocked
		// before changing layout.
		ResetActiveScrollRectPos();
		UIVehicleFilter.CurrentFilter = VehicleFilter.Unlocked;
		UIShowHide.AuxChangeLayout("back", true);
	}

	public void NotifyFilterChange(VehicleFilter filter)
	{
		// The workshop tutorial stays pushed on the Unlocked tab, or on any tab once the tabs
		// tutorial is complete; otherwise it is popped.
		if(filter == VehicleFilter.Unlocked || (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.tabs")))
		{
			PushTutorial();
		}
		else
		{
			PopTutorial();
		}
	}
}
