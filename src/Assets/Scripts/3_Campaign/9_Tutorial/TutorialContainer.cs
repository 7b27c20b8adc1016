/*
 * A named group of tutorial items that registers itself through TutorialEvents when constructed.
 * Items are added in order: a Root item becomes the current root, and later non-root items become
 * its children until End clears it, so Add builds at most two levels. Add also marks an item
 * completed when the manager's saved TutorialState holds "#containerID,itemID", and stores it in
 * the manager's AllTutorials map. The container also tracks active items and a wait list of
 * delayed items, and CompleteActive reports a parent root complete once all its children are.
 */
using System;
using System.Collections.Generic;

public class TutorialContainer
{
	/// <summary>
	/// An item with its delay and the time counted toward it so far.
	/// </summary>
	public class WaitListItem
	{
		public TutorialItem ti;
		public float delay;
		public float timePassed;
	}

	private string m_id;
	/// <summary>
	/// A one-shot skip flag set by Add(bool).
	/// </summary>
	private bool m_addTutorialItem = true;
	List<TutorialItem> m_items;
	TutorialItem m_rootItem;
	List<TutorialItem> m_activeItems;
	List<WaitListItem> m_waitList;
	bool m_paused;
	
	public TutorialContainer( string id )
	{
		m_id = id;
		m_items = new List<TutorialItem>();
		m_rootItem = null;
		m_activeItems = new List<TutorialItem>();
		m_waitList = new List<WaitListItem>();
		
		TutorialEvents.NotifyRegisterTutorial( this );
	}
	
	public string ID
	{
		get{return m_id;}
	}
	
	public List<TutorialItem> Items
	{
		get{return m_items;}
	}

	public List<TutorialItem> ActiveItems
	{
		get{return m_activeItems;}
	}
	
	public List<WaitListItem> WaitList
	{
		get{return m_waitList;}
		set{m_waitList = value;}
	}
	
	/// <summary>
	/// After Add(false), this call drops the item and sets the flag again, so only the next item is
	/// skipped.
	/// </summary>
	public void Add( TutorialItem ti )
	{
		if( !m_addTutorialItem ) //control through FTUE controller
		{
			m_addTutorialItem = true;
			return;
		}

		//check for duplicates!!!
		for(int i = 0; i < SingletonMono<TutorialManager>.Instance.Tutorials.Count; i++)
		{
			CheckDuplicateItems( SingletonMono<TutorialManager>.Instance.Tutorials[i].Items, ti ); 
		}

		DebugUtils.DevAssert( !ti.ID.Contains("^") && !ti.ID.Contains("#") && !ti.ID.Contains("/") && !ti.ID.Contains(","), "#, / and , not allowed in tut ID" );

		// The item takes the container's pause state at the time it is added; later Paused calls
		// do not update items already added.
		ti.Paused = m_paused;
		ti.Container = this;
		
		if( ti.Type != TutorialItem.TI_Type.Root && m_rootItem != null )
		{
			m_rootItem.Children.Add(ti);
			ti.Parent = m_rootItem;
		}
		else
		{
			m_items.Add(ti);

			if( ti.Type == TutorialItem.TI_Type.Root )
			{
				m_rootItem = ti;
			}
		}

		// Example: container "intro" with item "move" gives "#intro,move", which is matched
		// exactly against each TutorialState entry.
		string item = "#" + ID + "," + ti.ID;

		string finder = Array.Find(SingletonMono<TutorialManager>.Instance.TutorialState, (string i) => { return i.Equals(item); });
		if( finder != null )
		{
			ti.Completed = true;
		}

		// A later item with the same ID replaces the earlier entry.
		SingletonMono<TutorialManager>.Instance.AllTutorials[ti.ID] = ti;
	}
	
	public void Add( bool addFlag )
	{
		m_addTutorialItem = addFlag;
	}

	//the message can be slow because we check for duplicates
	//iterates over all of the tutorials and their sub items
	void CheckDuplicateItems(List<TutorialItem> items, TutorialItem tiOriginal)
	{
		for (int j = 0; j < items.Count; j++)
		{
			TutorialItem tiCheck = items[j];
			DebugUtils.DevAssert(tiCheck.ID != tiOriginal.ID, "ti id [ " + tiOriginal.ID + " ] already exists in :" + tiCheck.Container.ID);

			if (tiCheck.Type == TutorialItem.TI_Type.Root)
			{
				CheckDuplicateItems(tiCheck.Children, tiOriginal);
			}
		}
	}

	//to remove all "#tcid, tiid" entires per tiid or ~tcid for all the ti's under the tcID
	public void ResetItems( List<TutorialItem> items, string tiID )
	{
		for(int i = 0; i < items.Count; i++)
		{
			TutorialItem item = items[i];

			if (item.ID == tiID || tiID == null)
			{
				item.Executed = false;
				item.Completed = false;
			}

			if( item.Type == TutorialItem.TI_Type.Root )
			{
				ResetItems( item.Children, tiID );
			}
		}
	}

	public void End()
	{
		m_rootItem = null;
	}
	
	//last item of a root or last item in m_items object mark fallthrough
	//add's current knowledge that subsequent dialogs should always show up
	public void Fallthrough()
	{
		if( m_rootItem != null )
		{
			if( m_rootItem.Children.Count > 0 )
			{
				m_rootItem.Children[ m_rootItem.Children.Count - 1 ].Fallthrough = true;
			}
		}
		else
		{
			if( m_items.Count > 0 )
			{
				m_items[ m_items.Count - 1 ].Fallthrough = true;
			}
		}
	}
	
	public void Paused(bool paused)
	{
		m_paused = paused;
	}

	/// <summary>
	/// This overload skips items already active; the list overload adds each uncompleted item
	/// without checking for duplicates.
	/// </summary>
	public void AddActive(TutorialItem ti)
	{
		if(!m_activeItems.Contains(ti))
		{
			m_activeItems.Add(ti);	
		}
	}

	public void AddActive(List<TutorialItem>list)
	{
		for(int i = 0; i < list.Count; i++)
		{
			TutorialItem item = list[i];

			if( item.Completed == false )
			{
				m_activeItems.Add( item );
			}
		}
	}

	//If top-level ti is not active, then check the ti's parent to see if it's also complete
	public void CompleteActive(TutorialItem ti)
	{
		int index = m_activeItems.FindIndex((TutorialItem item) => { return item == ti; });

		if(index != -1)
		{
			m_activeItems.RemoveAt(index);
		}

		ti.Completed = true;

		if(ti.Type != TutorialItem.TI_Type.Root)
		{
			TutorialItem parentTi = ti.Parent;

			if(parentTi != null)
			{
				if(parentTi.Completed == false)
				{
					bool finished = true;
					
					for (int i = 0; i < parentTi.Children.Count; i++)
					{
						if ( parentTi.Children[i].Completed == false )
						{
							finished = false;
							break;
						}
					}
					
					if( finished == true )
					{
						TutorialEvents.NotifyTutorialCompleted( parentTi.ID );
					}
				}
			}
		}
	}
	
	//should only be used for root objects.  
	public TutorialItem GetTutorialItem(string id)
	{
		TutorialItem item = m_items.Find((TutorialItem ti) => { return ti.ID == id; });
		
		if( item == null )
		{
			for( int i = 0; i < m_items.Count; i++ )
			{
				if(m_items[i].Type == TutorialItem.TI_Type.Root)
				{
					item = m_items[i].Children.Find((TutorialItem ti) => { return ti.ID == id; });
					
					if( item != null )
					{
						return item;
					}
				}
			}
		}
		
		return item;
	}
	
	public TutorialItem GetActiveTutorialItem(string id)
	{
		return m_activeItems.Find((TutorialItem ti) => 
		                          { 
			if( ti.ID == id )
			{
				return true;
			}
			
			return false;
		} );
	}
	
	/// <summary>
	/// Matches only a top-level Root item with this ID.
	/// </summary>
	public TutorialItem GetRootTutorialItem(string id) //used within FTUE.Controller::CheckTutorials
	{
		return m_items.Find((TutorialItem ti) => 
		                    { 
			if( ti.ID == id && ti.Type == TutorialItem.TI_Type.Root )
			{
				return true;
			}
			
			return false;
		} );
	}
}
