/*
 * Runs the combat screen's UI. It shows and hides the HUD, popups and panels when UICombatEvents
 * fire, and it owns the pause state. Each LateUpdate it projects unit world positions into
 * viewport space and scales them into the HUD rect to place on-screen markers, off-screen edge
 * arrows, health bars, strategic icons and a route marker. The normal order is Awake, which loads
 * prefabs and hides the HUD, then build complete, which raises tutorial done and shows the HUD in
 * initial pause mode, then combat start, which unpauses. The per-unit indicator objects are
 * created on demand and stored on each CombatUnit, so later frames reuse them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Reached by other code through the SingletonMono base.
/// </summary>
public class CombatUIController : SingletonMono<CombatUIController>
{
	//=========================================================================
	// Variables
	//=========================================================================
	
	//-------------------------------------------------------------------------
	// Editor Set
	//-------------------------------------------------------------------------
	
	[SerializeField] private CombatResultPopup		m_combatResultPopup;
	[SerializeField] private CombatStatusPanel		m_combatStatusPanel;
	[SerializeField] private RectTransform			m_hud;
	[SerializeField] private RectTransform			m_hudIndicators;
	[SerializeField] private RectTransform			m_offscreenIndicators;
	[SerializeField] private RectTransform			m_tutorials;
	[SerializeField] private CombatVehiclePanelManager	m_vehiclesPanel;
	[SerializeField] private CombatTSPopup			m_targetSelectPopup;
	[SerializeField] private CombatStartPopup		m_combatStartPopup;
	[SerializeField] private CombatMenuPopup		m_combatMenuPopup;
	[SerializeField] private TutorialMsgPopup		m_tutorialMsgPopup;

	[SerializeField] private Button		m_pauseButton;
	[SerializeField] private Sprite		m_pauseButtonActivated;
	[SerializeField] private Button		m_menuButton;
	/// <summary>
	/// Shown from Awake until OnShowTutorialDone hides it and brings up the HUD.
	/// </summary>
	[SerializeField] private GameObject m_initialize;
	/// <summary>
	/// Never used directly; Awake clones it into the friendly and enemy indicator materials.
	/// </summary>
	[SerializeField] private Material	m_grayScaleMaterial;
	
	//-------------------------------------------------------------------------
	// Private Members
	//-------------------------------------------------------------------------

	private GameObject	m_prefabEnemyIndicator;
	private GameObject	m_prefabFriendlyIndicator;
	private GameObject	m_prefabEnemyBBIndicator;
	private GameObject	m_prefabFriendlyBBIndicator;
	private GameObject	m_prefabHealthBar;
	/// <summary>
	/// Maps a unit's normalized animated health (0 to 1) to a health bar colour; the key arrays are
	/// filled in Awake.
	/// </summary>
	private Gradient	m_hbGradient;
	private GradientColorKey[] m_hbGradientColorKeys;
	private GradientAlphaKey[] m_hbGradientAlphaKeys;
	
	/// <summary>
	/// Mirrors the last value passed to SetPauseMode; PauseClicked toggles from it.
	/// </summary>
	private bool		m_paused;
	/// <summary>
	/// True from tutorial done until combat start; while set, the menu button stays hidden and
	/// Escape does nothing.
	/// </summary>
	private bool		m_initialPauseMode;
	
	/// <summary>
	/// Bitmask of the layers that can hide a unit from the camera, used by the raycast in
	/// UpdateIndicators.
	/// </summary>
	private int			m_unitVisibilityLM;

	/// <summary>
	/// Route marker state; the timestamp uses unscaled time, so the 2 second display window still
	/// runs while the game is paused.
	/// </summary>
	private GameObject	m_routeIndicator;
	private bool		m_showRouteIndicator;
	private Vector3		m_routeIndicatorPos;
	private float		m_routeIndicatorTime;

	private Material	m_matIndicatorFriendly;
	private Material	m_matIndicatorEnemy;

	/// <summary>
	/// When on, strategic unit icons show even while the game is not paused.
	/// </summary>
	public static TweakableBool sm_showUnitIndicators = new TweakableBool( "Combat.Always show unit indicators", false );
	
	//=========================================================================
	// Properties
	//=========================================================================
	
	//-------------------------------------------------------------------------
	// Public Properties
	//-------------------------------------------------------------------------

	public CombatStatusPanel CombatStatusPanel { get { return m_combatStatusPanel; } }
	public RectTransform HUD { get { return m_hud; } }
	public RectTransform HudIndicators { get { return m_hudIndicators; } }
	public RectTransform OffscreenIndicators { get { return m_offscreenIndicators; } }
	public RectTransform Tutorials { get { return m_tutorials; } }
	public Gradient HBGradient { get{ return m_hbGradient; } }
	public bool Paused { get { return m_paused; } }
	public bool InitialPauseMode { get { return m_initialPauseMode; } }
	/// <summary>
	/// Counts only pauses started through PauseButtonClicked, not Escape or other callers of
	/// PauseClicked.
	/// </summary>
	public int PauseCounter { get { return m_pauseCounter; } }
	
	public enum TargetSelectType
	{
		ArtilleryStrike,
		RPG,
		GasCanister,
		ScatterMines,
		Molotov,
		AirStrike,
		Turret,
		ExplosiveDrone
	}
	
	//=========================================================================
	// Methods
	//=========================================================================

	//-------------------------------------------------------------------------
	// Awake
	//-------------------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		
		DebugUtils.Assert(m_combatResultPopup != null, "m_combatResultPopup");
		DebugUtils.Assert(m_combatStatusPanel != null, "m_combatStatusPanel");
		DebugUtils.Assert(m_hud != null, "m_hud");
		DebugUtils.Assert(m_hudIndicators != null, "m_hudIndicators");
		DebugUtils.Assert(m_offscreenIndicators != null, "m_offscreenIndicators");
		DebugUtils.Assert(m_vehiclesPanel != null, "m_vehiclesPanel");
		DebugUtils.Assert(m_targetSelectPopup != null, "m_targetSelectPopup");
		DebugUtils.Assert(m_pauseButton != null, "m_pauseButton");
		DebugUtils.Assert(m_menuButton != null, "m_menuButton");
		DebugUtils.Assert(m_initialize != null, "m_initialize");
		DebugUtils.Assert(m_grayScaleMaterial != null, "m_grayScaleMaterial");

		// The bool argument is passed on to Utilities.GetAsset for every load.
		m_prefabFriendlyIndicator =
			(GameObject)Utilities.GetAsset( UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatFriendlyIndicator, true );
		m_prefabEnemyIndicator =
			(GameObject)Utilities.GetAsset( UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatEnemyIndicator, true );
		m_prefabFriendlyBBIndicator =
			(GameObject)Utilities.GetAsset( UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatFriendlyBBIndicator, true );
		m_prefabEnemyBBIndicator =
			(GameObject)Utilities.GetAsset( UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatEnemyBBIndicator, true );
		m_prefabHealthBar =
			(GameObject)Utilities.GetAsset( UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatNewHealthbar, true );

		// The route marker is created once and reused; it is parented under the HUD indicators,
		// keeping its world position, and its scale is reset to one afterwards.
		m_routeIndicator = Utilities.InstantiateAsset( UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabRouteIndicator, Vector3.zero, Quaternion.identity, true );
		m_routeIndicator.transform.transform.SetParent( m_hudIndicators.gameObject.transform, true );
		m_routeIndicator.transform.localScale = Vector3.one;

		// Colour keys give solid red from 0 to 0.3, red to yellow from 0.3 to 0.4, and yellow to
		// green from 0.4 to 1. For example, Evaluate(0.7) falls halfway between the last two keys
		// and gives (0.5, 1, 0).
		m_hbGradient = new Gradient();
		m_hbGradientColorKeys = new GradientColorKey[4];
		m_hbGradientAlphaKeys = new GradientAlphaKey[4];
		m_hbGradientColorKeys[0].color = new Color( 1.0f, 0.0f, 0.0f );
		m_hbGradientColorKeys[1].color = new Color( 1.0f, 0.0f, 0.0f );
		m_hbGradientColorKeys[2].color = new Color( 1.0f, 1.0f, 0.0f );
		m_hbGradientColorKeys[3].color = new Color( 0.0f, 1.0f, 0.0f );
		m_hbGradientAlphaKeys[0].alpha = m_hbGradientAlphaKeys[1].alpha = m_hbGradientAlphaKeys[2].alpha = m_hbGradientAlphaKeys[3].alpha = 1.0f;
		m_hbGradientColorKeys[0].time = m_hbGradientAlphaKeys[0].time = 0.0f;
		m_hbGradientColorKeys[1].time = m_hbGradientAlphaKeys[1].time = 0.3f;
		m_hbGradientColorKeys[2].time = m_hbGradientAlphaKeys[2].time = 0.4f;
		m_hbGradientColorKeys[3].time = m_hbGradientAlphaKeys[3].time = 1.0f;
		m_hbGradient.SetKeys( m_hbGradientColorKeys, m_hbGradientAlphaKeys );

		// The HUD and status panel stay hidden until OnShowTutorialDone; only the initialize
		// object shows meanwhile.
		m_combatStatusPanel.gameObject.SetActive( false );
		m_hud.gameObject.SetActive( false );
		m_targetSelectPopup.gameObject.SetActive( false );
		m_initialize.gameObject.SetActive( true );
		m_menuButton.gameObject.SetActive( false );

		// Each layer index from NameToLayer is shifted into its own bit and ORed into one mask for
		// Physics.Raycast.
		m_unitVisibilityLM = 
			1<<LayerMask.NameToLayer(UIPaths.LayerTerrain) |
			1<<LayerMask.NameToLayer(UIPaths.LayerVehicle) |
			1<<LayerMask.NameToLayer(UIPaths.LayerBunker) |
			1<<LayerMask.NameToLayer(UIPaths.LayerBreakableStructure) |
			1<<LayerMask.NameToLayer(UIPaths.LayerTerrainStructure) |
			1<<LayerMask.NameToLayer(UIPaths.LayerTerrainEdge);

		// Copies of the grayscale material, one tinted green and one red, so each side's icons get
		// their own tint and the shared material asset is not changed.
		m_matIndicatorFriendly = new Material( m_grayScaleMaterial );
		m_matIndicatorFriendly.SetFloat( "_GrayScale", 0.0f );
		m_matIndicatorFriendly.SetColor( "_Color", SingletonMono<ColorManager>.Instance.UIGreen );

		m_matIndicatorEnemy = new Material( m_grayScaleMaterial );
		m_matIndicatorEnemy.SetFloat( "_GrayScale", 0.0f );
		m_matIndicatorEnemy.SetColor( "_Color", SingletonMono<ColorManager>.Instance.UIRed );

		// Tints the loaded prefabs themselves, so every instance made from them later already has
		// the right colour.
		m_prefabFriendlyBBIndicator.GetComponent<Image>().color =
			SingletonMono<ColorManager>.Instance.UIGreen;
		m_prefabEnemyBBIndicator.GetComponent<Image>().color =
			SingletonMono<ColorManager>.Instance.UIRed;
	}
	
	//-------------------------------------------------------------------------
	// OnEnable
	//-------------------------------------------------------------------------
	protected void OnEnable()
	{
		// Every subscription here is undone in OnDisable, so a disabled controller receives no
		// events.
		UICombatEvents.OnLevelLoaded += OnLevelLoaded;
		UICombatEvents.OnCombatBuildComplete += HandleOnCombatBuildComplete;
		UICombatEvents.OnShowCombatResult += OnShowCombatResult;
		UICombatEvents.OnShowTutorialDone += OnShowTutorialDone;
		UICombatEvents.OnShowTargetSelectPopup += OnShowTargetSelectPopup;
		UICombatEvents.OnShowTutorialMsgPopup += OnShowTutorialMsgPopup;
		UICombatEvents.OnCombatStart += OnCombatStart;
		UICombatEvents.OnEndCombat += OnEndCombat;
		UICombatEvents.OnPause += OnPause;
	}
	
	//-------------------------------------------------------------------------
	// OnShowCombatResult
	//-------------------------------------------------------------------------
	protected void OnShowCombatResult( int stars )
	{
		// Hides the HUD while the result popup shows the star count.
		m_combatResultPopup.gameObject.SetActive( true );
		m_hud.gameObject.SetActive( false );

		m_combatResultPopup.ShowCombatResult(stars);
	}

	//-------------------------------------------------------------------------
	// OnDisable
	//-------------------------------------------------------------------------	
	protected void OnDisable()
	{
		UICombatEvents.OnLevelLoaded -= OnLevelLoaded;
		UICombatEvents.OnCombatBuildComplete -= HandleOnCombatBuildComplete;
		UICombatEvents.OnShowCombatResult -= OnShowCombatResult;
		UICombatEvents.OnShowTutorialDone -= OnShowTutorialDone;
		UICombatEvents.OnShowTargetSelectPopup -= OnShowTargetSelectPopup;
		UICombatEvents.OnShowTutorialMsgPopup -= OnShowTutorialMsgPopup;
		UICombatEvents.OnCombatStart -= OnCombatStart;
		UICombatEvents.OnEndCombat -= OnEndCombat;
		UICombatEvents.OnPause -= OnPause;

		// Stops the pause button's ping-pong alpha tween if the object is disabled while paused.
		LeanTween.cancel( m_pauseButton.gameObject );
	}

	//-------------------------------------------------------------------------
	// LateUpdate
	//-------------------------------------------------------------------------
	protected void LateUpdate()
	{
		// Friendly and enemy lists go through the same two passes; the route marker updates last.
		UpdateIndicators( SingletonMono<CombatUnitManager>.Instance.FriendlyUnits, m_prefabFriendlyIndicator, m_prefabFriendlyBBIndicator );
		UpdateIndicators( SingletonMono<CombatUnitManager>.Instance.EnemyUnits, m_prefabEnemyIndicator, m_prefabEnemyBBIndicator );
		UpdateStrategicIndicators( SingletonMono<CombatUnitManager>.Instance.FriendlyUnits );
		UpdateStrategicIndicators( SingletonMono<CombatUnitManager>.Instance.EnemyUnits );
		UpdateRouteIndicator();
	}

	//-------------------------------------------------------------------------
	// OnShowTargetSelectPopup
	//-------------------------------------------------------------------------
	protected void OnShowTargetSelectPopup( ConfigAbility configAbility, bool show )
	{
		// SetType receives the ability even when the popup is being hidden.
		m_targetSelectPopup.gameObject.SetActive( show );

		m_targetSelectPopup.SetType( configAbility );
	}

	//-------------------------------------------------------------------------
	// OnShowTutorialMsgPopup
	//-------------------------------------------------------------------------
	protected void OnShowTutorialMsgPopup( TutorialItem ti, bool show )
	{
		m_tutorialMsgPopup.gameObject.SetActive( show );

		if (show)
		{
			m_tutorialMsgPopup.SetTutorialItem( ti );
		}
	}

	//-------------------------------------------------------------------------
	// HandleOnCombatBuildComplete
	//-------------------------------------------------------------------------
	protected void HandleOnCombatBuildComplete()
	{
		// Build complete leads straight to tutorial done, so the HUD appears through
		// OnShowTutorialDone.
		UICombatEvents.NotifyShowTutorialDone();
	}

	//-------------------------------------------------------------------------
	// OnShowTutorialDone
	//-------------------------------------------------------------------------
	protected void OnShowTutorialDone()
	{
		// Enters initial pause mode. The HUD appears, the pause button is hidden, the start popup
		// shows and the game is paused; because m_initialPauseMode is set before SetPauseMode, the
		// menu button stays hidden.
		m_combatStatusPanel.gameObject.SetActive( true );
		m_hud.gameObject.SetActive( true );
		m_initialize.gameObject.SetActive( false );

		m_combatStatusPanel.Init();
		m_vehiclesPanel.Init();
		m_pauseButton.gameObject.SetActive( false );
		m_combatStartPopup.gameObject.SetActive( true );
		m_initialPauseMode = true;

		SetPauseMode( true );
	}

	//-------------------------------------------------------------------------
	// OnCombatStart
	//-------------------------------------------------------------------------
	protected void OnCombatStart()
	{
		// show vehicle panels
		SingletonMono<CombatVehiclePanelManager>.Instance.ShowPanel( true );
		// Camera goes to return mode, the pause button comes back, and initial pause mode is
		// cleared before unpausing so Escape works again.
		SingletonMono<CameraManager>.Instance.SetReturnMode();
		m_pauseButton.gameObject.SetActive( true );
		m_combatStartPopup.gameObject.SetActive( false );
		m_initialPauseMode = false;
		SetPauseMode( false );
	}

	//-------------------------------------------------------------------------
	// OnLevelLoaded
	//-------------------------------------------------------------------------
	protected void OnLevelLoaded()
	{
	}

	//-------------------------------------------------------------------------
	// UpdateIndicators
	//-------------------------------------------------------------------------
	protected void UpdateIndicators( List<CombatUnit> listUnits, GameObject prefabIndicator, GameObject prefabBBIndicator )
	{
		// A normalized viewport rect; Rect.Contains only tests x and y, so the z sign, which tells
		// whether the point is in front of the camera, is checked separately.
		Rect viewport = new Rect( 0, 0, 1, 1 );
		Vector2 viewCenter = new Vector3( 0.5f, 0.5f );

		foreach( CombatUnit u in listUnits )
		{
			bool showBBIndicator = false;
			bool showHealthBar = false;
			// Marker placement uses the unit's centre, while health bars and strategic icons use
			// its transform position.
			Vector3 vPos = Camera.main.WorldToViewportPoint( u.UnitCenter );

			// Killed units always take this branch when in front of the camera, so they never get
			// an off-screen arrow, and the alive check below leaves their marker and bar hidden.
			if( viewport.Contains( vPos ) || u.UnState == CombatUnit.UnitState.Killed )
			{
				if( vPos.z > 0.0f )
				{
					if( u.OFSIndicator != null )
					{
						u.OFSIndicator.SetActive( false );
					}

					// Markers and bars are updated only for living, fog-visible, spawned units
					// while combat is ongoing; otherwise both flags stay false and any existing
					// objects are hidden below.
					if( u.UnState == CombatUnit.UnitState.Alive &&
						u.FOWVisible &&
						u.SpawnState == CombatUnit.UnitSpawnState.Visible &&
						SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Ongoing )
					{
						RaycastHit raycastHit;
						// The occlusion marker is for a hidden unit: the camera-to-centre ray must
						// hit something in the layer mask that is neither the unit's main collider
						// nor part of its hierarchy. Drones and defence-class units are never
						// marked this way.
						if (
							u.Type != UnitType.Drone &&
							u.ConfigVehicle.Class != VehicleClass.Defence &&
							Physics.Raycast(
								Camera.main.transform.position,
								u.UnitCenter - Camera.main.transform.position,
								out raycastHit,
								Mathf.Infinity,
								m_unitVisibilityLM ) &&
							raycastHit.collider != u.MainCollider &&
							raycastHit.collider.gameObject.transform.root != u.transform)
						{
							Vector3 screenPos;
							CombatUnit cu = null;
							if (raycastHit.collider != null && raycastHit.collider.gameObject != null)
							{
								cu = raycastHit.collider.gameObject.GetComponent<CombatUnit>();
							}

							// If the blocking collider belongs to a drone unit, no marker is
							// shown.
							if (cu == null || cu.Type != UnitType.Drone)
							{
								if( u.BBIndicator == null )
								{
									u.BBIndicator = (GameObject)Object.Instantiate(prefabBBIndicator, Vector3.zero, Quaternion.identity);
									u.BBIndicator.transform.SetParent( m_hudIndicators.gameObject.transform );
								}

								showBBIndicator = true;
								// Viewport to HUD mapping. For example, x of 0.25 with a HUD width
								// of 1920 and rect.x of -960 gives -480.
								screenPos = vPos;
								screenPos.x = screenPos.x * m_hud.rect.width + m_hud.rect.x;
								screenPos.y = screenPos.y * m_hud.rect.height + m_hud.rect.y;
							
								RectTransform rt = (RectTransform)u.BBIndicator.transform;
								rt.anchoredPosition = screenPos;
							}
						}

						if( u.NewHealthbar == null )
						{
							u.NewHealthbar = Utilities.InstantiateDynamicObject( m_prefabHealthBar, Vector3.zero, Quaternion.identity );
							u.NewHealthbarSR = Utilities.FindNamedChildObject( u.NewHealthbar.transform, UIPaths.ObjectHealthbarFG ).gameObject.GetComponent<SpriteRenderer>();
						}

						// Offsets the bar along world z by the unit's ring scale: 0.8 of it for
						// enemies other than HQ, and -0.55 of it for everything else.
						Vector3 healthBarPos = u.transform.position + new Vector3( 0.0f, 0.0f, u.OriginalRingScale.z ) * ( u.Enemy && u.ConfigVehicle.Class != VehicleClass.Hq ? 0.8f : -0.55f );
						// Moves the bar along the same line of sight to a fixed 40 units from the
						// camera, so it stays on the same spot on screen at a steady distance.
						healthBarPos = Camera.main.transform.position - (Camera.main.transform.position - healthBarPos).normalized * 40.0f;
						u.NewHealthbar.transform.position = healthBarPos;
						u.NewHealthbarSR.material.SetFloat( "_Health", u.NormalizedHealthAnimated );
						u.NewHealthbarSR.material.SetColor( "_Color", m_hbGradient.Evaluate( u.NormalizedHealthAnimated ) );

						// The bar is positioned every frame but shown only once the unit has taken
						// damage.
						showHealthBar = u.Health < u.OriginalHealth;
					}

					if( u.BBIndicator != null )
					{
						u.BBIndicator.SetActive( showBBIndicator );
					}

					if( u.NewHealthbar != null )
					{
						u.NewHealthbar.SetActive( showHealthBar );
					}

					// Skips the off-screen arrow code for units in front of the camera inside the
					// viewport.
					continue;
				}
			}

			// Reached when the unit is outside the viewport or behind the camera; the on-screen
			// marker is always hidden here.
			showBBIndicator = false;
			if( SingletonMono<CombatMain>.Instance.State == CombatMain.CombatState.Ongoing &&
				u.FOWVisible &&
				u.SpawnState == CombatUnit.UnitSpawnState.Visible )
			{
				if( u.OFSIndicator == null )
				{
					u.OFSIndicator = (GameObject)Object.Instantiate(prefabIndicator, Vector3.zero, Quaternion.identity);
					u.OFSIndicator.transform.SetParent(m_offscreenIndicators.gameObject.transform);
				}

				// The arrow is kept up to date but hidden while the unit is behind the camera.
				u.OFSIndicator.SetActive(vPos.z > 0);

				// Clamps the unit's viewport position to where a ray from the viewport centre
				// toward it leaves the viewport rect, so the arrow sits on the screen edge.
				Vector2 intersection = Extensions.IntersectionWithRayFromCenter( viewport, vPos.xy0() );
				Vector2 screenPos;
				
				RectTransform rt = (RectTransform)u.OFSIndicator.transform;

				screenPos.x = intersection.x * m_hud.rect.width + m_hud.rect.x;
				screenPos.y = intersection.y * m_hud.rect.height + m_hud.rect.y;

				rt.anchoredPosition = screenPos;

				// Rotates the arrow about z to point from the centre toward the edge point; the
				// angle is negated before it is applied.
				rt.rotation = Quaternion.Euler( 0, 0, -Utilities.GetAngleFromPointXY( viewCenter, intersection ) );
			}
			else
			{
				if( u.OFSIndicator != null )
				{
					u.OFSIndicator.SetActive(false);
				}
			}

			if( u.BBIndicator != null )
			{
				u.BBIndicator.SetActive( showBBIndicator );
			}

			if( u.NewHealthbar != null )
			{
				u.NewHealthbar.SetActive( showHealthBar );
			}
		}
	}

	//-------------------------------------------------------------------------
	// MenuClicked
	//-------------------------------------------------------------------------
	public void MenuClicked()
	{
		// Pauses through Utilities.Pause directly, not SetPauseMode, so m_paused, the pause button
		// and the Pause event stay as they were.
		ClickSound();
		m_combatMenuPopup.gameObject.SetActive( true );
		m_combatMenuPopup.Init();

		Utilities.Pause( true );
	}

	//-------------------------------------------------------------------------
	// PauseClicked
	//-------------------------------------------------------------------------
	int m_pauseCounter;
	/// <summary>
	/// A pause started here is counted. If already paused with the menu open, the menu is closed
	/// first, then the pause is toggled.
	/// </summary>
	public void PauseButtonClicked()
	{
		if ( !m_paused )
		{
			m_pauseCounter++;
		}
		else if ( m_combatMenuPopup.gameObject.activeSelf )
		{
			m_combatMenuPopup.CloseClicked();
		}

		PauseClicked();
	}
	public void PauseClicked()
	{
		// Pause toggling is ignored while the input is in target mode, including calls from
		// OnEndCombat and Escape.
		if( SingletonMono<CombatInput>.Instance.TargetMode )
		{
			return;
		}
		
		ClickSound();
		
		//-----------------------------
		// PROCEED, PAUSE
		//-----------------------------
		if( m_paused == false )
		{
			SingletonMono<CameraManager>.Instance.StoreCameraPosition();
			// Stores the camera, then zooms 40% of the way from fixed to strategic zoom. With
			// fixed 20 and strategic 70, (70 - 20) / 2.5 + 20 = 40.
			SingletonMono<CameraManager>.Instance.SeekZoom( ( SingletonMono<CameraManager>.Instance.StrategicZoom - SingletonMono<CameraManager>.Instance.FixedZoom ) / 2.5f + SingletonMono<CameraManager>.Instance.FixedZoom );

			TutorialEvents.NotifyTutorialPush( "tc.combat_pause" );
			SingletonMono<CombatVehiclePanelManager>.Instance.ShowPanel( false );

			// Pulses the button alpha from 1 to 0.3 every 0.5 s without end, ignoring time scale
			// so it keeps moving while the game is paused.
			LeanTween.alpha( m_pauseButton.GetComponent<Image>().rectTransform, 0.3f, 0.5f )
				.setLoopPingPong(-1).setIgnoreTimeScale(true).setFrom( 1.0f );
		}
		//-----------------------------
		// RESUME
		//-----------------------------
		else
		{
			TutorialEvents.NotifyTutorialPop( "tc.combat_pause" );
			
			SingletonMono<CameraManager>.Instance.SetReturnMode();
			SingletonMono<CameraManager>.Instance.SeekZoom( SingletonMono<CameraManager>.Instance.FixedZoom );
			SingletonMono<CombatVehiclePanelManager>.Instance.ShowPanel( true );
			// Cancelling can leave alpha partway through the pulse, so the colour is reset to
			// opaque white.
			LeanTween.cancel( m_pauseButton.gameObject );
			m_pauseButton.GetComponent<Image>().color = Color.white;
		}

		// Both branches end by flipping the pause state.
		SetPauseMode( !m_paused );
	}

	public void SetPauseMode( bool paused )
	{
		// The menu button shows only while paused, outside initial pause mode, and not in target
		// mode.
		m_menuButton.gameObject.SetActive( !m_initialPauseMode && paused && !SingletonMono<CombatInput>.Instance.TargetMode );

		m_paused = paused;
		Utilities.Pause( m_paused );

		m_pauseButton.image.overrideSprite = ( m_paused ? m_pauseButtonActivated : null );
		// This class also receives the broadcast through OnPause.
		UICombatEvents.NotifyPause( m_paused );
	}
	
	protected void OnEndCombat()
	{
		// Slow motion is reset; if the game is paused it resumes through PauseClicked so the
		// camera and panels are restored too.
		Utilities.ResetSlowMo();
		
		if( m_paused )
		{
			PauseClicked();
		}
	}

	protected void OnPause( bool pause )
	{
		if( !pause )
		{
			// On resume, strategic icons are refreshed at once instead of waiting for the next
			// LateUpdate.
			UpdateStrategicIndicators( SingletonMono<CombatUnitManager>.Instance.FriendlyUnits );
			UpdateStrategicIndicators( SingletonMono<CombatUnitManager>.Instance.EnemyUnits );
		}
	}

	protected void UpdateStrategicIndicators( List<CombatUnit> listUnits )
	{
		Rect viewport = new Rect( 0, 0, 1, 1 );

		foreach( CombatUnit u in listUnits )
		{
			Vector3 vPos0 = u.transform.position;
			Vector3 vPos = Camera.main.WorldToViewportPoint( vPos0 );
			// Raises the icon above the unit by more as the camera zooms in closer than strategic
			// zoom. With strategic 70 and zoom 30 the factor is 1.2, so y rises by 0.078.
			float zoomFactor = 1.0f + ( SingletonMono<CameraManager>.Instance.StrategicZoom - SingletonMono<CameraManager>.Instance.Zoom ) / 200.0f;
			vPos.y += 0.065f * zoomFactor;

			// Strategic icons appear only while paused, with the tweakable on, or for HQ units.
			if( Utilities.Paused || sm_showUnitIndicators.Value || u.ConfigVehicle.Class == VehicleClass.Hq )
			{
				if(
					!m_combatMenuPopup.isActiveAndEnabled &&
					viewport.Contains( vPos ) &&
					u.UnState != CombatUnit.UnitState.Killed &&
					u.FOWVisible &&
					u.SpawnState == CombatUnit.UnitSpawnState.Visible &&
					vPos.z > 0.0f
				)
				{
					if( u.Type == UnitType.Vehicle || u.Type == UnitType.Bunker || u.Type == UnitType.Camp )
					{
						// While blur is enabled, the code falls through and the icon is destroyed.
						if( !SingletonMono<CombatMain>.Instance.BlurControl.Enabled )
						{
							// Defence-class units never get an icon created.
							if( u.WTIndicator == null && u.ConfigVehicle.Class != VehicleClass.Defence )
							{
								GameObject imageIndicators =
									Utilities.InstantiateAsset( UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatWTIndicator, Vector3.zero, Quaternion.identity, true );
								u.WTIndicator = imageIndicators.GetComponent<CombatWTIndicator>();
								DebugUtils.Assert( u.WTIndicator != null, "CombatWTIndicator null" );
								u.WTIndicator.transform.SetParent( m_hudIndicators.gameObject.transform );
								u.WTIndicator.ConsumableImage.material = u.Enemy ? m_matIndicatorEnemy : m_matIndicatorFriendly;
								u.WTIndicator.ClassImage.material = u.Enemy ? m_matIndicatorEnemy : m_matIndicatorFriendly;
							}

							if( u.WTIndicator != null )
							{
								string vehicleClassIcon = u.ConfigVehicle.GetVehicleClassIconName();
								u.WTIndicator.ClassImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite( UIPaths.COMBAT_INDICATOR_ICONS + vehicleClassIcon );

								// show consumables only for combat vehicle
								if( u.Type == UnitType.Vehicle && 
									( ( u.Enemy && ( (CombatVehicle)u ).NumAIAbilitiesAvail > 0 ) || !u.Enemy )
									&& ((CombatVehicle)u).ConfigAbility != null )
								{
									ConfigItem ci = ConfigData.Inst.GetItem( ((CombatVehicle)u).ConfigAbility.ID );
									u.WTIndicator.ConsumableImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite( UIPaths.MAP_UI_INVENTORY + ci.InventoryIcon );
									u.WTIndicator.ConsumableImage.enabled = true;
								}
								else
								{
									u.WTIndicator.ConsumableImage.enabled = false;
								}

								Vector3 screenPos = vPos;
								screenPos.x = screenPos.x * m_hud.rect.width + m_hud.rect.x;
								screenPos.y = screenPos.y * m_hud.rect.height + m_hud.rect.y;
			
								RectTransform rt = (RectTransform)u.WTIndicator.transform;
								rt.anchoredPosition = screenPos;
							}

							// Keeps the icon. Any failed condition above instead destroys it at
							// the bottom, and it is rebuilt the next time the conditions hold.
							continue;
						}
					}
				}
			}

			if( u.WTIndicator != null )
			{
				Destroy( u.WTIndicator.gameObject );
				u.WTIndicator = null;
			}
		}
	}

	//-------------------------------------------------------------------------
	// ClickSound
	//-------------------------------------------------------------------------
	public void ClickSound()
	{
		SingletonMonoPersistent<AudioController>.Instance.PlayClip( AudioGroupID.UI, AudioID.Click, 0.5f );
	}

	public void ClickInvalidSound()
	{
		SingletonMonoPersistent<AudioController>.Instance.PlayClip( AudioGroupID.UI, AudioID.ClickInvalid, 1.0f );
	}

	/// <summary>
	/// Uses the same HUD rect the indicators are placed in.
	/// </summary>
	public Vector2 WorldToHUDPosition( Vector3 position )
	{
		return Utilities.WorldToHUDPosition( m_hud, position );
	}

	
	// route indicator
	public void SetRouteIndicator( bool show, Vector3 position )
	{
		// Each call restarts the 2 second display window.
		m_showRouteIndicator = show;
		m_routeIndicatorPos = position;
		m_routeIndicatorTime = Time.unscaledTime;
	}

	private void UpdateRouteIndicator()
	{
		bool showRouteIndicator = m_showRouteIndicator;

		// Expiry uses unscaled time, so it still counts down while the game is paused.
		if( Time.unscaledTime - m_routeIndicatorTime > 2.0f )
		{
			m_showRouteIndicator = false;
		}
		
		if( m_showRouteIndicator )
		{
			Rect viewport = new Rect( 0, 0, 1, 1 );
			Vector3 vPos = Camera.main.WorldToViewportPoint( m_routeIndicatorPos );

			// The marker is hidden for the frame whenever its point is off-screen or behind the
			// camera.
			if( viewport.Contains( vPos ) && vPos.z > 0.0f )
			{
				vPos.x = vPos.x * m_hud.rect.width + m_hud.rect.x;
				vPos.y = vPos.y * m_hud.rect.height + m_hud.rect.y;
				m_routeIndicator.GetComponent<RectTransform>().anchoredPosition = vPos;
			}
			else
			{
				showRouteIndicator = false;
			}
		}
		
		m_routeIndicator.SetActive( showRouteIndicator );
	}

	//-------------------------------------------------------------------------
	// ClockUpdate
	//-------------------------------------------------------------------------
	public void ClockUpdate( float timeLeft )
	{
		// Forwards the remaining time to the status panel.
		m_combatStatusPanel.ClockUpdate( timeLeft );
	}
	
	private void Update()
	{
		//---------------------------------
		// ESCAPE KEY
		//---------------------------------
		if( GameApplication.Created )
		{
			// Escape toggles pause once the application exists, except while the target-select
			// popup is open or during initial pause mode.
			if( !m_targetSelectPopup.gameObject.activeSelf )
			{
				if( Input.GetKeyDown( KeyCode.Escape ) && !m_initialPauseMode )
				{
					PauseClicked();
				}
			}
		}
	}
}
