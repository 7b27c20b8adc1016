/*
 * One tutorial step, or a Root step that groups child steps. The root constructor creates a
 * children list but no params, while the normal constructor stores a create delegate and params
 * and leaves Children null, so callers check Type before reading Children. The state flags and the
 * delegates are set by other code.
 */
using System.Collections.Generic;

public class TutorialItem
{
	public delegate bool TICreateDelegate( TutorialItem ti );
	public delegate void TIDestroyDelegate( TutorialItem ti, bool destroyImmediately );
	public delegate void TIShowDelegate( TutorialItem ti, bool show, bool hideImmediately );

	public enum TI_Type
	{
		Normal,
		Root
	}
	
	string m_id;
	TI_Type m_type;
	List<TutorialItem> m_children;
	List<object> m_params;
	TICreateDelegate m_tiCreateDelegate;
	bool m_triggered;
	bool m_executed;
	bool m_completed;
	bool m_fallthrough;
	TIShowDelegate m_tiShowDelegate;
	TIDestroyDelegate m_tiDestroyDelegate;
	public object CustomData;
	bool m_paused;
	TutorialContainer m_container;
	TutorialItem m_parent;
	TutorialManager.TutorialUIID m_uiid;

	/// <summary>
	/// Builds a Root item; Params stays null for roots.
	/// </summary>
	public TutorialItem( string id )
	{
		m_id = id;
		m_type = TI_Type.Root;
		m_children = new List<TutorialItem>();
		m_executed = false;
		m_tiShowDelegate = null;
		m_paused = false;
		m_parent = null;
	}

	/// <summary>
	/// Stores the params in order; SharedTutorial and TutorialBubble read Params[0] as a delay or
	/// as the bubble text.
	/// </summary>
	public TutorialItem( string id, TICreateDelegate tiCreateDelegate, params object[] objs )
	{
		m_id = id;
		m_type = TI_Type.Normal;
		m_params = new List<object>();
		m_params.AddRange( objs );
		m_tiCreateDelegate = tiCreateDelegate;
		m_tiShowDelegate = null;
		m_tiDestroyDelegate = null;
		m_paused = false;
		
		m_children = null;
		m_parent = null;
	}
	
	public string ID
	{
		get{return m_id;}
	}
	
	public TI_Type Type
	{
		get{return m_type;}
	}
	
	public List<TutorialItem> Children
	{
		get{return m_children;}
	}
	
	public List<object> Params
	{
		get{return m_params;}
	}
	
	public TICreateDelegate CreateDelegate
	{
		get{return m_tiCreateDelegate;}
	}
	
	public bool Triggered
	{
		get{return m_triggered;}
		set{m_triggered = value;}
	}
	
	public bool Executed
	{
		get{return m_executed;}
		set{m_executed = value;}
	}
	
	public bool Completed
	{
		get{return m_completed;}
		set{m_completed = value;}
	}
	
	public bool Fallthrough
	{
		get{return m_fallthrough;}
		set{m_fallthrough = value;}
	}
	
	public TIShowDelegate ShowDelegate
	{
		get{return m_tiShowDelegate;}
		set{m_tiShowDelegate = value;}
	}
	
	public TIDestroyDelegate DestroyDelegate
	{
		get{return m_tiDestroyDelegate;}
		set{m_tiDestroyDelegate = value;}
	}
	
	public bool Paused
	{
		get{return m_paused;}
		set{m_paused = value;}
	}
	
	public TutorialContainer Container
	{
		get{return m_container;}
		set{m_container = value;}
	}
	
	public TutorialItem Parent
	{
		get{return m_parent;}
		set{m_parent = value;}
	}

	public TutorialManager.TutorialUIID UIID
	{
		get{ return m_uiid;	}
		set{ m_uiid = value;}
	}
	
	/// <summary>
	/// Looks up the UI id only while none is set; if FindUIID returns null, a later call tries
	/// again.
	/// </summary>
	public void SetUIID(string id)
	{
		if( m_uiid == null )
		{
			m_uiid = SingletonMono<TutorialManager>.Instance.FindUIID(id);
		}
	}
}
