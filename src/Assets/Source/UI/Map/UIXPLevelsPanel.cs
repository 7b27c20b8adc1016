using UnityEngine;
using UnityEngine.UI;

///////////////////////////////////////////////////////////////////////////////
/// 	class : UIXPLevelsPanel
///		Updates the XP bar in the top left corner of the map and level text.
///		Activated by the UIMap when that panel is activated
///////////////////////////////////////////////////////////////////////////////
public class UIXPLevelsPanel : MonoBehaviour
{
	//////////////////////////////////////////////////
	/// serialized data

	[SerializeField] Text m_levelText = null;
	[SerializeField] Image m_xpImage = null;
	[SerializeField] Text m_fameText = null;
	[SerializeField] Text m_playerNameText = null;

	[SerializeField] GameObject m_notification = null;
	
	///////////////////////////////////////////////////////////////////////////////
	///	func:	Awake
	///	desc:	Membership assert
	///////////////////////////////////////////////////////////////////////////////
	protected void Awake()
	{
		DebugUtils.Assert( m_levelText != null,		"m_levelText" );
		DebugUtils.Assert( m_xpImage != null,		"m_xpImage" );
		DebugUtils.Assert( m_fameText != null,		"m_fameText" );
		DebugUtils.Assert( m_playerNameText != null, "m_playerName" );
		DebugUtils.Assert( m_notification != null,   "m_notification" );
		
		// Stays hidden until Update has counted unread battle results.
		m_notification.SetActive( false );

		// create new xpImage material so we don't mess up other things
		m_xpImage.material = new Material( m_xpImage.material );
	}

	///////////////////////////////////////////////////////////////////////////////
	///	func:	Start
	///	desc:	Update the fields for the first time.
	///////////////////////////////////////////////////////////////////////////////
	protected void Start()
	{
		OnUpdateInventory();
	}

	///////////////////////////////////////////////////////////////////////////////
	///	func:	OnEnable
	///	desc:	Subscribe to map inventory and UI update events.
	///////////////////////////////////////////////////////////////////////////////
	protected void OnEnable()
	{
		// subscribe to events
		UIMapEvents.OnUpdateInventory += OnUpdateInventory;
		UIMapEvents.OnUpdateUI += OnUpdateUI; 

		// Start runs only on the first enable. On later enables these stay empty until
		// OnUpdateInventory or OnUpdateUI fires.
		m_levelText.text = string.Empty;
		m_fameText.text = string.Empty;
		m_playerNameText.text = string.Empty;

		m_xpImage.material.SetFloat( "_Range", 0f );
	}

	///////////////////////////////////////////////////////////////////////////////
	///	func:	OnDisable
	///	desc:	Unregister for messages.
	///////////////////////////////////////////////////////////////////////////////
	public void OnDisable()
	{
		// Mirrors the subscriptions made in OnEnable, so a disabled panel gets no events and
		// re-enabling does not subscribe twice.
		UIMapEvents.OnUpdateInventory -= OnUpdateInventory;
		UIMapEvents.OnUpdateUI -= OnUpdateUI; 
	}

    ///////////////////////////////////////////////////////////////////////////////
    ///	func:	Update
    ////////////////////////////////////////////////////////////////////////////////
    public void Update()
    {
        // We find the StateManager ready, we are in the map and all is updated.
        if ( SingletonMonoPersistent<GameApplication>.Created && StateManager.Instance != null )
        {
            // Fallback shown while the state has no player name yet.
            if ( string.IsNullOrEmpty ( StateData.Inst.Name ) )
            {
                // This is to supress a bug where the Player would see "Email Address" for a second before seeing his name.
                m_playerNameText.text = "Freelancer";
            }
            else
            {
                m_playerNameText.text = StateData.Inst.Name; 
            }

            // This is for the notification icon.

            int unreadBattles = 0;
            // Only results the defender has not seen count towards the notification icon.
            foreach ( StateBattleResultsEntry srl in StateManager.Instance.BattleResults.Entries )
            {
                if ( srl.SeenByDefender == false ) 
                    ++unreadBattles;
            }

            if ( unreadBattles > 0 )
                m_notification.SetActive( true );
            else
                m_notification.SetActive( false );
        }
    }

	///////////////////////////////////////////////////////////////////////////////
	///	func:	OnUpdateUI
	///	desc:	Update the level XP bars.
	///////////////////////////////////////////////////////////////////////////////
	public void OnUpdateUI()
	{
		OnUpdateInventory();
	}

	///////////////////////////////////////////////////////////////////////////////
	///	func:	OnUpdateInventory
	///	desc:	Update the level XP bars.
	///////////////////////////////////////////////////////////////////////////////
	public void OnUpdateInventory()
	{
		m_levelText.text = StateData.Inst.Level.ToString();
		m_fameText.text = StateData.Inst.Fame.ToString();

		// this is the min and max XP for the level we're at
		int minXP = ConfigData.Inst.GetPlayerLevel( StateData.Inst.Level ).XP;
		// The bar spans from this level's XP threshold to the next level's. Equal thresholds give
		// an empty bar rather than a zero-width range.
		int maxXP = ConfigData.Inst.GetPlayerLevel( StateData.Inst.Level + 1 ).XP;

		float val = ( minXP == maxXP ) ? 0.0f : MathUtils.LerpTo( minXP, maxXP, StateData.Inst.XP, 0f, 1f );
		
		// Sets the copied material, so other images sharing the original material keep their own
		// _Range.
		m_xpImage.material.SetFloat( "_Range", val );
	}
	
	///////////////////////////////////////////////////////////////////////////////
	///	func:	XPClicked
	///	desc:	XP Image has been clicked, show the player info layout.
	///////////////////////////////////////////////////////////////////////////////
	public void XPClicked()
	{
		// The tutorial is notified before the layout change.
		TutorialEvents.NotifyTutorialCompleted( "mt.xp_button.1" );
		SingletonMono<UIMap>.Instance.ClickSound();

        UIShowHide.AuxChangeLayout( "playerInfo", true );
	}
}
