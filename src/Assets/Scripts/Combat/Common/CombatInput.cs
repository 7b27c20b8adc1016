/*
 * Turns pointer input on the combat map into vehicle selection, route drawing and ability
 * targeting. Update ignores input until the combat-start event sets m_gameReady, then raycasts the
 * pointer onto the terrain layer and advances a finger state machine. A press enters PreDragging,
 * which after 0.025 s calls HandleTouchStart to pick a unit or route end. Holding feeds
 * HandleTouchMove, which routes the selected vehicle and scrolls the camera near edges, and a
 * release or a second finger ends the touch. Other code reads selection and state through the
 * properties and changes them through SelectVehicle, VehicleKilled and SetAbilityTargetMode.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatInput : SingletonMono<CombatInput>
{
	private enum FingerState
	{
		None,
		Selecting,
		PreDragging,
		Dragging,
		CameraDragging,
		TargetMode,
	}

	private enum InputUnitType
	{
		All,
		Friend,
		Enemy,
	}

	/// <summary>
	/// Ground distance in world units, always compared squared (6.25) for both tap and drag
	/// detection.
	/// </summary>
	private const float FirstTouchThreshold = 2.5f;

	private CombatVehicle	m_selectedVehicle;
	private CombatVehicle	m_targetingVehicle;
	private FingerState		m_fingerState = FingerState.None;
	private Vector3			m_fingerOffset;
	private Vector3			m_firstTouch;
	private float			m_firstTouchTime;
	private bool			m_gameReady = false;
	private int				m_terrainLayer;
	/// <summary>
	/// True when the touch began on a friendly route end instead of on the vehicle, so the drag
	/// continues that route instead of clearing it.
	/// </summary>
	private bool			m_extendPath;
	/// <summary>
	/// Counts drags that ended while paused; it is only ever incremented.
	/// </summary>
	private int				m_routeInPauseModeCounter;


	public CombatVehicle	Selected =>			m_selectedVehicle;
	public CombatVehicle	TargetingVehicle =>	m_targetingVehicle;
	/// <summary>
	/// Selecting and Dragging count as dragging a vehicle; PreDragging and CameraDragging do not.
	/// </summary>
	public bool				DraggingVehicle =>	( m_fingerState == FingerState.Selecting || m_fingerState == FingerState.Dragging);
	public bool				PreDragging =>		m_fingerState == FingerState.PreDragging;
	public bool				TargetMode =>		m_fingerState == FingerState.TargetMode;
	public int				RouteInPauseModeCounter => m_routeInPauseModeCounter;


	protected void Start()
	{
		DebugUtils.Assert( CombatUnitManager.Created, "no combat vehicle manager in scene" );
		m_terrainLayer = LayerMask.NameToLayer(UIPaths.LayerTerrain);
	}

	protected void Update()
	{
		if ( !m_gameReady )
		{
			return;
		}

		Ray ray = Camera.main.ScreenPointToRay( CustomInput.Instance.MousePosition );
		RaycastHit hit;
		// Off the terrain nothing else runs this frame, except that a release during Dragging
		// still ends the touch so the state cannot stay stuck.
		if ( !Physics.Raycast( ray, out hit, Mathf.Infinity, 1 << m_terrainLayer ) )
		{
			if ( m_fingerState == FingerState.Dragging && CustomInput.Instance.GetMouseButtonUp( 0 ) )
			{
				HandleTouchEnd();
			}
			return;
		}
		Vector3 pos = hit.point;
		// Flattened to y = 0 to match the x0z unit positions used in the distance checks.
		pos.y = 0;

		// detect first touch on map, if no vehicle is selected, bring up target
		if (m_fingerState == FingerState.TargetMode)
		{
			// A release counts as a tap only if it lands near the press and within 0.4 s; for
			// example, a press at (10,0,10) and a release at (11,0,12) after 0.2 s give distSqr 5,
			// which is within 6.25, so MapTargetClick fires.
			if (CustomInput.Instance.GetMouseButtonUp(0))
			{
				// ensure we don't just drag over the target
				float distSqr = (pos - m_firstTouch).sqrMagnitude;
				float timeDelta = Time.unscaledTime - m_firstTouchTime;
				if (distSqr <= (FirstTouchThreshold * FirstTouchThreshold) && timeDelta < 0.4f)
				{
					m_targetingVehicle.MapTargetClick(pos);
				}
			}

			if ( CustomInput.Instance.GetMouseButtonDown( 0 ) )
			{
				m_firstTouch = pos;
				m_firstTouchTime = Time.unscaledTime;
			}
		}
		else if ( CustomInput.Instance.TouchCount == 2 )
		{
			// A second finger cancels the touch and throws away any route being dragged.
			CancelTouch();
		}
		else if ( CustomInput.Instance.GetMouseButtonDown( 0 ) )
		{
			// starting to touch
			m_fingerState = FingerState.PreDragging;
			m_firstTouch = pos;
			m_firstTouchTime = Time.unscaledTime;
		}
		else if ( m_fingerState == FingerState.PreDragging )
		{
			// A release inside 0.025 s ends the touch without selecting; a longer hold resolves
			// the selection at the original press point.
			if ( CustomInput.Instance.GetMouseButtonUp( 0 ) )
			{
				HandleTouchEnd();
			}
			else if ( Time.unscaledTime - m_firstTouchTime > 0.025f )
			{
				HandleTouchStart( m_firstTouch );
			}
		}
		else if ( CustomInput.Instance.GetMouseButtonUp( 0 ) || CombatMain.Instance.State == CombatMain.CombatState.Finished )
		{
			HandleTouchEnd();
		}
		else if ( CustomInput.Instance.GetMouseButton( 0 ) )
		{
			HandleTouchMove( pos );
		}
	}

	/// <summary>
	/// Returns the nearest alive unit of the chosen side within the radius, skipping drones,
	/// explosive drones and Defence-class vehicles. The squared radius is multiplied by one plus
	/// the pointer's viewport height and by Zoom/FixedZoom; for example, radius 3 at viewport y 0.5
	/// with Zoom equal to FixedZoom allows distSqr up to 13.5. Each accepted unit lowers the limit
	/// to its own distance, so the last one accepted is the closest.
	/// </summary>
	private CombatUnit ClosestSelectableUnit( Vector3 pos, float maxRadius, InputUnitType type )
	{
		CombatUnit closestUnit		= null;
		List<CombatUnit> unitList	= null;
		switch ( type )
		{
			case InputUnitType.Friend:	{ unitList = CombatUnitManager.Instance.FriendlyUnits;	break; }
			case InputUnitType.Enemy:	{ unitList = CombatUnitManager.Instance.EnemyUnits;		break; }
			default:					{ unitList = CombatUnitManager.Instance.AllUnits;		break; }
		}

		float maxRadiusSqr = maxRadius * maxRadius;
		maxRadiusSqr *= 1.0f + Camera.main.ScreenToViewportPoint( CustomInput.Instance.MousePosition ).y; // magnification improves at top of screen
		maxRadiusSqr *= CameraManager.Instance.Zoom / CameraManager.Instance.FixedZoom;

		foreach ( CombatUnit unit in unitList )
		{
			Vector3 offset = pos - unit.transform.position.x0z();
			float distSqr = offset.sqrMagnitude;

			if ( unit.Type == UnitType.Drone || unit.Type == UnitType.ExplosiveDrone || unit.ConfigVehicle.Class == VehicleClass.Defence)
			{
				continue;
			}

			if ( unit.UnState == CombatUnit.UnitState.Killed )
			{
				continue;
			}

			if ( distSqr > maxRadiusSqr )
			{
				continue;
			}

			closestUnit = unit;
			maxRadiusSqr = distSqr;
		}
		return closestUnit;
	}

	/// <summary>
	/// Uses the same radius scaling and shrinking limit as ClosestSelectableUnit but measures to
	/// each vehicle's route end. Only alive vehicles that have a route and are not drones, Defence
	/// or Hq qualify.
	/// </summary>
	private CombatUnit ClosestSelectablePath( Vector3 pos, float maxRadius, InputUnitType type )
	{
		CombatVehicle closestVehicle = null;
		List<CombatVehicle> vehicleList = null;
		switch ( type )
		{
			case InputUnitType.Friend:	{ vehicleList = CombatUnitManager.Instance.FriendlyVehicles;	break; }
			case InputUnitType.Enemy:	{ vehicleList = CombatUnitManager.Instance.EnemyVehicles;		break; }
			default:					{ vehicleList = CombatUnitManager.Instance.AllVehicles;			break; }
		}

		float maxRadiusSqr = maxRadius * maxRadius;
		maxRadiusSqr *= 1.0f + Camera.main.ScreenToViewportPoint( CustomInput.Instance.MousePosition ).y; // magnification improves at top of screen
		maxRadiusSqr *= CameraManager.Instance.Zoom / CameraManager.Instance.FixedZoom;

		foreach ( CombatVehicle vehicle in vehicleList )
		{
			if ( vehicle.Route.HasRoute == false || vehicle.Type == UnitType.Drone || vehicle.Type == UnitType.ExplosiveDrone || vehicle.ConfigVehicle.Class == VehicleClass.Defence ||
				vehicle.UnState == CombatUnit.UnitState.Killed || vehicle.ConfigVehicle.Class == VehicleClass.Hq || vehicle.ConfigVehicle.Class == VehicleClass.Defence)
			{
				continue;
			}

			Vector3 offset = pos - vehicle.Route.GetEnd();
			float distSqr = offset.sqrMagnitude;
			if ( distSqr > maxRadiusSqr )
			{
				continue;
			}

			closestVehicle = vehicle;
			maxRadiusSqr = distSqr;
		}
		return closestVehicle;
	}

	/// <summary>
	/// Picks the nearest unit of either side. If there is none, or the unit is an enemy outside
	/// target mode, a friendly route end within half the select radius is used instead, and
	/// m_extendPath is set.
	/// </summary>
	private void HandleTouchStart( Vector3 touchPos )
	{
		m_extendPath = false;

		// is there a combat unit to be selected
		CombatUnit enemy = ClosestSelectableUnit( touchPos, SingletonMonoPersistent<GameApplication>.Instance.SelectRadius, InputUnitType.All );

		// if there is no unit, or if there is an enemy unit but we're not in target mode, check for a vehicle path
		if (enemy == null || (m_fingerState != FingerState.TargetMode && enemy.Enemy))
		{
			CombatUnit friendly = ClosestSelectablePath( touchPos, SingletonMonoPersistent<GameApplication>.Instance.SelectRadius * 0.5f, InputUnitType.Friend );
			if ( friendly != null )
			{
				// A nearby route end takes priority over an enemy under the finger.
				enemy = friendly;
				m_extendPath = true;
			}
		}

		// clear the fingerstate so we don't handle this twice
		m_fingerState = FingerState.None;
		if (enemy == null)
		{
			return;
		}

		// The enemy's range is shown only when the fog leaves it visible.
		if ( enemy.Enemy && enemy.FOWVisible)
		{
			enemy.ShowEnemyUnitRange();
		}

		// if we have a vehicle selected and the click target is an enemy, make it the selected vehicle's target
		if ( m_selectedVehicle != null && enemy.Enemy )
		{
			m_selectedVehicle.SelectTarget( enemy );
		}
		else if ( !enemy.Enemy && enemy.Type == UnitType.Vehicle)
		{
			SelectVehicle( enemy as CombatVehicle, touchPos, false, m_extendPath );
			CombatUIController.Instance.ClickSound();
		}
		else if (!enemy.Enemy)
		{
			return;
		}
	}
	/// <summary>
	/// Does nothing without a selected vehicle. In None, PreDragging or CameraDragging the touch
	/// only switches to CameraDragging once it moves past the threshold; only Selecting and
	/// Dragging reach the routing code.
	/// </summary>
	public void HandleTouchMove( Vector3 pos )
	{
		bool scrollAttempted = false;

		if ( m_selectedVehicle == null )
		{
			return;
		}

		Vector3 offset = pos - m_firstTouch;
		if ( m_fingerState == FingerState.None || m_fingerState == FingerState.PreDragging || m_fingerState == FingerState.CameraDragging)
		{
			if ( offset.sqrMagnitude > ( FirstTouchThreshold * FirstTouchThreshold ) )
			{
				m_fingerState = FingerState.CameraDragging;
			}
			return;
		}

		// Shifted by the offset recorded at selection, so the route follows the grabbed point
		// rather than the fingertip.
		pos += m_fingerOffset;

		float distFromEdge = CameraManager.Instance.PositionNearEdge(pos, 0.16f);
		// Near an edge the camera moves toward the point by 0.5 times the edge distance, capped at
		// 3.3, so at most 1.65; when MoveTowards returns true, no route point is added this frame.
		if ( distFromEdge > 0 )
		{
			scrollAttempted = CameraManager.Instance.MoveTowards(pos, 0.5f * Mathf.Min(distFromEdge, 3.3f));
		}

		if ( !scrollAttempted && offset.sqrMagnitude > ( FirstTouchThreshold * FirstTouchThreshold ) )
		{
			// The first real drag out of Selecting clears the old route unless it is being
			// extended and completes the tutorial steps; the state then becomes Dragging, so this
			// runs once per drag.
			if ( m_fingerState == FingerState.Selecting )
			{
				if ( m_extendPath == false )
				{
					m_selectedVehicle.Route.ClearRoute();
				}

				TutorialEvents.NotifyTutorialCompleted("ct.friendly.bat_tutorial.static_fight.finger");
				TutorialEvents.NotifyTutorialCompleted("ct.friendly.bat_tutorial.recon_fight.finger");
				TutorialEvents.NotifyTutorialCompleted("ct.friendly.bat_tutorial.static_fight.paint");
				TutorialEvents.NotifyTutorialCompleted("ct.finger.bat_tutorial.ability_fight");
			}
			m_fingerState = FingerState.Dragging;

			// Each move past the threshold routes the vehicle to the shifted point and cancels any
			// still ability.
			m_selectedVehicle.RouteTo( pos );
			m_selectedVehicle.CancelStillAbility();
		}
	}

	/// <summary>
	/// Slow motion is cleared only when not paused, and a drag ending during pause is counted.
	/// </summary>
	private void HandleTouchEnd()
	{
		if ( !Utilities.Paused )
		{
			Utilities.ClearSlowMo();
		}
		if (m_fingerState == FingerState.Dragging && Utilities.Paused)
		{
			m_routeInPauseModeCounter++;
		}

		m_fingerState = FingerState.None;
	}

	/// <summary>
	/// Unlike HandleTouchEnd, a drag in progress is discarded by clearing the route.
	/// </summary>
	private void CancelTouch()
	{
		if ( m_selectedVehicle != null )
		{
			if ( m_fingerState == FingerState.Dragging )
			{
				m_selectedVehicle.Route.ClearRoute();
			}
		}
		m_fingerState = FingerState.None;
		if ( !Utilities.Paused )
		{
			Utilities.ClearSlowMo();
		}
	}

	/// <summary>
	/// Button selection leaves the finger state, slow motion and route untouched, then pulses the
	/// ring.
	/// </summary>
	public void SelectVehicle( CombatVehicle vehicle )
	{
		SelectVehicle( vehicle, Vector3.zero, true, false );
		vehicle.PulseRing();
	}

	private void SelectVehicle( CombatVehicle vehicle, Vector3 touchPos, bool buttonClick, bool pathClick )
	{
		DebugUtils.Assert( vehicle != null, "shouldn't be null" );

		m_fingerOffset = Vector3.zero;

		// A plain tap on the vehicle that is already selected clears its route so a new one can be
		// drawn.
		if ( !buttonClick && !pathClick )
		{
			if ( ReferenceEquals( vehicle, m_selectedVehicle ) )
			{
				m_selectedVehicle.Route.ClearRoute();
			}
		}

		// A different vehicle replaces the old selection only after the old one is deselected.
		if ( m_selectedVehicle != null && ( !ReferenceEquals( vehicle, m_selectedVehicle ) ) )
		{
			DeselectVehicle();
		}

		m_selectedVehicle = vehicle;

		// Touch selection enters Selecting, starts slow motion unless paused, and records the
		// offset from the touch to the vehicle or its route end.
		if ( !buttonClick )
		{
			m_fingerState = FingerState.Selecting;
			if ( !Utilities.Paused )
			{
				Utilities.SetSlowMo();
			}

			if ( pathClick )
			{
				m_fingerOffset = vehicle.Route.GetEnd().x0z() - touchPos;
			}
			else
			{
				m_fingerOffset = vehicle.transform.position.x0z() - touchPos;
			}
		}

		m_selectedVehicle.ShowAsSelected( true );
		m_selectedVehicle.ShowTargetLine( null, true );

		UICombatEvents.NotifyVehicleSelected( m_selectedVehicle, true );
	}

	/// <summary>
	/// Leaves m_selectedVehicle set; each caller overwrites it or clears it afterwards.
	/// </summary>
	private void DeselectVehicle()
	{
		m_selectedVehicle.ShowAsSelected( false );
		UICombatEvents.NotifyHidePopups();
		UICombatEvents.NotifyVehicleSelected( m_selectedVehicle, false );
		CombatUnitManager.Instance.VisibilityRange.SetMeshRenderer(false);
		CombatUnitManager.Instance.VisibilityRange.gameObject.SetActive(false);
	}

	/// <summary>
	/// Acts only when the killed vehicle is the selected one, resetting the selection, slow motion
	/// and finger state.
	/// </summary>
	public void VehicleKilled( CombatVehicle vehicle )
	{
		if ( vehicle == m_selectedVehicle )
		{
			DeselectVehicle();
			if ( !Utilities.Paused )
			{
				Utilities.ClearSlowMo();
			}
			m_fingerState = FingerState.None;
			m_selectedVehicle = null;
		}
	}

	/// <summary>
	/// Enabling overrides any touch in progress and disabling resets to None; the targeting vehicle
	/// is stored either way.
	/// </summary>
	public void SetAbilityTargetMode( CombatVehicle targetingVehicle, bool enable )
	{
		m_targetingVehicle = targetingVehicle;
		if ( enable )
		{
			m_fingerState = FingerState.TargetMode;
		}
		else
		{
			m_fingerState = FingerState.None;
		}
	}

	/// <summary>
	/// Update ignores input until this subscription receives the combat-start event.
	/// </summary>
	private void OnEnable()
	{
		UICombatEvents.OnCombatStart += OnCombatStart;
	}

	private void OnDisable()
	{
		UICombatEvents.OnCombatStart -= OnCombatStart;
	}

	private void OnCombatStart()
	{
		m_gameReady = true;
	}
}
