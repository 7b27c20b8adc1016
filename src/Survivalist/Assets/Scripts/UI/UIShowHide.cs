/*
 * Handles navigation between named UI layouts through static state shared by all instances: the
 * current layout name and a history list capped at MaxHistory entries. AuxChangeLayout either
 * pushes a new layout or, for "back", pops the history. It then raises the layout-changed event,
 * loads the layout in the map UI and signals a UI update. Each instance listens to that event and
 * activates its GameObject only when the new name is in its own list; otherwise it hides itself
 * and sets the camera blur.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIShowHide : MonoBehaviour
{
    public const string Back = "back";
    public const string BottomLayout = "map";
    public const int MaxHistory = 8;

    [SerializeField]
    private string[] m_layouts;

    private static string sm_currentLayout = string.Empty;
    /// <summary>
    /// When a layout is recorded, it becomes the last entry, and BackLayout reads the
    /// second-to-last one.
    /// </summary>
    private static List<string> sm_history = new List<string>( );

    public static event ShowLayoutDelegate OnLayoutChangedDelegate;

    public static string CurrentLayout
    {
        get { return sm_currentLayout; }
    }

    public static string BackLayout
    {
        // Null until at least two entries exist; for example, history [map, settings] gives map.
        get { return ( sm_history.Count < 2 ) ? null : sm_history[ sm_history.Count - 2 ]; }
    }

    public static void NotifyLayoutChanged( string layout )
    {
        if( OnLayoutChangedDelegate != null )
        {
            OnLayoutChangedDelegate( layout );
        }
        OnLayoutChangedPost( );
    }

    protected void Awake( )
    {
      OnLayoutChangedDelegate += OnLayoutChanged;
    }

    protected void OnDestroy( )
    {
      OnLayoutChangedDelegate -= OnLayoutChanged;
    }

    public void ChangeLayout( string layout )
    {
        AuxChangeLayout( layout );
    }

    public void ReplaceLayout( string layout )
    {
        AuxChangeLayout( layout , false );
    }

    public void ShowingUIScreen( bool showing )
    {
        SingletonMono<UIMap>.Instance.ShowingUIScreen( showing );
    }

    public static void ClearHistory( )
    {
        sm_history.Clear( );
    }

    public static void AuxChangeLayout( string layout , bool history = true )
    {
        AnalyticsHub.LogEndProfile( AnalyticsHub.ProfileEnum.UILayout , sm_currentLayout );
        AnalyticsHub.LogBeginProfile( AnalyticsHub.ProfileEnum.UILayout );
      		
        if( layout == UIShowHide.Back )
        {
            // Going back with an empty history falls to the map layout.
            if( sm_history.Count < 1 )
            {
                sm_currentLayout = BottomLayout;
                NotifyLayoutChanged( BottomLayout );
            }
            else
            {
                // Removes the current entry, then shows the new last entry, or the map if none
                // remain. For example, [map, settings, lang] goes back to settings.
                sm_history.RemoveLast( );
                if( sm_history.Count < 1 )
                {
                    sm_currentLayout = BottomLayout;
                    NotifyLayoutChanged( BottomLayout );
                }
                else
                {
                    sm_currentLayout = sm_history.Last( );
                    NotifyLayoutChanged( sm_currentLayout );
                }

            }
        }
        else
        {
            if( history )
            {
                // ReplaceLayout passes false here, so the layout is shown but not recorded. Back
                // then also drops the entry before it: history [a, b] replaced by c goes back to
                // a.
                sm_history.Add( layout );
            }

            sm_currentLayout = layout;
            
            NotifyLayoutChanged( layout );

			// Trimmed after the notification by dropping the oldest entry, so at most eight
			// entries are kept.
			if (sm_history.Count > MaxHistory)
			{
				sm_history.RemoveFirst();
			}
		}
		
        SingletonMono<UIMap>.Instance.LoadLayout( sm_currentLayout );

        UIMapEvents.NotifyUpdateUI( );
    }

    public void OnLayoutChanged( string layout )
    {
        foreach( string layout2 in m_layouts )
        {
            if( layout2 == layout )
            {
                gameObject.SetActiveIfNotActive( true );
                return;
            }
        }

        // Only instances whose list lacks the new layout set the blur: it is off for map and camp
        // and on for every other layout.
        BlurControl bc = Camera.main.GetComponent<BlurControl>();
        if( bc != null )
        {
            bc.EnableBlur( layout != BottomLayout && layout != "camp" );
        }

        gameObject.SetActiveIfNotActive( false );
    }
    
    private static void OnLayoutChangedPost()
    {
        // Runs after all listeners, showing the camp UI on the camp layout and hiding it on the
        // map.
        if( sm_currentLayout == "camp" )
        {
            SingletonMono<UICamp>.Instance.Show();
        }
        if( sm_currentLayout == BottomLayout )
        {
            SingletonMono<UICamp>.Instance.Hide();
        }
    }

    public void ClickSound()
    {
        SingletonMono<UIMap>.Instance.ClickSound();
    }

    public delegate void ShowLayoutDelegate( string layout );
}
