/*
 * Drives the settings screen. On enable it loads the audio sliders from the audio controller and
 * hides the language and graphics dialogs. It shows the graphics and GP sign-in buttons only when
 * the matching Android hubs exist and allow them. Every frame it refreshes the help badge, the
 * set-name button and the sign-in state, and turns Escape into closing the open dialog or, if none
 * is open, the screen. Slider callbacks push volumes to the controller and PlayerPrefs, while
 * language and graphics choices are applied and then reload the reset-connection scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISettingsLayout : MonoBehaviour
{
    [SerializeField]
    private GameObject m_helpNotification;
    [SerializeField]
    private Slider m_musicSlider;
    [SerializeField]
    private Slider m_fxSlider;
    [SerializeField]
    private GameObject m_setNameButton;
    [SerializeField]
    private GameObject m_languageDialog;
    [SerializeField]
    private GameObject m_graphicsButton;
    [SerializeField]
    private GameObject m_graphicsDialog;
    /// <summary>
    /// One marker per graphics level, indexed by level; Awake expects exactly five.
    /// </summary>
    [SerializeField]
    private GameObject[] m_graphicsSelected;
    [SerializeField]
    private GameObject m_gpSignInButton;
    [SerializeField]
    private GameObject m_gpSignOutButton;
    [SerializeField]
    private GameObject m_gpMessage;

    protected void Awake( )
    {
        DebugUtils.Assert( m_helpNotification != null , "m_helpNotification" );
        DebugUtils.Assert( m_musicSlider != null , "m_musicSlider" );
        DebugUtils.Assert( m_fxSlider != null , "m_fxSlider" );
        DebugUtils.Assert( m_setNameButton != null , "m_setNameButton" );
        DebugUtils.Assert( m_languageDialog != null , "m_languageDialog" );
        DebugUtils.Assert( m_graphicsButton != null , "m_graphicsButton" );
        DebugUtils.Assert( m_graphicsDialog != null , "m_graphicsDialog" );
        DebugUtils.Assert( m_graphicsSelected.Length == 5 , "m_graphicsSelected != 5" );
        for( int i = 0 ; i < m_graphicsSelected.Length ; ++i )
        {
            DebugUtils.Assert( m_graphicsSelected[ i ] != null , "m_graphicsSelected" );
        }
        DebugUtils.Assert( m_gpSignInButton != null , "m_gpSignInButton" );
        DebugUtils.Assert( m_gpSignOutButton != null , "m_gpSignOutButton" );
        DebugUtils.Assert( m_gpMessage != null , "m_gpMessage" );
        // The sign-in failure message starts hidden; Update shows it only while the hub reports a
        // failed sign-in.
        m_gpMessage.SetActive( false );
    }

    protected void OnEnable( )
    {
        // Without the application singleton, the controls keep their serialized state.
        if( !SingletonMonoPersistent<GameApplication>.Created )
        {
            return;
        }
        m_musicSlider.value = SingletonMonoPersistent<AudioController>.Instance.MusicVolume;
        m_fxSlider.value = SingletonMonoPersistent<AudioController>.Instance.FXVolume;
        m_languageDialog.SetActive(false);
        if (SingletonMono<AndroidHub>.Created)
        {
            m_graphicsButton.SetActive(SingletonMono<AndroidHub>.Instance.AllowUserConfiguredAndroidPerfLevel());
            int currentPerfLevel = SingletonMono<AndroidHub>.Instance.GetCurrentAndroidPerfLevel();
            for (int i = 0; i < m_graphicsSelected.Length; i++)
            {
                // Only the marker whose index equals the current level is active, so a level
                // outside 0 to 4 leaves all five hidden.
                m_graphicsSelected[i].SetActiveIfNotActive(i == currentPerfLevel);
            }
        }
        else
        {
            // With no Android hub there is no graphics option to offer.
            m_graphicsButton.SetActive( false );
        }
        m_graphicsDialog.SetActive(false);
        if (SingletonMono<AndroidGPHub>.Created)
        {
            m_gpSignInButton.SetActive(SingletonMono<AndroidGPHub>.Instance.AllowGPSignIn());
            m_gpSignOutButton.SetActive(SingletonMono<AndroidGPHub>.Instance.AllowGPSignOut());
        }
        else
        {
            m_gpSignInButton.SetActive(false);
            m_gpSignOutButton.SetActive(false);
        }
    }

    protected void OnDisable( )
    {
    }

    private void Update( )
    {
        if( SingletonMonoPersistent<GameApplication>.Created )
        {
            m_helpNotification.SetActive(
                SingletonMonoPersistent<GameApplication>.Instance.HelpshiftNotifications > 0 );
            // Shown only while the player's name is null or empty.
            m_setNameButton.SetActive( string.IsNullOrEmpty( StateData.Inst.Name ) );
            if( UIShowHide.CurrentLayout != "map" )
            {
                if( Input.GetKeyDown( KeyCode.Escape ) )
                {
                    // Escape closes the innermost open layer: the language dialog first, then the
                    // graphics dialog, and otherwise the whole screen through back navigation.
                    if( m_languageDialog.activeSelf )
                    {
                        LanguageCloseClicked( );
                    }
                    else if( m_graphicsDialog.activeSelf )
                    {
                        GraphicsCloseClicked( );
                    }
                    else
                    {
                        CloseClicked( );
                    }
                }
            }
            // Read again every frame so the buttons and the failure message follow sign-in changes
            // made while the screen is open.
            m_gpSignInButton.SetActive(SingletonMono<AndroidGPHub>.Instance.AllowGPSignIn());
            m_gpSignOutButton.SetActive(SingletonMono<AndroidGPHub>.Instance.AllowGPSignOut());
            m_gpMessage.SetActive(SingletonMono<AndroidGPHub>.Instance.DidSignInFail());
        }
    }

    public void HelpClicked( )
    {
        SingletonMono<MapMain>.Instance.ClickSound();
        SingletonMonoPersistent<GameApplication>.Instance.ShowHelpshift( );
    }

    public void CloseClicked( )
    {
        SingletonMono<MapMain>.Instance.ClickSound();
        UIShowHide.AuxChangeLayout( "back" );
    }

    public void OnMusicValueChanged( )
    {
        SingletonMonoPersistent<AudioController>.Instance.MusicVolume = m_musicSlider.value;
        // Runs on every slider change and stores the value under "volume.music" so it persists
        // between sessions.
        PlayerPrefs.SetFloat( "volume.music" , m_musicSlider.value );
    }

    public void OnFXValueChanged( )
    {
        SingletonMonoPersistent<AudioController>.Instance.FXVolume = m_fxSlider.value;
        PlayerPrefs.SetFloat( "volume.fx" , m_fxSlider.value );
    }

    public void LanguageClicked( )
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        m_languageDialog.SetActive( true );
    }

    public void LanguageSelected( string language )
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        m_languageDialog.SetActive( false );
        // Only a language in the supported list is saved and applied; any other string just closes
        // the dialog. Saving before loading the scene keeps the choice through the reload.
        if( System.Array.IndexOf( ConfigConsts.Inst.SupportedLanguages , language ) != -1 )
        {
            StateManager.Instance.Settings.UserSelectedLanguage = language;
            StateManager.Instance.SaveSettings();
            Application.LoadLevel( Scenes.ResetConnection.ToString() );
        }
    }

    public void LanguageCloseClicked( )
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        m_languageDialog.SetActive( false );
    }

    public void GraphicsClicked( )
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        m_graphicsDialog.SetActive( true );
    }
    
    public void GraphicsCloseClicked( )
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        m_graphicsDialog.SetActive( false );
    }
    
    /// <summary>
    /// The level is applied only when the Android hub exists, but the scene reloads either way.
    /// </summary>
    public void GraphicsQualitySelected( int level )
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        m_graphicsDialog.SetActive( false );
        if (SingletonMono<AndroidHub>.Created)
        {
            SingletonMono<AndroidHub>.Instance.SetAndroidUserPerfLevel(level);
        }
        Application.LoadLevel( Scenes.ResetConnection.ToString() );
    }

    public void GPSignInClicked( )
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        SingletonMono<AndroidGPHub>.Instance.GPSignIn( true );
    }

    public void GPSignOutClicked( )
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        SingletonMono<AndroidGPHub>.Instance.GPSignOut();
    }
}
