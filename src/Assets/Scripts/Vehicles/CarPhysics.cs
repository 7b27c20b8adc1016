using UnityEngine;
using System.Collections.Generic;

// emulates a car with drifting and the sort.
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(CombatVehicle))]
public class CarPhysics : MonoBehaviour
{
	private enum FrictionType
	{
		Tarmac,
		Snow,
		Ice
	}

	private const float DriftRangeBegin = 30;
	private const float DriftRangeEnd = 160;
	private const float DriftForce = 20;
	private const float PathForce = 100;
	private const float PathRange = 6;
	private const float UprightForce = 50;
	private const float UprightRange = 1;

	public const float SuspensionForce = 10;
	public const float SuspensionDamping = 0.1f;

	private const float PredictTime = 0.1f;
	private const float StopFriction = 2; // kmh
	private const float GroundSmooth = 0.5f;
	private const float ThightTurnRadius = 10;

	private const int NumGears = 3;

	private const float CenterOfForceRelHeight = 0.25f; // at 1/4 of the chassis height

	[SerializeField]
	private Transform m_prefabSkidTrail;
	private float m_originalMaxSpeed;
	private float AccelerationForce = 4;
	private float ReversingSpeedFactor = 0.7f;
	private float m_maxSpeed = 50;

	private Transform m_front;
	private Transform m_rear;
	private Transform m_trailerFront;
	private Transform m_trailerRear;
	protected bool m_stop = true;
	[SerializeField]
	private float m_wheelRadius;
	protected bool m_showDebug;

	// automatic gear shift
	int m_gear;
	/// <summary>
	/// One entry more than the gear count, because each gear reads both its own lower threshold and
	/// the next gear's upper one.
	/// </summary>
	float[] m_gearDistribution = new float[NumGears+1];
	float m_turnRadius = float.MaxValue;
	private FrictionType m_frictionType;

	public Transform PrefabSkidTrail { get { return m_prefabSkidTrail; } }
	public float MaxSpeed { get { return m_maxSpeed; } set { m_maxSpeed = value; } }
	public float OriginalMaxSpeed { get { return m_originalMaxSpeed; } set { } }
	public float MaxReversingSpeed { get { return m_maxSpeed * ReversingSpeedFactor; } }
	public float WheelRadius { get { return m_wheelRadius; } set { m_wheelRadius = value; } }
	public bool ShowDebug { get { return m_showDebug; } }
	/// <summary>
	/// True when there is no route, under EMP, or when slowed to zero. Stopping zeroes the revs,
	/// applies brakes and skips drift and path keeping.
	/// </summary>
	public bool Stopping { get { return m_stop || m_vehicle.UnderEMP || ExternalSlowdown <= 0; } }
	
	public float Friction
	{
		set
		{
			// Above 0.67 is tarmac, above 0.33 is snow, and anything at or below 0.33, including
			// negatives, is ice.
			if (value > 0.67f)
				m_frictionType = FrictionType.Tarmac;
			else if (value > 0.33f)
				m_frictionType = FrictionType.Snow;
			else
				m_frictionType = FrictionType.Ice;
		}
	}

	public float RevsFactor { get; private set; }
	public float CurrentSpeed { get; private set; }
	public float SteeringAngle { get; private set; }
	public float TerrainCostFactor { private get; set; }
	public float ExternalSlowdown { get; set; }

	public bool Reverse
	{
		get { return m_reverse; }
		set { m_reverse = value; }
	}

	protected void Awake()
	{
		m_gear = 0;
		m_alive = true;
		Friction = 1.0f;
		TerrainCostFactor = 1f;
		SteeringAngle = 0f;
	}
	
	/// <summary>
	/// Signed, so it is negative while reversing.
	/// </summary>
	public float SpeedFactor { get { return CurrentSpeed / MaxSpeed; } }
	private List<CarSimpleWheel> m_wheels = new List<CarSimpleWheel>();

	private Vector3 m_pointTowards;
	private Vector3 m_closestWP;

	private bool m_alive;
	private bool m_reverse;
	private int m_terrainLayerMask;
	private Vector3 m_groundUpSmoothed = Vector3.up;

	public void Init()
	{
		DebugUtils.Assert(m_prefabSkidTrail != null, "m_prefabSkidTrail");
		
		m_terrainLayerMask = 1 << LayerMask.NameToLayer(UIPaths.LayerTerrain);

		m_vehicle = gameObject.GetComponent<CombatVehicle>();

		m_maxSpeed = CombatDriverStats.GetVehicleSpeed(m_vehicle);
        m_originalMaxSpeed = m_maxSpeed;
		
		SetupGears();

		ReversingSpeedFactor = m_vehicle.Enemy ? ConfigConsts.Inst.AIReversingSpeedFactor : ConfigConsts.Inst.ReversingSpeedFactor;

		DebugUtils.Assert(ReversingSpeedFactor > 0, "ReversingSpeedFactor must be larger than zero");
		DebugUtils.Assert(m_maxSpeed > 0, "m_maxSpeed must be larger than zero");

		// find the padding collider
		var box = GetComponent<BoxCollider>();
		BoxCollider trailerBox = null;
		DebugUtils.Assert(box != null, "no box collider for vehicle rigidbody");

		// find the rigid body of the car
		m_rigidbody = GetComponent<Rigidbody>();
		m_rigidbody.mass = PhysUtils.CalculateGameSuitableMass(box);
		m_accumMass = m_rigidbody.mass;
		m_rigidbody.centerOfMass = box.center;

		// used as drag factor
		m_rigidbody.angularDrag = 0.1f;
		m_rigidbody.drag = 0.1f;
		
		// find the trailer rigidbody, if any
		m_trailerBody = null;
		Transform trailer = Utilities.FindNamedChildObject(transform, UIPaths.ObjectTrailer);
		if (trailer != null)
		{
			trailerBox = trailer.gameObject.GetComponent<BoxCollider>();
			DebugUtils.Assert(trailerBox != null, "no box collider for trailer rigidbody");
			
			m_trailerBody = trailer.gameObject.GetComponent<Rigidbody>();
	
			// used as drag factor
			m_trailerBody.angularDrag = 0.1f;
			m_trailerBody.drag = 0.1f;
			
			DebugUtils.Assert(m_trailerBody != null, "no trailer rigidbody");
			m_trailerBody.centerOfMass = trailerBox.center;
			m_trailerBody.mass = PhysUtils.CalculateGameSuitableMass(trailerBox);
			m_accumMass += m_trailerBody.mass;
		}

		// init wheels
		int WheelId = 1;
		// Wheel ids start at 1, and wheels are added until Init fails for the next id.
		while (true)
		{
			var wheel = new CarSimpleWheel(this);
			if (!wheel.Init(WheelId))
				break;

			m_wheels.Add(wheel);
			++WheelId;
		}

		var f = new GameObject();
		f.name = UIPaths.ObjectFrontWheel;
		m_front = f.transform;

		var r = new GameObject();
		r.name = UIPaths.ObjectRearWheel;
		m_rear = r.transform;

		m_front.parent = box.transform;
		m_front.localRotation = Quaternion.identity;
		m_front.localScale = Vector3.one;
		// 40% of the box length ahead of the centre, scaled by local z scale. For size.z 4 and
		// scale 1 this is 1.6 in front.
		m_front.localPosition = box.center + .4f * Vector3.forward * box.size.z * box.transform.localScale.z;
		// Keeps 3/4 of the height, so the force point sits below the box centre and pitching
		// torque is reduced.
		m_front.localPosition -= CenterOfForceRelHeight * new Vector3(0, m_front.localPosition.y, 0);
		
		m_rear.parent = box.transform;
		m_rear.localRotation = Quaternion.identity;
		m_rear.localScale = Vector3.one;
		m_rear.localPosition = box.center - .4f * Vector3.forward * box.size.z * box.transform.localScale.z;
		m_rear.localPosition -= CenterOfForceRelHeight * new Vector3(0, m_rear.localPosition.y, 0);
		
		if (m_trailerBody != null)
		{
			var tf = new GameObject();
			tf.name = UIPaths.ObjectTrailerFrontWheel;
			m_trailerFront = tf.transform;

			var tr = new GameObject();
			tr.name = UIPaths.ObjectTrailerRearWheel;
			m_trailerRear = tr.transform;

			m_trailerFront.parent = trailerBox.transform;
			m_trailerFront.localRotation = Quaternion.identity;
			m_trailerFront.localScale = Vector3.one;
			m_trailerFront.localPosition = trailerBox.center + .4f * Vector3.forward * trailerBox.size.z * trailerBox.transform.localScale.z;
			
			m_trailerRear.parent = trailerBox.transform;
			m_trailerRear.localRotation = Quaternion.identity;
			m_trailerRear.localScale = Vector3.one;
			m_trailerRear.localPosition = trailerBox.center - .4f * Vector3.forward * trailerBox.size.z * trailerBox.transform.localScale.z;
			m_trailerRear.localPosition -= CenterOfForceRelHeight * new Vector3(0, m_trailerRear.localPosition.y, 0);
		}
		else
		{
			// Aliasing lets route and reverse code use m_trailerRear whether or not a trailer
			// exists.
			m_trailerRear = m_rear; // alias the rear
		}

		m_pointTowards = m_front.transform.position;
		m_pointTowards.y = 0;

		m_closestWP = m_front.transform.position;
		m_closestWP.y = 0;
	}

	// speed is in m/s
	// return the friction coefficient, max 1, and indicate whether we're slipping
	private float GetFrictionLateral(float speed, out bool slip)
	{
		float motionlessLimit, limit;
		switch (m_frictionType)
		{
			case FrictionType.Tarmac:
				motionlessLimit = 4.0f;
				limit = 4.0f;
				break;

			case FrictionType.Snow:
				motionlessLimit = 4.0f;
				limit = 2.0f;
				break;

			default:
				motionlessLimit = 2.0f;
				limit = 1.0f;
				break;
		}

		float sign = 1;
		// EaseOut receives a non-negative speed, and the sign is restored afterwards so the force
		// opposes the motion.
		if (speed < 0)
		{
			speed *= -1;
			sign = -1;
		}
		
		// Slipping starts once the lateral speed reaches the motionless limit: 4 m/s on tarmac and
		// snow, 2 on ice.
		slip = speed >= motionlessLimit;

		return sign * MathUtils.EaseOut(speed, motionlessLimit, limit);
	}

	private float GetFrictionLongitudinal()
	{
		switch (m_frictionType)
		{
			case FrictionType.Tarmac: return 1;
			case FrictionType.Snow: return 0.9f;
			default: return 0.7f;
		}
	}

	// physics part

	// the car doesn't really behave as a rigged physics object, so we need some hacks on top of that:
	// - use pointToward direction to update the momentum of the car
	// - drift is invoked when there's too much angular speed
	// - max speed speficied by the parent is a max speed our of the terrain

	private float m_accumMass;
	private Vector3 m_front_pos;
	private Vector3 m_rear_pos;
	private float m_smoothAudioSpeed;
	private float m_audioGearChange;

	private Rigidbody m_rigidbody;
	private Rigidbody m_trailerBody;

	public bool Grounded { get { return m_grounded; } }
	public bool Slip { get { return m_slip; } }
	public CombatVehicle Vehicle { get { return m_vehicle; } }

	private bool m_grounded;
	private bool m_slip;
	private CombatVehicle m_vehicle;
	public float AccumMass { get { return m_accumMass; } }
	
	void SetupGears()
	{
		// these are the revs (in meters per sec) to switch for the previous gear
		m_gearDistribution[0] = 0;
		m_gearDistribution[1] = 0.42f * MaxSpeed;
		m_gearDistribution[2] = 0.71f * MaxSpeed;
		m_gearDistribution[3] = MaxSpeed;

	}

	protected void CalculateSpeedValues()
	{
		var local_velocity = transform.InverseTransformDirection(m_rigidbody.velocity);

		CurrentSpeed = local_velocity.z;

		// smooth the speed
		if (CurrentSpeed > m_smoothAudioSpeed)
		{
			// Rises by at most 10% of MaxSpeed per second and falls by up to 50% per second. With
			// MaxSpeed 50 and a 0.02 s step that is 0.1 up or 0.5 down per step.
			float maxIncrease = 0.1f * MaxSpeed * Time.fixedDeltaTime;
			m_smoothAudioSpeed += Mathf.Min(maxIncrease, CurrentSpeed - m_smoothAudioSpeed);
		}
		else
		{
			float maxDecrease = 30 / 60.0f * MaxSpeed * Time.fixedDeltaTime;
			m_smoothAudioSpeed -= Mathf.Min(maxDecrease, m_smoothAudioSpeed - CurrentSpeed);
		}

		// dont consider slowdown in engine revs factor, we want to calculate the revs at our max potential speed
		if (Stopping)
		{
			RevsFactor = 0;
			m_gear = 0;
		}
		else if (m_reverse)
		{
			// While reversing the smoothed speed is negative, and dividing by the negated
			// reversing speed keeps the factor positive.
			RevsFactor = m_smoothAudioSpeed / -MaxReversingSpeed;
			m_gear = 0;
		}
		else
		{
			// check gear shifting down
			if (m_gear > 0 && m_smoothAudioSpeed < m_gearDistribution[m_gear])
			{
				m_audioGearChange = 0.15f;
				--m_gear;
			}
			// check gear shifting up
			else if (m_gear < NumGears-1 && m_smoothAudioSpeed > m_gearDistribution[m_gear+1])
			{
				m_audioGearChange = 0.15f;
				++m_gear;
			}

			// if gear changed, set the revs factor to 0.1, so we represent a delay while changing gears and the braking
			if (m_audioGearChange > 0)
			{
				m_audioGearChange -= Time.fixedDeltaTime;
				RevsFactor = 0.1f;
			}
			else
			{
				// m_gear stays within 0..NumGears-1, so m_gear+1 indexes the next gear's upper
				// threshold. With MaxSpeed 50 the thresholds are 0, 21, 35.5 and 50, and at
				// smoothed speed 28 in gear 1 the factor is 28/35.5 ≈ 0.79.
				RevsFactor = m_smoothAudioSpeed / m_gearDistribution[m_gear+1]; 
			}
		}
	}

	public Vector3 GetRoutePos()
	{
		return (m_reverse ? m_trailerRear : m_front).position.x0z();
	}

	public void Kill()
	{
		m_alive = false;
		// The main collider is moved to the ammo layer when killed.
		m_vehicle.MainCollider.gameObject.layer = LayerMask.NameToLayer(UIPaths.LayerAmmo);
	}

	// return the foward max speed as a min between the local max speed and the terrain max speed
	// scale the max speed based on the tightness of the carvature of the paths
	protected float MaxSpeedScale(Vector3 towardsWaypoint)
	{
		// A turn radius of 5 gives 0.5. With no route, float.MaxValue clamps to 1.
		float angleFactor = Mathf.Clamp01(m_turnRadius / ThightTurnRadius);

		// scale up scenario from 2 paths to 8 and you start moving
		int minPathCount = m_vehicle.RouteAndPathCount > 1 ? m_vehicle.RouteAndPathCount : 1;
		float scenarioFactor = Mathf.Clamp01(minPathCount / 8f);

		// ExternalSlowdown can cap the result but never raise it above the other factors. Values
		// at or below 0 already make Stopping true.
		return TerrainCostFactor * Mathf.Min(ExternalSlowdown, Mathf.Min(angleFactor, scenarioFactor));
	}

	protected virtual void FixedUpdate()
	{
		// Runs before the alive check so speed and revs keep updating after Kill.
		CalculateSpeedValues();

		if (!m_alive)
			return;

		UpdateDrag(m_rigidbody);
		if (m_trailerBody != null)
			UpdateDrag(m_trailerBody);

		UpdateTowards();

		KeepUpRight();

		m_grounded = false;
		foreach (CarSimpleWheel wheel in m_wheels)
		{
			// Step() is called first so the || cannot skip any wheel once one is grounded.
			m_grounded = wheel.Step() || m_grounded;
		}

		// pre-predict the position we'll be in PredictTime
		Vector3 pos;
		if (!m_reverse)
		{
			pos = m_front.transform.position + m_rigidbody.GetPointVelocity(m_front.transform.position) * PredictTime;
		}
		else if (m_trailerBody == null)
		{
			pos = m_rear.transform.position + m_rigidbody.GetPointVelocity(m_rear.transform.position) * PredictTime;
		}
		else
		{
			pos = m_trailerRear.transform.position + m_trailerBody.GetPointVelocity(m_trailerRear.transform.position) * PredictTime;
		}

		Vector3 direction = m_pointTowards - pos;
		direction.y = 0;
		if (m_showDebug)
		{
			Debug.DrawLine(pos, pos + direction, Color.white);
		}
		direction.Normalize();

		// predict the angle offset
		var angularTurnFactor = Quaternion.Euler( m_rigidbody.angularVelocity.get_0y0() * -Mathf.Rad2Deg * PredictTime * 2 );
		Vector3 intendedDir = angularTurnFactor * m_rigidbody.transform.forward.x0z();

		float speedSign = m_reverse ? -1 : 1;
		if (m_vehicle.RouteAndPathCount > 1)
		{
			intendedDir = angularTurnFactor * direction * speedSign;

			// avoid too-sharp turns when reversing
			if (m_reverse)
			{
				if (m_trailerBody == null)
				{
					// Subtracting twice the lateral component mirrors the direction across the
					// chassis axis, so reverse steering flips side.
					intendedDir += m_rigidbody.transform.right.x0z() * Vector3.Dot(intendedDir, m_rigidbody.transform.right.x0z()) * -2; // do a 180degree minus Ang
				}
				else
				{
					// compute direction between vehicle and trailer
					float trailerOppoRight = Vector3.Dot(direction, m_trailerBody.transform.right.x0z());
					float vehicleDotTrailerRight = Vector3.Dot(m_rigidbody.transform.forward.x0z(), m_trailerBody.transform.right.x0z());

					// Removing the car's sideways offset relative to the trailer steers the
					// trailer toward the target while limiting jackknifing against the car.
					trailerOppoRight -= vehicleDotTrailerRight;
					intendedDir = m_trailerBody.transform.forward.x0z() - m_trailerBody.transform.right.x0z() * trailerOppoRight;
					intendedDir.Normalize();
				}
			}
		}

		if (m_showDebug)
		{
			Debug.DrawLine(m_front.transform.position, m_front.transform.position + intendedDir, Color.white);
		}

		SteeringAngle = -Mathf.Rad2Deg * MathUtils.AngleBetween(intendedDir, m_rigidbody.transform.forward);

		m_slip = false;
		bool slip;

		if (m_grounded)
		{
			// non holonomic constraints, they can't slip to right
			Vector3 wheelPos = m_front.position;
			// The front lateral axis follows the steered direction (its right-hand perpendicular
			// in XZ), while the rear uses the chassis right. This difference is what turns the
			// car.
			Vector3 wheelAxis = new Vector3(intendedDir.z, 0, -intendedDir.x);
			DoLateralForce(m_rigidbody, wheelPos, wheelAxis, out slip);
			m_slip = m_slip || slip;

			wheelPos = m_rear.position;
			wheelAxis = m_rigidbody.transform.right.x0z();
			DoLateralForce(m_rigidbody, wheelPos, wheelAxis, out slip);
			m_slip = m_slip || slip;

			if (m_trailerBody != null)
			{
				Vector3 wfPos = m_trailerFront.position;
				Vector3 wfAxis = m_trailerFront.right.x0z();
				DoLateralForce(m_trailerBody, wfPos, wfAxis, out slip);
				m_slip = m_slip || slip;
			}

			if (m_trailerBody != null)
			{
				Vector3 wfPos = m_trailerRear.position;
				Vector3 wfAxis = m_trailerRear.right.x0z();
				DoLateralForce(m_trailerBody, wfPos, wfAxis, out slip);
				m_slip = m_slip || slip;
			}
		}

		UpdateSkidTrails();

		if (Stopping)
		{
			// forward wheel braking

			Vector3 wfPos = m_front.position;
			Vector3 wfVel = m_rigidbody.GetPointVelocity(wfPos);
			wfVel.y = 0;
			// Deceleration of twice the horizontal point velocity, so braking fades as the point
			// slows.
			Vector3 wfForce = wfVel * -2 * m_rigidbody.mass;
			m_rigidbody.AddForceAtPosition(wfForce, wfPos);
			if (m_showDebug)
			{
				Debug.DrawLine(wfPos, wfPos + wfForce / m_rigidbody.mass, Color.magenta);
			}

			// rear wheel braking
			
			if (m_trailerBody == null)
			{
				Vector3 wrPos = m_rear.position;
				Vector3 wrVel = m_rigidbody.GetPointVelocity(wrPos);
				wrVel.y = 0;
				Vector3 wrForce = wrVel * -2 * m_rigidbody.mass;
				m_rigidbody.AddForceAtPosition(wrForce, wrPos);
				if (m_showDebug)
				{
					Debug.DrawLine(wrPos, wrPos + wrForce / m_rigidbody.mass, Color.magenta);
				}
			}
			
			if (m_trailerBody != null)
			{
				Vector3 tfPos = m_trailerFront.position;
				Vector3 tfVel = m_trailerBody.GetPointVelocity(tfPos);
				tfVel.y = 0;
				Vector3 tfForce = tfVel * -2 * m_trailerBody.mass;
				m_trailerBody.AddForceAtPosition(tfForce, tfPos);
				if (m_showDebug)
				{
					Debug.DrawLine(tfPos, tfPos + tfForce / m_trailerBody.mass, Color.magenta);
				}
				
				Vector3 trPos = m_trailerRear.position;
				Vector3 trVel = m_trailerBody.GetPointVelocity(trPos);
				trVel.y = 0;
				Vector3 trForce = trVel * -2 * m_trailerBody.mass;
				m_trailerBody.AddForceAtPosition(trForce, trPos);
				if (m_showDebug)
				{
					Debug.DrawLine(trPos, trPos + trForce / m_trailerBody.mass, Color.magenta);
				}
			}
		}
		else if (m_grounded)
		{
			float speedScale = MaxSpeedScale(direction);

			// Going forward, drive is applied at the car's front. Reversing with a trailer, it is
			// applied only at the trailer's rear. Without a trailer both points are driven.
			if (m_trailerBody == null || !m_reverse)
			{
				Vector3 wheelForce = speedSign * intendedDir * AccelerationForce * speedScale * m_accumMass * GetFrictionLongitudinal();
				m_rigidbody.AddForceAtPosition(wheelForce, m_front.position);

				if (m_showDebug)
				{
					Debug.DrawLine(m_front.position, m_front.position + 1000*wheelForce / m_accumMass, Color.red);
				}
			}
			
			if (m_trailerBody == null || m_reverse)
			{
				Rigidbody r = m_trailerBody != null ? m_trailerBody : m_rigidbody;
				Vector3 forcePos = m_trailerBody != null ? m_trailerRear.position : m_rear.position;

				Vector3 wheelForce = speedSign * r.transform.forward;
				wheelForce.y = 0;
				// Scaled by the combined mass even when applied to the trailer body alone.
				wheelForce = wheelForce * AccelerationForce * speedScale * m_accumMass * GetFrictionLongitudinal();
				r.AddForceAtPosition(wheelForce, forcePos);
				if (m_showDebug)
				{
					Debug.DrawLine(forcePos, forcePos + 1000 * wheelForce / m_accumMass, Color.red);
				}
			}
		}

		if (!Stopping)
		{
			if (m_trailerBody == null)
				KeepDrift(direction, m_rigidbody);
			else
				KeepDrift(direction, m_reverse ? m_trailerBody : m_rigidbody);
		}

		if (!Stopping)
		{
			KeepPath();
		}
	}

	private void DoLateralForce(Rigidbody rb, Vector3 wheelPos, Vector3 wheelAxis, out bool slip)
	{
		// get rb velocity, only on the right axis
		Vector3 worldVel = rb.GetPointVelocity(wheelPos);
		worldVel.y = 0;
		float worldSpeedAlongRight = Vector3.Dot(wheelAxis, worldVel);
		
		// wheelforce is just the lateral force opposing current speed
		Vector3 wheelForce = wheelAxis * -1 * GetFrictionLateral(worldSpeedAlongRight, out slip) * rb.mass;
		
		rb.AddForceAtPosition(wheelForce, wheelPos);
		if (m_showDebug)
		{
			Debug.DrawLine(wheelPos, wheelPos + wheelForce / rb.mass, slip ? Color.red : Color.yellow);
		}
	}

	// enforce a certain drift to the player rigidbody so it doesn't stop while facing the target
	// the amount of drift should be dependant on the tightness of the angle between dir and the la
	protected void KeepDrift(Vector3 towards, Rigidbody rb)
	{
		Quaternion angularTurnFactor = Quaternion.Euler(rb.angularVelocity.get_0y0() * Mathf.Rad2Deg * PredictTime);
		Vector3 dir = rb.transform.forward.x0z() * (m_reverse ? -1 : 1);
		Vector3 intendedDir = angularTurnFactor * dir;
		// Unsigned angle. The cross product below gives the side.
		float turnAngle = Vector3.Angle(intendedDir, towards);

		// hint the cross to know if we're left or right
		if (Vector3.Cross(intendedDir, towards).y < 0)
			turnAngle *= -1;

		float angDrift = MathUtils.SteppedRamp(turnAngle, DriftRangeBegin, DriftRangeEnd, DriftForce);

		// torque not depends on the weight
		Vector3 driftForce = new Vector3(0, angDrift, 0) * m_accumMass;
		rb.AddTorque(driftForce);
		if (m_showDebug)
		{
			Debug.DrawLine(rb.worldCenterOfMass, rb.worldCenterOfMass + driftForce / rb.mass, Color.yellow);
		}
	}

	// enforce the car to keep the current path
	protected void KeepPath()
	{
		Vector3 pos = transform.position;
		Vector3 predictPos = pos + m_rigidbody.velocity * PredictTime;
		predictPos.y = 0;

		Vector3 diff = m_closestWP - predictPos;
		float length = diff.magnitude;
		diff.Normalize();

		// increase force of path keeping when length is way bigger than predict distance
		float directionDotNormal = Mathf.Clamp(Vector3.Dot(-diff, m_rigidbody.velocity) * 0.17f, -0.5f, 0.5f) + 0.5f;

		// multiply by accum mass so it's mass independent
		Vector3 forceVector = MathUtils.CubicCurve(length * directionDotNormal, PathRange, PathForce) * diff * m_accumMass;
		m_rigidbody.AddForce(forceVector);
		if (m_showDebug)
		{
			Debug.DrawLine(m_rigidbody.worldCenterOfMass, m_rigidbody.worldCenterOfMass + forceVector / m_rigidbody.mass, Color.blue);
		}
	}

	// called in fixed time, update the physics to simulate a raytracing
	// enforce the car to be upright before accelerating forward
	// works around the calculations of rigidbodies
	protected void KeepUpRight()
	{
		Vector3 groundUp = Vector3.up;
		Vector3 pos = transform.position;
		Vector3 predictPos = pos + m_rigidbody.velocity * PredictTime;

		RaycastHit hit;
		// Cast from 2 above the predicted position with length 2.1, so terrain up to 0.1 below
		// that point still counts as ground.
		if (Physics.Raycast(new Ray(predictPos + Vector3.up * 2, Vector3.down), out hit, 2.1f, m_terrainLayerMask))
		{
			groundUp = hit.normal;
		}

		// so we can predict the next angle
		var angularTurnFactor = Quaternion.Euler(m_rigidbody.angularVelocity * Mathf.Rad2Deg * PredictTime);
		Vector3 up = angularTurnFactor * transform.up;

		// slow down normal convergence when there's a raycast hit
		m_groundUpSmoothed = m_groundUpSmoothed * GroundSmooth + groundUp * (1 - GroundSmooth);

		Vector3 diff = Vector3.Cross(up, m_groundUpSmoothed);

		// normalize to avoid over-enforcement when reaching 180deg
		if (Vector3.Dot(up, m_groundUpSmoothed) < 0)
			diff.Normalize();

		// multiply by rigid body mass so it's independent to the rigidbody mass
		diff = MathUtils.CubicCurve(diff, UprightRange, UprightForce) * m_rigidbody.mass;
		m_rigidbody.AddTorque(diff);
		if (m_showDebug)
		{
			Debug.DrawLine(m_rigidbody.worldCenterOfMass, m_rigidbody.worldCenterOfMass + diff / m_rigidbody.mass, Color.green);
		}
	}

	// drag instead of constant velocity h axis
	private void UpdateDrag(Rigidbody rb)
	{
		Vector3 lateralVelocity = rb.velocity.x0z();
		float maxSpeed = m_maxSpeed;
		if (m_reverse)
			maxSpeed *= ReversingSpeedFactor;

		// Squared with its sign kept, the drag gives a deceleration of |v|³/maxSpeed². At |v|
		// equal to maxSpeed it equals maxSpeed in m/s², and with maxSpeed 50 and |v| 25 it is 6.25
		// m/s². A maxSpeed of zero would divide by zero.
		float vLinear = -lateralVelocity.magnitude / maxSpeed;
		vLinear *= Mathf.Abs(vLinear); // squared
		Vector3 dragForce = lateralVelocity * vLinear * rb.mass;
		rb.AddForce(dragForce);
		if (m_showDebug)
		{
			Debug.DrawLine(rb.worldCenterOfMass, rb.worldCenterOfMass + dragForce, Color.cyan);
		}
	}

	private void UpdateSkidTrails()
	{
		foreach (CarSimpleWheel wheel in m_wheels)
		{
			wheel.UpdateSkidTrail(m_slip);
		}
	}

	private void UpdateTowards()
	{
		// The last waypoint and turn radius are kept while stopped.
		if (!m_vehicle.Route.HasRoute && m_vehicle.PathClient.PathReached)
		{
			m_stop = true;
			return;
		}

		m_stop = false;

		// move forward to the next waypoint
		m_closestWP = m_vehicle.GetRoutePosition(0);

		Vector3 p1 = m_vehicle.GetRoutePosition(4);
		Vector3 p2 = m_vehicle.GetRoutePosition(5);
		// The radius is taken through waypoints 0, 4 and 5, so curvature a few points ahead lowers
		// the speed early.
		m_turnRadius = MathUtils.PointsToRadius(m_closestWP, p1, p2);

		m_pointTowards = m_vehicle.AvoidedPos;
	}
}
