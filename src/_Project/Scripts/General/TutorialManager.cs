/*
 * Runs the tutorial flow. Containers register through TutorialEvents, and the IDs of opened
 * containers are kept as a stack in m_activeTutorials with the top at index 0. Triggering an item
 * runs it through its create and show delegates. Completing an item hides and destroys it and runs
 * the next active item. Wait-list timers and UI IDs registered by screen elements can also drive
 * execution. After each change, completed and active items are written to StateData as
 * '/'-separated "#container,item" strings and saved.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class TutorialManager : SingletonMono<TutorialManager>
{
	public enum TutorialEdge
	{
		Left = 0,
		Top,
		Right,
		Bottom,
        ScreenOffset,
        MapEnemyLeft,
        MapEnemyRight,
        MapNodeLeft,
        MapNodeRight,
    }

    public class TutorialUIID
	{
		public string ID;
		public UITutorialID uiTutorialID;	//external object with UITutorialID script. can be null if it was the ever a UI control
		public TutorialEdge tutorialEdge;
		/// <summary>
		/// Only the edge, offset and screen offsets are stored here; none of them is read within
		/// this class.
		/// </summary>
		public float tutorialOffset;		/* 
												0-1 along the edge
												For top/bottom*aspect and for left/right*(1f/aspect),
												0 gives corner, 0.5 in the middle and 1 at the other corner.
											*/
		public UnityEngine.Transform parent;
		public float screenOffsetX = 0;
		public float screenOffsetY = 0;
	}

	/// <summary>
	/// Read once from StateData.ActiveTutorials on the first enable and replayed later by
	/// ExecutePreviouslyActive.
	/// </summary>
	private string m_previousTutorials;

	private List<TutorialContainer> m_tutorials = new List<TutorialContainer>();
	public List<TutorialContainer> Tutorials { get { return m_tutorials; } }

	private List<TutorialUIID> m_uiIDs = new List<TutorialUIID>();			//list of all UIIDs that are registered, changes at runtime
	public  List<TutorialUIID> UIIDs { get { return m_uiIDs; } }

	private List<string> m_activeTutorials = new List<string>();	//id's of the tutorial containers opened (last is top), changes during run time

	/// <summary>
	/// Cache of the persisted completed IDs. It is split lazily on first read and extended in
	/// UpdateTutorialState with each newly completed ID.
	/// </summary>
	private string[] m_tutorialState;
	public string[] TutorialState
	{
		get
		{
			if(m_tutorialState == null)
			{
				m_tutorialState = StateData.Inst.CompletedTutorials.Split('/');
			}
			return m_tutorialState;
		}
	}

	/// <summary>
	/// Maps an item ID to its TutorialItem and is used for lookups by TutorialTrigger. No code here
	/// adds entries to it.
	/// </summary>
	private Hashtable m_allTutorials = new Hashtable();
	public Hashtable AllTutorials { get { return m_allTutorials; } }

	void OnEnable()
	{
        // The subscriptions are made only when GameApplication exists and its TutorialInEditor
        // flag is set. OnDisable uses the same check so that it removes exactly what was added.
        if (SingletonMonoPersistent<GameApplication>.Created && SingletonMonoPersistent<GameApplication>.Instance.TutorialInEditor)
        {
            TutorialEvents.OnRegisterTutorial += OnRegisterTutorial;
            TutorialEvents.OnTutorialReset += OnTutorialReset;
            TutorialEvents.OnTutorialTrigger += OnTutorialTrigger;
            TutorialEvents.OnTutorialTryTrigger += OnTutorialTryTrigger;
            TutorialEvents.OnTutorialPush += OnTutorialPush;
            TutorialEvents.OnTutorialPop += OnTutorialPop;
            TutorialEvents.OnTutorialCompleted += OnTutorialCompleted;

            #region Execute from previous states

            if (m_previousTutorials == null) { m_previousTutorials = StateData.Inst.ActiveTutorials; }

            #endregion
        }
	}

	void OnDisable()
	{
		if (SingletonMonoPersistent<GameApplication>.Created && SingletonMonoPersistent<GameApplication>.Instance.TutorialInEditor)
		{
			TutorialEvents.OnRegisterTutorial -= OnRegisterTutorial;
			TutorialEvents.OnTutorialReset -= OnTutorialReset;
			TutorialEvents.OnTutorialTrigger -= OnTutorialTrigger;
			TutorialEvents.OnTutorialTryTrigger -= OnTutorialTryTrigger;
			TutorialEvents.OnTutorialPush -= OnTutorialPush;
			TutorialEvents.OnTutorialPop -= OnTutorialPop;
			TutorialEvents.OnTutorialCompleted -= OnTutorialCompleted;
		}
	}

	private void OnRegisterTutorial(TutorialContainer tc)
	{
		DebugUtils.DevAssert(m_tutorials.Find((x) => x.ID == tc.ID) == null, "tc id already exists");
		// These characters are separators in the persisted state strings built in
		// CheckTutorialState and parsed in ExecutePreviouslyActive.
		DebugUtils.DevAssert(!tc.ID.Contains("#") && !tc.ID.Contains("/") && !tc.ID.Contains(","), "#, / and , not allowed in tut ID");
		m_tutorials.Add(tc);
	}

	private void OnTutorialReset(string tcID, string id)
	{
		TutorialContainer tc = GetTutorialContainer(tcID);
        DebugUtils.AssertInEditor(tc != null, "can't find tutorial container: " + tcID);
        if (tc != null)
		{
			tc.ResetItems(tc.Items, id);
		}
	}
	private void OnTutorialTryTrigger(string id)
	{
		TutorialTrigger(id, true);
	}
	private void OnTutorialTrigger(string id)
	{
		TutorialTrigger(id, false);
	}
	/// <summary>
	/// Has no effect until a container has been pushed. With ignoreErrors set, which is the try
	/// variant, unknown IDs are skipped without asserting.
	/// </summary>
	private void TutorialTrigger(string id, bool ignoreErrors)
	{
		if (m_activeTutorials.Count <= 0)
		{
			return;
		}

		TutorialItem ti = (TutorialItem)m_allTutorials[id];
		if (ignoreErrors && ti == null) { return; }
		DebugUtils.AssertInEditor(ti != null, "can't find tutorial: " + id);
		TutorialContainer tc = ti != null ? ti.Container : null;

		if (ti != null && !ti.Triggered)
		{
			DebugUtils.AssertInEditor(ignoreErrors || ti.Type == TutorialItem.TI_Type.Root || !ti.Parent.Triggered, "tutorial item parent already triggered: " + tc.ID + " : " + id);
			
			// A child item runs only while its parent root is not already triggered, so a
			// triggered root keeps its children from being triggered on their own.
			if (ti.Type == TutorialItem.TI_Type.Root || !ti.Parent.Triggered)
			{
				bool update = Execute(tc, ti);
				if (!ti.Triggered)
				{
					update = true;
					ti.Triggered = true;
				}
				
				if(update)
				{
					UpdateTutorialState();
				}
			}
		}
	}

	/// <summary>
	/// Returns false for an unregistered ID. Otherwise the current top container's items are
	/// hidden, the new ID becomes the top, and its pending items run.
	/// </summary>
	private bool OnTutorialPush(string tcID)
	{
        if (!TutorialContainerExists(tcID)) { return false; }

        //hide the last one
		if (m_activeTutorials.Count > 0)
		{
			ShowHideTutorials(m_activeTutorials[0], false);
		}

		m_activeTutorials.Insert(0, tcID);

		TutorialContainer tc = GetTutorialContainer(tcID);

		if (tc != null)
		{
			ExecuteFromActiveList(tc);

			//this pushes the empty tutorial containers that are not
			//in the active tutorial list last, so they appear last
			int index = m_tutorials.IndexOf(tc);
			if (index != -1)
			{
				m_tutorials.RemoveAt(index);
				m_tutorials.Insert(0, tc);
			}
		}

		UpdateTutorialState();
		return true;
	}

	private void OnTutorialPop(string tcID)
	{
		if (m_activeTutorials.Count == 0)
		{
			return;
		}
		
		// The ID is removed wherever it sits in the stack, not only at the top.
		int index = m_activeTutorials.FindIndex((string x) => x == tcID);
		DebugUtils.DevAssert(index != -1, "no such tutorial container to pop: " + tcID);
		if (index == -1)
		{
			return;
		}

		string id = m_activeTutorials[index];
		m_activeTutorials.RemoveAt(index);

		TutorialContainer tc = GetTutorialContainer(id);
        DebugUtils.DevAssert(tc != null, "can't find tutorial container: " + tcID);

		//destroy all executed UI elements
		for (int i = 0; i < tc.ActiveItems.Count; ++i)
		{
			TutorialItem ti = tc.ActiveItems[i];
			if(ti.Executed && !ti.Completed)
			{
				if (ti.ShowDelegate != null)
				{
					ti.ShowDelegate(ti, false, false);
				}
                if (ti.DestroyDelegate != null)
                {
                    ti.DestroyDelegate(ti, true);
                }
				// Clearing Executed lets these unfinished items run again if this container is
				// pushed later.
				ti.Executed = false;
			}
		}

		if (m_activeTutorials.Count > 0)
		{
			// The container that is now on top shows its items again.
			ShowHideTutorials(m_activeTutorials[0], true);
		}

		UpdateTutorialState();
	}

	private void ShowHideTutorials(string tcID, bool show)
	{
		// m_tutorialsEnabled is static and only DisableTutorials writes it, setting it to false.
		// After that call, every show request is turned into a hide.
		if(!m_tutorialsEnabled) { show = false; }

		TutorialContainer tc = GetTutorialContainer(tcID);
        DebugUtils.DevAssert(tc != null, "can't find tutorial container: " + tcID);
		for (int i = 0; i < tc.ActiveItems.Count; ++i)
		{
			TutorialItem ti = tc.ActiveItems[i];
			if (ti.ShowDelegate != null)
			{
				ti.ShowDelegate(ti, show, true);
			}
		}
	}

	private static bool m_tutorialsEnabled = true;

	/// <summary>
	/// The id argument appears only in the assert message. The result depends on the top container
	/// alone.
	/// </summary>
	public bool TutorialContainerHasActiveItems(string id)
	{
		if (m_activeTutorials.Count == 0)
		{
            return false;
		}

		string tcID = m_activeTutorials[0];
		TutorialContainer tc = GetTutorialContainer(tcID);
        DebugUtils.AssertInEditor(tc != null, "can't find tutorial container: " + tcID + " for: " + id);
        return (tc.ActiveItems.Count > 0);
	}

	/// <summary>
	/// Containers are searched in m_tutorials order, and only the first one that holds the ID as an
	/// active item, or else as a root item, is completed; the break at the end stops the search.
	/// Completing a root also completes all of its children. The next active item then runs, and
	/// state is saved and analytics logged only if something changed.
	/// </summary>
	private void OnTutorialCompleted(string id)
	{
		if (m_activeTutorials.Count == 0)
		{
			return;
		}
		for (int j = 0; j < m_tutorials.Count; ++j)
		{
			TutorialContainer tc = m_tutorials[j];
			if (tc != null)
			{
				bool complete = false;
				TutorialItem item = tc.GetActiveTutorialItem(id);
				if (item == null)
				{
					item = tc.GetRootTutorialItem(id);
				}
				
				if (item != null)
				{
					if (item.Type == TutorialItem.TI_Type.Root)
					{
						for (int i = 0; i < item.Children.Count; ++i)
						{
							TutorialItem child = item.Children[i];

							if(CompleteItem(tc, child))
							{
								complete = true;
							}
						}
					}

					if(CompleteItem(tc, item))
					{
						complete = true;
					}

					//execute something if there is something to execute
					if (ExecuteFromActiveList(tc))
					{
						complete = true;
					}

					if(complete)
					{
						UpdateTutorialState();
						AnalyticsHub.LogTutorialCompleted(id);
					}
					
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns true if any of the item's flags or containers changed. Having a DestroyDelegate
	/// always counts as a change. Removing the item from the wait list keeps Update from completing
	/// it a second time.
	/// </summary>
	private bool CompleteItem(TutorialContainer tc, TutorialItem ti)
	{
		bool complete = false;

		if (ti.Executed && !ti.Completed)
		{
			if (ti.ShowDelegate != null)
			{
				ti.ShowDelegate(ti, false, false);
			}
			ti.Executed = false;

			complete = true;
		}
		if (ti.Triggered)
		{
			ti.Triggered = false;
			complete = true;
		}
        if (ti.DestroyDelegate != null)
        {
            ti.DestroyDelegate(ti, false);
            complete = true;
        }
		if (!ti.Completed)
		{
			tc.CompleteActive(ti);
			complete = true;
		}

		int waitIndex = tc.WaitList.FindIndex((TutorialContainer.WaitListItem i) => i.ti == ti);
		if (waitIndex != -1)
		{
			tc.WaitList.RemoveAt(waitIndex);
		}

		return complete;
	}

	/// <summary>
	/// Walks the active items in order. It stops at the first item that is already executed and not
	/// fallthrough, and after running an item unless that item is fallthrough. Only the result of
	/// the last Execute is returned.
	/// </summary>
	private bool ExecuteFromActiveList(TutorialContainer tc)
	{
		bool found = false;
		for (int i = 0; i < tc.ActiveItems.Count; ++i)
		{
			if (tc.ActiveItems[i].Executed && !tc.ActiveItems[i].Fallthrough)
			{
				//the first executed item stops execution (every id is there in 'fallthough' is checked)
				break;
			}

			if (!tc.ActiveItems[i].Executed)
			{
				found = Execute(tc, tc.ActiveItems[i]);
			}
			// Execute can change ActiveItems, so the index is checked again before it is used.
			if (i < tc.ActiveItems.Count && !tc.ActiveItems[i].Fallthrough)
			{
				break;
			}
		}
		return found;
	}

	private TutorialContainer GetTutorialContainer(string id)
	{
		TutorialContainer tc = m_tutorials.Find((TutorialContainer x) => x.ID == id);
		return tc;
	}
	private bool TutorialContainerExists(string id)
	{
		return m_tutorials.Find((TutorialContainer tc) => tc.ID == id) != null;
	}

	private bool Execute(TutorialContainer tc, TutorialItem ti)
	{
		bool exec = false;

		// A root adds all of its children to the active list but runs them in order, stopping
		// after the first uncompleted child that is not fallthrough. Completed children are
		// skipped, yet they still set exec to true.
		if (ti.Type == TutorialItem.TI_Type.Root)
		{
			if (!ti.Completed && ti.Children.Count > 0)
			{
				tc.AddActive(ti.Children);

				for (int i = 0; i < ti.Children.Count; ++i)
				{
					if (!ti.Children[i].Completed)
					{
						ExecuteItem(ti.Children[i]);
						if (!ti.Children[i].Fallthrough)
						{
							break;
						}
					}
					exec = true;
				}
			}
		}
		else
		{
			if (!ti.Completed)
			{
				tc.AddActive(ti);
				ExecuteItem(ti);
				exec = true;
			}
		}

		return exec;
	}

	private void ExecuteItem(TutorialItem ti)
	{
		// Executed is set only when the create delegate succeeds. Items whose container is not on
		// top, or that run while tutorials are disabled, are hidden at once.
		if (ti.CreateDelegate(ti))
		{
			ti.Executed = true;
			if(!m_tutorialsEnabled || ti.Container.ID != m_activeTutorials[0])
			{
				//in case it is layed out incorrectly
				if (ti.ShowDelegate != null)
				{
					ti.ShowDelegate(ti, false, true);
				}
			}
		}
	}
	/*
	* uiID = "upper_item/0" - using default sibling order
	* uiID = "rollout/item/1" - using manually supplied sibling order
	*/
	public string RegisterUIID(string uiID, UITutorialID uiTutorialID, TutorialEdge tutorialEdge, float tutorialOffset, UnityEngine.Transform parent, bool allowMultiple, bool useSiblingIndex, float offsetX, float offsetY)
	{
		bool adjustMultiple = true;
		DebugUtils.DevAssert(!string.IsNullOrEmpty(uiID), "empty uiID: " + Utilities.GetGameObjectPath(uiTutorialID.gameObject));

		//add the explicit sibling index for uiID if necessary
		if (useSiblingIndex)
		{
			//normally the first UITutorialSiblingIndex in parents induces uiID so that the siblingIndex follows root relative to the uiID 
			UITutorialSiblingIndex siblingIndexComp = uiTutorialID.gameObject.GetComponentInParent<UITutorialSiblingIndex>();
			DebugUtils.DevAssert(siblingIndexComp != null, "No sibling index: " + uiID + ", " + Utilities.GetGameObjectPath(uiTutorialID.gameObject));
			if (siblingIndexComp != null)
			{
				uiID = uiID + '/' + siblingIndexComp.SiblingIndex;
			}
		}
		else	//calculate the last sibling index
		{
			int maxSiblingIndex = -1;
			TutorialUIID firstUITutorialID = null;
			for (int i = 0; i < m_uiIDs.Count; ++i)
			{
				string uiid = m_uiIDs[i].ID;
				string rootID = uiid;
				int separator = uiid.IndexOf("/");
				if (separator != -1)
				{
					rootID = uiid.Remove(separator);
				}
				if (uiID.Equals(rootID))
				{
					firstUITutorialID = m_uiIDs[i];
					int siblingIndex;
					// For an ID without '/', separator is -1, so the whole ID is parsed. It fails
					// to parse, and the scan stops.
					if (Int32.TryParse(uiid.Substring(separator+1), out siblingIndex))
					{
						maxSiblingIndex = siblingIndex;
					}
					else
					{
						break;
					}
				}
			}

			//add the max sibling index for the supplied uiID
			if (maxSiblingIndex != -1)
			{
				uiID = uiID + '/' + (maxSiblingIndex + 1);
			}
			else if (allowMultiple)
			{
				uiID += "/0";
			}
			else
			{
				if (firstUITutorialID != null)
				{
					// In this branch allowMultiple is false while adjustMultiple is true, so the
					// assert always reports the duplicate.
					DebugUtils.DevAssert(allowMultiple == adjustMultiple, "UIID already registered: " + uiID + ", " + Utilities.GetGameObjectPath(uiTutorialID.gameObject) + ", FIRST: " + Utilities.GetGameObjectPath(firstUITutorialID.uiTutorialID.gameObject));
				}
			}
		}

		TutorialUIID tuiid = new TutorialUIID();
		tuiid.ID = uiID;
		tuiid.uiTutorialID = uiTutorialID;
		tuiid.tutorialEdge = tutorialEdge;
		tuiid.tutorialOffset = tutorialOffset;
		tuiid.parent = parent;
		tuiid.screenOffsetX = offsetX;
		tuiid.screenOffsetY = offsetY;

		m_uiIDs.Add(tuiid);

		if(m_activeTutorials.Count > 0)
		{
			string currentTutorial = m_activeTutorials[0];
			TutorialContainer tc = GetTutorialContainer(currentTutorial);
			if (tc != null)
			{
				//trigger execution					
				ExecuteFromActiveList(tc);
			}
		}

		return uiID;
	}

	/// <summary>
	/// Only the first entry with a matching ID is removed.
	/// </summary>
	public void UnregisterUIID(string uiID)
	{
		int index = m_uiIDs.FindIndex((TutorialUIID item) => item.ID == uiID);
		DebugUtils.AssertInEditor(index != -1, "UI ID not in list: " + uiID);
		if ( index != -1)
		{
			m_uiIDs.RemoveAt(index);
		}
	}

	/// <summary>
	/// Finds the tutorial UIID.
	/// </summary>
	/// <returns>The tutorial UIID.</returns>
	/// <param name="uiID">U ID.</param>
	public TutorialUIID FindUIID(string uiID)
	{
		int index = m_uiIDs.FindIndex((TutorialUIID item) => item.ID == uiID);
		if (index != -1)
		{
			return m_uiIDs[index];
		}

		return null;
	}

	/// <summary>
	/// The item goes on the wait list of its own container, but Update only advances the wait list
	/// of the container on top of the stack.
	/// </summary>
	public void AddToWaitList(TutorialItem ti, float delay)
	{
		DebugUtils.DevAssert(m_activeTutorials.Count > 0, "no active tutorial");

		if (ti.Container != null)
		{
			TutorialContainer.WaitListItem wli = new TutorialContainer.WaitListItem();
			wli.ti = ti;
			wli.delay = delay;
			wli.timePassed = 0f;

			ti.Container.WaitList.Add(wli);
		}
	}
	
	private void Update()
	{
		if (m_activeTutorials.Count > 0)
		{
			TutorialContainer tc = GetTutorialContainer(m_activeTutorials[0]);
            DebugUtils.DevAssert(tc != null, "update: tutorial container not found");
            // A top ID with no registered container is passed to RemoveFirst and nothing else runs
            // this frame.
            if (tc == null) { m_activeTutorials.RemoveFirst(); return; }

			// Paused items count unscaled time, so they keep advancing while the game's time scale
			// is 0. At most one item completes per frame, because completing an item changes the
			// wait list. For example, with a delay of 2 and a frame time of 0.5, the item
			// completes on the fifth frame.
			for (int i = tc.WaitList.Count - 1; i >= 0; i--)
			{
				TutorialContainer.WaitListItem wli = tc.WaitList[i];

				float timePassedDelta = wli.ti.Paused ? Time.unscaledDeltaTime : Time.deltaTime;

				wli.timePassed += timePassedDelta;
				if (wli.timePassed > wli.delay)
				{
					TutorialEvents.NotifyTutorialCompleted(wli.ti.ID);
					break;
				}
			}
		}
    }

    public void CompleteActiveTutorials()
    {
        for (int index = 0; index < m_activeTutorials.Count; ++index)
        {
            TutorialContainer tc = GetTutorialContainer(m_activeTutorials[index]);
            if (tc != null)
            {
                // Going backwards keeps the indices valid if completing an item removes it from
                // ActiveItems.
                for (int i = tc.ActiveItems.Count - 1; i >= 0; i--)
                {
                    TutorialItem ti = tc.ActiveItems[i];
                    TutorialEvents.NotifyTutorialCompleted(ti.ID);
                }
            } 
        }
    }

	void UpdateTutorialState()
	{
		//calculate state for persistency
		string currentState = StateData.Inst.CompletedTutorials;
		string currentTutorial = StateData.Inst.ActiveTutorials;

		List<string> completedTutorials = new List<string>();
		string activeTutorials = string.Empty;

		for (int t = 0; t < m_tutorials.Count; ++t)
		{
			TutorialContainer tc = m_tutorials[t];
			CheckTutorialState(tc, tc.Items, ref completedTutorials, ref activeTutorials);
		}

		// New IDs are appended to the stored string. For example, "#intro,a" plus the new
		// "#intro,b" gives "#intro,a/#intro,b". The active string is rebuilt from scratch each
		// time.
		string newState = StateData.Inst.CompletedTutorials;
		for (int i = 0; i < completedTutorials.Count; ++i)
		{
			if (newState != string.Empty)
			{
				newState += "/";
			}
			newState += completedTutorials[i];
		}

		// Saving happens only when the completed or active string actually changed.
		if ((!newState.Equals(currentState)) || (!activeTutorials.Equals(currentTutorial)))
		{
			m_tutorialState = m_tutorialState.Concat(completedTutorials.ToArray());
            StateData.Inst.CompletedTutorials = newState;
			StateData.Inst.ActiveTutorials = activeTutorials;
            GameSaveTutorialStateCommand.DoIt();
			StateManager.Instance.SaveSettings();
		}
	}

	void CheckTutorialState(TutorialContainer tc, List<TutorialItem> items, ref List<string> completedTutorials, ref string activeTutorials)
	{
		for (int i = 0; i < items.Count; ++i)
		{
			TutorialItem item = items[i];
			// For example, container "combat" and item "swipe" give "#combat,swipe". An ID is
			// added only if it is in neither the cached state nor this call's list.
			string id = '#' + tc.ID + ',' + item.ID;
			if (item.Completed
                && Array.Find(TutorialState, (string ci) => ci.Equals(id)) == null
				&& completedTutorials.Find((string ci) => ci.Equals(id)) == null)
			{
				completedTutorials.Add(id);
			}
				
			if (!item.Completed)
			{
				if (item.Triggered || item.Executed)
				{
					if (activeTutorials != string.Empty)
					{
						activeTutorials += "/";
					}
					activeTutorials += id;
				}
			}

			if (item.Type == TutorialItem.TI_Type.Root)
			{
				// Recursion covers the children of each root item.
				CheckTutorialState(tc, item.Children, ref completedTutorials, ref activeTutorials);
			}
		}
	}

	public void ExecutePreviouslyActive()
	{
		if (!string.IsNullOrEmpty(m_previousTutorials))
		{
			//restart previous state if sav was made with an active tutorial
			string[] active = m_previousTutorials.Split('/');
			for (int i = 0; i < active.Length; ++i)
			{
				if (!string.IsNullOrEmpty(active[i]))
				{
					// Drops the leading '#', so "#combat,swipe" becomes "combat,swipe" and is then
					// split into the container and item IDs. Entries that do not split into
					// exactly two parts are skipped.
					string tutAndId = active[i].Substring(1, active[i].Length-1);
					string[] strs = tutAndId.Split(',');
					if (strs.Length == 2)
					{
						TutorialContainer tc = GetTutorialContainer(strs[0]);
						if (tc != null)
						{
							TutorialItem ti = tc.GetTutorialItem(strs[1]);
							if (ti != null)
							{
								if (!ti.Triggered)
								{
									// The same parent check as TutorialTrigger is applied, but
									// here an active container on the stack is not required.
									if (ti.Type == TutorialItem.TI_Type.Root || !ti.Parent.Triggered)
									{
										Execute(tc, ti);
										ti.Triggered = true;
									}
								}
							}
						}
					}
				}
			}
		}
		UpdateTutorialState();
	}

	public void DisableTutorials()
	{
        m_tutorialsEnabled = false;
        CompleteActiveTutorials();
	}

	/// <summary>
	/// The first container that contains the ID decides the result. An unknown ID returns false.
	/// </summary>
	public bool IsTutorialCompleted(string id)
	{
		for (int j = 0; j < m_tutorials.Count; ++j)
		{
			TutorialContainer tc = m_tutorials[j];
			if (tc != null)
			{
				TutorialItem ti = tc.GetTutorialItem(id);
				if (ti != null)
				{
					return ti.Completed;
				}
			}
		}
		return false;
	}


	/// <summary>
	/// Late registering of UIIDs
	/// 
	/// When we create widgets, some widgets tries to register the UIIDs a bit late due to initialization settings, so if we
	/// inform that we are finished with the bomb widget, call late registers.
	/// </summary>
	/// <param name="go">Go.</param>
	public void LateRegisterUIIDs(UnityEngine.GameObject go)
	{
		// Passing true includes inactive children.
		UITutorialID[] items = go.GetComponentsInChildren<UITutorialID>(true);
		for (int i = 0; i < items.Length; ++i)
		{
			items[i].LateRegisterUIID();
		}
	}
}
