/*
 * Flies a hovering drone with forces and torques on its Rigidbody, with gravity off while it is
 * alive. Each FixedUpdate first refreshes the AI destination and forward speed, and stops there if
 * the vehicle is dead or under EMP. Otherwise it applies speed-cubed drag, picks a steering point
 * from the route, and either pushes toward that point or brakes. Height, heading, sideways path
 * offset and uprightness are each held by a separate correction that looks PredictTime seconds
 * ahead. Hit adds a random tipping kick, and Kill also turns gravity on so the drone falls.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CombatVehicle))]
[RequireComponent(typeof(BoxCollider))]
public class DronePhysics : MonoBehaviour
{
    /// <summary>
    /// Hover height above the terrain that KeepLevel holds.
    /// </summary>
    public const float WantedLevel = 15.0f;

    private const float ForceOffset = 0.5f;
    /// <summary>
    /// Lookahead in seconds for the predictive corrections.
    /// </summary>
    private const float PredictTime = 0.1f;
    private const float StopFactor = 5.0f;
    private const float ThightTurnRadius = 10.0f;

    private float DriftRange = 10.0f;
    private float DriftForce = 5.0f;

    private float PathRange = 3.0f;
    private float PathForce = 10.0f;

    private float UprightForce = 100.0f;
    private float UprightRagne = 1.0f;

    private float LevelForce = 1.0f;
    private float AccelerationForce = 5.0f;

    [SerializeField]
    private Transform[] m_rotors;

    [SerializeField]
    [Range(1.0f, 50.0f)]
    private float m_maxSpeed = 50.0f;
    private bool m_showDebug = true;

    private CombatVehicle m_vehicle;
    private Rigidbody m_rigidbody;
    private Vector3 m_pointTowards;
    private Vector3 m_closestWP;
    public float MaxSpeed { get { return m_maxSpeed; } }
    public bool ShowDebug { get { return m_showDebug; } }
    public float CurrentSpeed { get; private set; }

    private bool m_stop;

    /// <summary>
    /// Starts at float.MaxValue, so turning does not limit speed until UpdateTowards first sets a
    /// radius.
    /// </summary>
    private float m_turnRadius = float.MaxValue;

    private float m_hitTimer;

    private Vector3 m_destination;
    /// <summary>
    /// Starts at float.MinValue, so the first AI step picks a destination straight away.
    /// </summary>
    private float m_nextRepathTime = float.MinValue;

    protected void Start()
    {
        m_vehicle = gameObject.GetComponent<CombatVehicle>();
        DebugUtils.Assert(m_vehicle != null, "no combat vehicle");
        // Overrides the serialized value with the driver stats for this vehicle.
        m_maxSpeed = CombatDriverStats.GetVehicleSpeed(m_vehicle);

        BoxCollider bc = GetComponent<BoxCollider>();
        DebugUtils.Assert(bc != null, "no box collider for vehicle rigidbody");
        
        m_rigidbody = GetComponent<Rigidbody>();
        // Mass comes from the box collider, and most forces below are scaled by it.
        m_rigidbody.mass = PhysUtils.CalculateGameSuitableMass(bc);
        m_rigidbody.centerOfMass = bc.center;
        m_rigidbody.angularDrag = 0.4f;
        m_rigidbody.drag = 0.4f;

        m_rigidbody.useGravity = false;
        
        // Steering points start at the drone's own ground position, so they are defined before the
        // first route update.
        m_pointTowards = transform.position;
        m_pointTowards.y = 0;

        m_closestWP = transform.position;
        m_closestWP.y = 0;
    }

    public void Kill()
    {
        Hit();
        // Once dead, FixedUpdate no longer applies hover forces, so gravity and the lower drag let
        // the drone fall.
        m_rigidbody.useGravity = true;
        m_rigidbody.angularDrag = 0.1f;
        m_rigidbody.drag = 0.1f;
    }

    public void Hit()
    {
        // The timer limits kicks to one per 0.2 to 0.3 seconds.
        if(m_hitTimer <= 0.0f)
        {
            m_hitTimer = SimpleRandom.GetNextRange(0.2f, 0.3f);
            // pull down 
            var forceAt = gameObject.GetComponent<Rigidbody>().worldCenterOfMass + transform.up;
            var downForce = new Vector3(SimpleRandom.GetNextRange(-5.0f * gameObject.GetComponent<Rigidbody>().mass, 5.0f * gameObject.GetComponent<Rigidbody>().mass), 0.0f, SimpleRandom.GetNextRange(-5.0f * gameObject.GetComponent<Rigidbody>().mass, 5.0f * gameObject.GetComponent<Rigidbody>().mass));
            gameObject.GetComponent<Rigidbody>().AddForceAtPosition(downForce, forceAt);
        }
    }

    public Vector3 GetRoutePos()
    {
        return m_rigidbody.worldCenterOfMass.x0z();
    }

    protected void CalculateSpeedValues()
    {
        // Forward component of velocity in local space, negative when moving backwards.
        CurrentSpeed = transform.InverseTransformDirection(m_rigidbody.velocity).z;
    }

    // Runs PredictTime seconds ahead to if would over run the turning circle
    protected float MaxSpeedScale()
    {
        // A turn radius of 10 or more gives 1, and a radius of 5 gives 0.5.
        float turningCircle = Mathf.Clamp01(m_turnRadius * PredictTime);

        int pathLength = m_vehicle.RouteAndPathCount > 1 ? m_vehicle.RouteAndPathCount : 1;
		// Fewer than 8 remaining points slow the drone. For example, 4 points give 0.5, and counts
		// of 0 or 1 are treated as 1, giving 0.125.
		float pathMult = Mathf.Clamp01(pathLength / 8.0f);

        // Combine both values (usefull if we ever decide to change what the speed is decided by)
        return Mathf.Min(turningCircle, pathMult);
    }

    private void SimpleStupidAI()
    {
        CombatUnit enemy = m_vehicle.ClosestEnemy;

        if (enemy != null)
        {
            // With a primary weapon, it picks a new point within 70% of the weapon's attack range
            // around the enemy every 3 seconds.
            if (Time.time > m_nextRepathTime)
            {
                if (m_vehicle.PrimaryWeapon != null)
                {
                    m_destination = MathUtils.RandomNearbyPoint(enemy.Position2D, CombatDriverStats.GetWeaponAttackRange(m_vehicle, m_vehicle.PrimaryWeapon.ConfigWeapon) * 0.7f);
                    m_nextRepathTime = Time.time + 3.0f;
                }
            }

            if (m_vehicle.PathClient.Result != PathAgent.PathResult.Running)
            {
                m_vehicle.PathClient.SetupSearch(m_destination, PathAgent.AgentAvoidanceType.Flying);
            }
        }
    }

    protected void Update()
    {
        foreach (var rotor in m_rotors)
        {
            // Spins at 2500 degrees per unscaled second, so the rotors keep turning when the time
            // scale is zero.
            rotor.Rotate(0.0f, 0.0f, Time.unscaledDeltaTime * 2500);
        }
    }


    // Runs pretty much every FixedUpdate and handles movement and apply and physics orientation
    protected virtual void FixedUpdate()
    {
        // AI and speed run before the alive check, so they stay current while the drone is dead or
        // under EMP.
        SimpleStupidAI();

        CalculateSpeedValues();

        if (m_vehicle.UnState != CombatUnit.UnitState.Alive || m_vehicle.UnderEMP)
        {
            return;
        }

        UpdateDrag();

        UpdateTowards();

        // Aims from where the centre of mass will be PredictTime ahead, so current velocity is
        // allowed for.
        Vector3 pos = m_rigidbody.worldCenterOfMass + m_rigidbody.velocity * PredictTime;
        var turningForce = m_pointTowards - pos;
        turningForce.y = 0;
        if (m_showDebug)
        {
            Debug.DrawLine(pos, pos + turningForce, Color.white);
        }
        
        turningForce.Normalize();

        KeepLevel();

        var forceAt = m_rigidbody.worldCenterOfMass + m_rigidbody.transform.up * ForceOffset;

        if (m_stop)
        {
            // Braking acceleration is 25 times velocity (AccelerationForce 5 times StopFactor 5),
            // against the motion.
            Vector3 forceVec = -m_rigidbody.velocity * AccelerationForce * StopFactor * m_rigidbody.mass;
            m_rigidbody.AddForceAtPosition(forceVec, forceAt);

            if (m_showDebug)
            {
                Debug.DrawLine(forceAt, forceAt + forceVec / m_rigidbody.mass, Color.red);
            }
        }
        else
        {
            float speedMult = MaxSpeedScale();

            // The direction is horizontal and unit length, so the acceleration is
            // AccelerationForce times MaxSpeedScale.
            Vector3 forceVec = turningForce * AccelerationForce * speedMult * m_rigidbody.mass;
            m_rigidbody.AddForceAtPosition(forceVec, forceAt);

            if (m_showDebug)
            {
                Debug.DrawLine(forceAt, forceAt + forceVec / m_rigidbody.mass, Color.red);
            }
        }

        // Counts down only while the drone is alive and not under EMP, because FixedUpdate returns
        // earlier otherwise.
        if (m_hitTimer > 0.0f)
        {
            m_hitTimer -= Time.deltaTime;
        }

        Vector3 targetDir;
        // Heading faces the weapon target when there is one, otherwise the travel direction.
        if (m_vehicle.WeaponTarget != null)
        {
            targetDir = m_vehicle.WeaponTarget.Position2D - GetRoutePos();
        }
        else
        {
            targetDir = turningForce;
        }

        KeepDrift(targetDir);
        KeepPath();
        KeepUpRight();
    }

    private void UpdateDrag()
    {
        // Only horizontal velocity is braked.
        Vector3 vel = m_rigidbody.velocity.x0z();
        float vLimit = m_maxSpeed;
        // speedScaled is -(v/max)·|v/max|, so the drag acceleration is v³/max² against the motion.
        // With a max of 50, v = 25 gives 25·0.25 = 6.25, and v = 50 gives 50.
        float speedScaled = -vel.magnitude / vLimit;
        speedScaled *= Mathf.Abs(speedScaled);

        var drag = vel * speedScaled * m_rigidbody.mass;
        m_rigidbody.AddForce(drag);

        if (m_showDebug)
            Debug.DrawLine(m_rigidbody.worldCenterOfMass, m_rigidbody.worldCenterOfMass + drag, Color.cyan);
    }

    protected void KeepDrift(Vector3 towards)
    {
        // Predict where the angle will be shortly
        Quaternion predictedRotation = Quaternion.Euler(gameObject.GetComponent<Rigidbody>().angularVelocity * Mathf.Rad2Deg * PredictTime);

        // Forward direction after the current angular velocity turns it for PredictTime, flattened
        // to the ground plane.
        Vector3 forward = predictedRotation * transform.forward;
        forward.y = 0;

        // Steer towards the desired location
        float angleDifference = Vector3.Angle(forward, towards);

        // Steer in the right direction
        if (Vector3.Cross(forward, towards).y < 0)
        {
            // The sign makes the angle positive when the target is to the right, which is the way
            // a positive y torque turns.
            angleDifference *= -1;
        }

        // The signed angle is shaped by DriftRange and DriftForce into a yaw torque scaled by
        // mass.
        float steer = MathUtils.QuadraticCurve(angleDifference, DriftRange, DriftForce);
        Vector3 turnRate = new Vector3(0, steer, 0) * m_rigidbody.mass;
        gameObject.GetComponent<Rigidbody>().AddTorque(turnRate);

        if (m_showDebug)
            Debug.DrawLine(gameObject.GetComponent<Rigidbody>().worldCenterOfMass, gameObject.GetComponent<Rigidbody>().worldCenterOfMass + PredictTime * turnRate / gameObject.GetComponent<Rigidbody>().mass, Color.yellow);
    }

    protected void KeepPath()
    {
        // Calculate how far off path we are
        Vector3 pathPerp = (m_pointTowards - m_closestWP);
        // When both points coincide, Normalize leaves a zero vector, so no path force is applied.
        pathPerp.Normalize();
        // Rotated 90° in the ground plane, so a path heading +z gives a perpendicular of +x.
        pathPerp = new Vector3(pathPerp.z, 0, -pathPerp.x);

        var forceAt = m_rigidbody.worldCenterOfMass + transform.up * ForceOffset;

        Vector3 pos = forceAt + m_rigidbody.GetPointVelocity(forceAt) * PredictTime;
        pos.y = 0;
        // Signed sideways distance of the predicted force point from the path line. The force
        // below pushes against it.
        float diff = Vector3.Dot(pathPerp, (pos - m_closestWP));

        Vector3 reposition = (pathPerp * -MathUtils.QuadraticCurve(diff, PathRange, PathForce) * m_rigidbody.mass);
        m_rigidbody.AddForceAtPosition(reposition, forceAt);

        if (m_showDebug)
            Debug.DrawLine(forceAt, forceAt + reposition / gameObject.GetComponent<Rigidbody>().mass, Color.red);
    }

    protected void KeepUpRight()
    {
        // Calculate where our updated rotation will be so we can guess where the vector will be on the next pass
        Quaternion predictedRotation = Quaternion.Euler(m_rigidbody.angularVelocity * Mathf.Rad2Deg * PredictTime);

        // Its cross product with world up, taken below, has a length equal to the sine of the tilt
        // and turns the drone back toward level. It is zero when level.
        var up = predictedRotation * transform.up;

        // Get the direction we want to go in
        Vector3 axis = Vector3.Cross(up, Vector3.up);

        // If its facing the wrong way then do this so it doesn't start spinning
        if (Vector3.Dot(up, Vector3.up) < 0)
        {
            // Near upside down the sine shrinks toward zero, so normalizing keeps the righting
            // torque strong.
            axis.Normalize();
        }

        // Scale it so some orientations have a more powerfull effect
        axis = MathUtils.CubicCurve(axis, UprightRagne, UprightForce) * m_rigidbody.mass;

        // Apply
        m_rigidbody.AddTorque(axis);

        if (m_showDebug)
            Debug.DrawLine(m_rigidbody.worldCenterOfMass, m_rigidbody.worldCenterOfMass + axis / m_rigidbody.mass, Color.yellow);
    }

    protected void KeepLevel()
    {
        // Guess where we will be and keep ourself above that height
        var firePosition = m_rigidbody.worldCenterOfMass;
        // Uses the position PredictTime ahead, so climbing or sinking is corrected early.
        Vector3 pos = firePosition + m_rigidbody.GetPointVelocity(firePosition) * PredictTime;
        float up = 0.0f;
        float groundHeight = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(pos) + WantedLevel;
        // Acts as a spring: 3 units below the wanted level gives an upward acceleration of 3 times
        // LevelForce, which is 3.
        up = groundHeight - pos.y;

        // Scale it
        Vector3 vel = Vector3.up * up * m_rigidbody.mass * LevelForce;

        // Push it
        gameObject.GetComponent<Rigidbody>().AddForceAtPosition(vel, gameObject.GetComponent<Rigidbody>().worldCenterOfMass);

        if (m_showDebug)
            Debug.DrawLine(m_rigidbody.worldCenterOfMass, m_rigidbody.worldCenterOfMass + vel / m_rigidbody.mass, Color.green);
    }

    private void UpdateTowards()
    {
        // With no route left and the path reached, FixedUpdate brakes instead of steering.
        if (!m_vehicle.Route.HasRoute && m_vehicle.PathClient.PathReached)
        {
            m_stop = true;
            return;
        }

        m_stop = false;

        m_closestWP = m_vehicle.GetRoutePosition(0);
        Vector3 first = m_vehicle.GetRoutePosition(1);
        Vector3 second = m_vehicle.GetRoutePosition(2);
        Vector3 third = m_vehicle.GetRoutePosition(3);
        Vector3 fourth = m_vehicle.GetRoutePosition(4);
        Vector3 fifth = m_vehicle.GetRoutePosition(5);

        // The radius through route points 0, 4 and 5 feeds MaxSpeedScale.
        m_turnRadius = MathUtils.PointsToRadius(m_closestWP, fourth, fifth);

        // Steer towards the middle of the last and our route position
        Ray r = new Ray(m_closestWP, first - m_closestWP);

        // Blend is a quarter of how far the drone lies along the leg from point 0 toward point 1.
        // At 2 units, blend is 0.5 and the aim is midway between points 2 and 3. It is not
        // clamped, so at 4 units it aims at point 3, and beyond that it aims past it.
        float blend = Vector3.Dot(r.direction, GetRoutePos() - r.origin) * 0.25f;

        m_pointTowards = second * (1 - blend) + third * blend;
    }
}
