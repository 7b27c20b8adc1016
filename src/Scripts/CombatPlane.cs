/*
 * Flies an air-strike plane in from the side of the map opposite its target, drops bombs on it,
 * then flies off the map and destroys itself. Init builds a two-point approach path, places the
 * plane at its start, spawns the bomb weapon under the hatch and starts the engine sound. Each
 * frame Update banks and turns toward m_flightPath[0] and moves forward. It then runs the
 * Approaching, Bombing, Leaving state machine, which edits m_flightPath. Quadrants are 2-bit
 * codes: bit 0 is the half with the larger x and bit 1 the half with the larger z. They are used
 * to choose the start and exit points.
 */
using UnityEngine;
using System.Collections.Generic;

public class CombatPlane : MonoBehaviour
{
	const float CruisingAltitude = 70.0f;
	const float BombingAltitude = 35.0f;
	const float FlightSpeed = 50.0f;
	const float TurningSpeed = 1.5f;
	const float TurningdDistance = 100.0f;
	const float BombingDistance = 60.0f;
	const float BombingEndDistance = 5.0f;
	const float MaxRollSpeed = 120.0f;
	const float MaxRollAngle = 45.0f;
	const float RollStartAngle = 5.0f;
	const float AngleClamp = 35.0f;
    const float MinRollAngle = 0.5f;
    const float SidewaysDrift = 0.16f;
	const float KillDistance = 20.0f;

	public enum PlaneState
	{
		Approaching,
		Bombing,
		Leaving
	};

	public enum PlaneType
	{
		Bomber,
		Molotov
	};

    [SerializeField]
    private Transform m_propeller = null;
    [SerializeField]
    private GameObject[] m_lights = null;
    [SerializeField]
    private PlaneType m_planeType = PlaneType.Bomber;

	ConfigAbility m_configAbility = null;
	CombatUnit m_targetUnit = null;
	List<Vector3> m_flightPath = null;

	float m_roll = 0.0f;
	float m_prevRoll = 0.0f;
	float m_rollSpeed = 0.0f;

	PlaneState m_planeState = PlaneState.Approaching;

	int m_startQuadrant = 0;
	Vector3 m_prevPos = Vector3.zero;

	float m_lastBombTime = 0.0f;
	int m_bombsDropped = 0;
	CombatWeapon m_weapon = null;

	AudioChannel m_planeSoundChannel = null;

	public PlaneState State
	{
		get
		{
			return m_planeState;
		}
	}

	public void Init(ConfigAbility configAbility, CombatUnit targetUnit)
	{
		m_configAbility = configAbility;
		m_targetUnit = targetUnit;

		transform.position = CreateApproachPath();
		// Points the nose at the first waypoint so the opening turn is small.
		transform.LookAt(m_flightPath[0]);
		// Saved so CreateLeavingPath can send the plane out on the far side of the map from where
		// it came in.
		m_startQuadrant = GetQuadrant(transform.position);

		m_roll = 0.0f;
		m_prevRoll = 0.0f;
		m_rollSpeed = 0.0f;

		m_bombsDropped = 0;
		// float.MinValue lets the first bomb drop on the first Bombing frame.
		m_lastBombTime = float.MinValue;

		m_planeState = PlaneState.Approaching;

		Transform bombsT = Utilities.FindNamedChildObject(transform, UIPaths.ObjectBombHatch);
		DebugUtils.Assert(bombsT != null, "must have bomb_hatch");
		// Thing names the weapon config. Without it no weapon is made, and the null check in
		// Bombing means no bombs fall.
		bool validConfigAbility = !string.IsNullOrEmpty(m_configAbility.Thing);
		DebugUtils.DevAssert (validConfigAbility, "thing null");
		if(validConfigAbility)
		{
			ConfigWeapon configWeapon = ConfigData.Inst.GetWeapon(m_configAbility.Thing);
			if(configWeapon != null)
			{
				string pathEnd = (m_planeType == PlaneType.Bomber ? UIPaths.PrefabCombatPlaneBombs : UIPaths.PrefabCombatPlaneMolotovs);
				m_weapon = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_WEAPONS + pathEnd, bombsT.transform.position, bombsT.transform.rotation).GetComponent<CombatWeapon>();
				// Parents the weapon to the hatch and keeps its world pose, so it rides along with
				// the plane.
				m_weapon.transform.SetParent(bombsT.transform, true);
				m_weapon.Init(configWeapon, null, null, m_weapon.transform);
			}
			else
			{
				DebugUtils.DevAssert(false, "cw null");
			}
		}

		m_planeSoundChannel = SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Ability, AudioID.AirStrikePlane, 1.0f);
	}

	protected void Update()
	{
		if(m_planeSoundChannel != null && m_planeSoundChannel.valid)
		{
			// Pauses or resumes the engine sound every frame to match the global pause flag.
			SingletonMonoPersistent<AudioController>.Instance.Pause(m_planeSoundChannel, Utilities.Paused);
		}
		
		if(m_flightPath.Count > 0)
		{
			Vector3 directionToTarget = (m_flightPath[0]-transform.position).normalized;
			Quaternion nextLookAt = Quaternion.LookRotation(directionToTarget, Vector3.up);

			// Removes last frame's roll first, so the heading is blended without bank. The roll is
			// put back afterward. Without this, the roll would build up into the heading.
			transform.Rotate(new Vector3(0.0f,0.0f,-m_prevRoll));

			transform.rotation = Quaternion.Slerp(Quaternion.Euler(transform.rotation.eulerAngles), nextLookAt,
			                                      Time.deltaTime*TurningSpeed);

			transform.Rotate(new Vector3(0.0f,0.0f,m_roll));
			m_prevRoll = m_roll;

			// The angle to the waypoint is clamped to 35 degrees and mapped linearly to 0 to 45
			// degrees of bank. Example: 17.5 degrees off gives 0.5, so 22.5 degrees of bank. The
			// target bank is negated when the waypoint lies within 90 degrees of transform.right.
			float angle = Vector3.Angle(transform.forward, directionToTarget);
			bool leftDirection = Vector3.Angle(transform.right, directionToTarget) <= 90.0f;
			float angleProgress = Mathf.Min(Mathf.Abs(angle), AngleClamp) / AngleClamp;
			float targetRollAngle = Mathf.Lerp(0.0f, MaxRollAngle, angleProgress);
			if(leftDirection)
			{
				targetRollAngle = -targetRollAngle;
			}

			// The roll rate goes from 12 to 120 degrees per second, scaled by how far the roll is
			// from its target out of 90. Example: roll 0 and target 45 give 0.5, so 66 degrees per
			// second times deltaTime.
			float deltaAngle = Mathf.Abs(m_roll - targetRollAngle);
			float deltaProgress = deltaAngle / 90.0f;
			float rollAcceleration = Mathf.Lerp(12.0f, MaxRollSpeed, deltaProgress) * Time.deltaTime;

			if (Mathf.Abs(targetRollAngle) > MinRollAngle)
			{
				// Blends 70% of the previous speed with 30% of the new acceleration, then steps
				// the roll toward the target by that amount.
				m_rollSpeed = m_rollSpeed*0.7f + rollAcceleration*0.3f;
				if(m_roll < targetRollAngle)
				{
					m_roll += m_rollSpeed;
				}
				else
				{
					m_roll -= m_rollSpeed;
				}
			}
			else
			{
				// When the target bank is almost level, the roll speed resets and the current roll
				// is held as it is.
				m_rollSpeed = 0.0f;
			}
		}

		// Moves forward at 50 units/s and drifts against the roll: a roll of 45 adds 45×0.16 = 7.2
		// units/s along -right.
		transform.position = transform.position + (transform.forward*FlightSpeed - transform.right*m_roll*SidewaysDrift)*Time.deltaTime;

		if(m_propeller != null)
		{
			// Turns 10 degrees each frame.
			m_propeller.Rotate(0,0,10.0f);	
		}

		Vector3 predictedTargetPosition = GetPredictedPosition();
		Debug.DrawLine(predictedTargetPosition, predictedTargetPosition + Vector3.up*KillDistance);

		foreach(GameObject planeLight in m_lights)
		{
			// Lights are on during the last 15% of each real-time second, unaffected by time
			// scale.
			planeLight.SetActive((Time.unscaledTime % 1) > 0.85f);
		}

		switch(m_planeState)
		{
		case PlaneState.Approaching:
		{
			// Drops a waypoint once within 100 XZ units of it, but always keeps the final bombing
			// point.
			if(Extensions.XZDistance(transform.position, m_flightPath[0]) < TurningdDistance && m_flightPath.Count > 1)
			{
				m_flightPath.RemoveAt(0);
			}
			
			// The bombing point follows the predicted target position every frame, at bombing
			// altitude.
			m_flightPath[m_flightPath.Count-1] = new Vector3(predictedTargetPosition.x, BombingAltitude, predictedTargetPosition.z);

			// Within 60 XZ units the leaving path is built around the predicted position at this
			// moment.
			if(Extensions.XZDistance(transform.position, m_flightPath[m_flightPath.Count-1]) < BombingDistance)
			{
				CreateLeavingPath(predictedTargetPosition);
				m_planeState = PlaneState.Bombing;
			}

			break;
		}
		case PlaneState.Bombing:
		{
			// Speed serves as seconds between bombs. RateOfFire, below, caps how many are counted.
			if(Time.time - m_lastBombTime > m_configAbility.Speed)
			{
				m_lastBombTime = Time.time;
				// A bomb is counted even when none is dropped (combat finished, target dead, or no
				// weapon), so the plane still leaves.
				if(SingletonMono<CombatMain>.Instance.State != CombatMain.CombatState.Finished && m_targetUnit.UnState == CombatUnit.UnitState.Alive && m_weapon != null)
				{
					// Passes the plane's velocity, taken from last frame's change in position, so
					// the bomb inherits it.
					m_weapon.DropBomb((transform.position-m_prevPos)/Time.deltaTime, !m_targetUnit.Enemy, m_planeType);
				}

				m_bombsDropped++;
			}

			// Count-2 is the over-target point of the two-point leaving path. Removing it leaves
			// only the exit point.
			if(Extensions.XZDistance(transform.position, m_flightPath[m_flightPath.Count-2]) < BombingEndDistance || m_bombsDropped >= m_configAbility.RateOfFire)
			{
				m_flightPath.RemoveAt(0);
				m_planeState = PlaneState.Leaving;
			}
		
			break;
		}
		case PlaneState.Leaving:
		{
			// The exit point lies outside the map, so the plane is destroyed out of view.
			if(Extensions.XZDistance(transform.position, m_flightPath[m_flightPath.Count-1]) < KillDistance)
			{
				GameObject.Destroy(gameObject);
			}

			break;
		}
		default:
		{
			break;
		}
		}

		// Stored for the velocity estimate used when dropping bombs.
		m_prevPos = transform.position;
	}

	/// <summary>
	/// Example on a 1000×1000 map with the target at (800,_,300). The quadrant is 1, so the start
	/// is (100,98,900), the cruise point (800,70,700) and the bombing point (800,35,300). The plane
	/// starts on the opposite side in both x and z and lines up on the target's x.
	/// </summary>
	Vector3 CreateApproachPath()
	{
		m_flightPath = new List<Vector3>();

		int targetQuadrant = GetQuadrant(m_targetUnit.transform.position);

		Vector3 startPos = Vector3.zero;
		Vector3 endPos = Vector3.zero;

		if((targetQuadrant & 1) == 1)
		{
			startPos.x = SingletonMono<CameraManager>.Instance.MapWidth * 0.1f;
		}
		else
		{
			startPos.x = SingletonMono<CameraManager>.Instance.MapWidth * 0.9f;
		}

		if((targetQuadrant & 2) == 2)
		{
			startPos.z = SingletonMono<CameraManager>.Instance.MapHeight * 0.1f;
			endPos.z = m_targetUnit.transform.position.z - SingletonMono<CameraManager>.Instance.MapHeight * 0.4f;
		}
		else
		{
			startPos.z = SingletonMono<CameraManager>.Instance.MapHeight * 0.9f;
			endPos.z = m_targetUnit.transform.position.z + SingletonMono<CameraManager>.Instance.MapHeight * 0.4f;
		}

		startPos.y = 98.0f;

		endPos.x = m_targetUnit.transform.position.x;
		endPos.y = CruisingAltitude;

		m_flightPath.Add(endPos);
		m_flightPath.Add(new Vector3(m_targetUnit.transform.position.x, BombingAltitude, m_targetUnit.transform.position.z));
		
		return startPos;
	}

	/// <summary>
	/// Builds two points: over the target at bombing altitude, then an exit at height 175, half a
	/// map beyond the edge opposite the start quadrant.
	/// </summary>
	void CreateLeavingPath(Vector3 targetPos)
	{
		m_flightPath.Clear();
		
		Vector3 firstPos = targetPos;
		firstPos.y = BombingAltitude;

		m_flightPath.Add(firstPos);
		
		Vector3 endPos = Vector3.zero;
		if((m_startQuadrant & 1) == 1)
		{
			endPos.x = -SingletonMono<CameraManager>.Instance.MapWidth * 0.5f;
		}
		else
		{
			endPos.x = SingletonMono<CameraManager>.Instance.MapWidth * 1.5f;
		}

		if((m_startQuadrant & 2) == 0)
		{
			endPos.z = SingletonMono<CameraManager>.Instance.MapHeight * 1.5f;
		}
		else
		{
			endPos.z = -SingletonMono<CameraManager>.Instance.MapHeight * 0.5f;
		}
		
		endPos.y = 175.0f;
		
		m_flightPath.Add(endPos);
	}

	int GetQuadrant(Vector3 pos)
	{
		int quadrant = 0;

		// A position exactly on a midline counts as the higher half.
		if(pos.x >= SingletonMono<CameraManager>.Instance.MapWidth / 2)
		{
			quadrant |= 1;
		}

		if(pos.z >= SingletonMono<CameraManager>.Instance.MapHeight / 2)
		{
			quadrant |= 2;
		}

		return quadrant;
	}

	Vector3 GetPredictedPosition()
	{
		if(m_targetUnit.Type == UnitType.Vehicle)
		{
			CombatVehicle vehicle = (CombatVehicle)m_targetUnit;

			// For vehicles, looks ahead along the route by an index of speed/2. A speed of 20
			// gives index 10. Other units use their current position.
			return vehicle.GetRoutePosition((int)(Mathf.Abs(vehicle.CarPhysics.CurrentSpeed)/2));
		}
		else
		{
			return m_targetUnit.transform.position;
		}
	}
}
