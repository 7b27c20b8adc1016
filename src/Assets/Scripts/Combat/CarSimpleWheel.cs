/*
 * Simulates one car wheel as a damped spring against the terrain and manages that wheel's skid
 * trail. Init must run first, because it finds the wheel transform and the Rigidbody that Step
 * uses. Each Step lowers the wheel to a fixed rest offset and steers it if it is a steering wheel.
 * It then measures how far the wheel's bottom sits below the terrain height and pushes the
 * Rigidbody up at that point. UpdateSkidTrail attaches a trail while the wheel slips, then hands
 * it to a static parent that all wheels share, where CarSkidTrail fades it out.
 */
using UnityEngine;

public class CarSimpleWheel
{
    private const float SuspensionOffset = 0.5f;

    private Vector3         m_origPos;
    private Transform       m_wheel;
    [SerializeField]
    private bool            m_steer;
    private Rigidbody       m_rigidbody;
    private CarPhysics      m_car;
    private float           m_prevWheelDist;
    private Transform       m_skidTrail;
    private bool            m_leavingSkidTrail;

    private static Transform m_skidTrailsDetachedParent;

    private Transform Wheel { get { return m_wheel; } }

    public CarSimpleWheel(CarPhysics car)
    {
        m_car = car;
    }

    public bool Init(int index)
    {
        // Indices up to 2 steer; any other wheel keeps its original rotation.
        if (index <= 2)
            m_steer = true;

        m_wheel = Utilities.FindChildObjectNameStartsWithAndContains(m_car.transform, "wheel_", index.ToString());
        if (m_wheel == null) return false;

        m_origPos = m_wheel.transform.localPosition;
        
        m_rigidbody = m_wheel.GetComponentInParent <Rigidbody>();
        DebugUtils.Assert(m_rigidbody != null, "can't find rigid body parent for wheel");

        // Created once and shared by every wheel of every car, so all detached trails collect
        // under one object.
        if (m_skidTrailsDetachedParent == null)
        {
            m_skidTrailsDetachedParent = new GameObject("SkidTrails_Detached").transform;
            m_skidTrailsDetachedParent.ConvertToDynamicObject();
        }

        return true;
    }

    /// <summary>
    /// The wheel is reset below its original position before its world position is read, so depth
    /// is measured from the rest position and not from last step's raised one.
    /// </summary>
    public bool Step()
    {
        // used to stop the jerking from the suspension when on suspension
        m_wheel.localPosition = m_origPos - new Vector3(0, m_car.WheelRadius * SuspensionOffset, 0);

        if (m_steer)
        {
            // setup steering
            float angle = Mathf.Clamp(m_car.SteeringAngle, -60, 60); // cap at max angle
            m_wheel.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
        }

        // curr.y == -carHeight when on the floor
        Vector3 curr = m_wheel.transform.position - new Vector3(0, m_car.WheelRadius, 0);

        // Positive when the wheel bottom is below the terrain height, which is the suspension
        // compression.
        float currWheelDist = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(curr) - curr.y;
        if (currWheelDist >= 0)
        {
            // do suspension forces
            float dampening = (m_prevWheelDist - currWheelDist) / Mathf.Max(Time.fixedDeltaTime, 0.001f) * 0.1f;
            // Stored only after the damping term above has used the old value. Example: prev 0.2,
            // curr 0.3 and a fixed step of 0.02 give (0.2-0.3)/0.02*0.1 = -0.5, so the spring
            // factor becomes 0.3+0.5 = 0.8, times mass times 10.
            m_prevWheelDist = currWheelDist;

            // make suspension spring up and fight!
            Vector3 forceAt = (currWheelDist - dampening) * Vector3.up * m_rigidbody.mass * 10.0f;

            m_rigidbody.AddForceAtPosition(forceAt, curr);

            if (m_car.ShowDebug)
                Debug.DrawLine(curr, curr + forceAt / m_rigidbody.mass, Color.green);

            // Raises the wheel by the compression so it sits on the terrain.
            m_wheel.localPosition = m_wheel.localPosition + new Vector3(0, currWheelDist, 0);

            return true;
        }

        // Cleared when airborne so the next contact damps from zero rather than from a stale
        // depth.
        m_prevWheelDist = 0.0f;
        return false;
    }

    public void UpdateSkidTrail(bool slip)
    {
        // A killed vehicle counts as not slipping, which detaches any trail in progress.
        if (m_car.Vehicle != null && m_car.Vehicle.UnState == CombatUnit.UnitState.Killed)
            slip = false;

        if (slip)
        {
            // add or reparent
            if (!m_leavingSkidTrail)
            {
                m_skidTrail = GameObject.Instantiate(m_car.PrefabSkidTrail) as Transform;
                Utilities.FixUnityMaterialLinkingBug(m_skidTrail.gameObject);
                if (m_skidTrail != null)
                {
                    m_skidTrail.parent = m_wheel;
                    m_skidTrail.GetComponent<CarSkidTrail>().bDetached = false;
                    // Sits 0.1 above the wheel's bottom, which is WheelRadius below its centre.
                    m_skidTrail.localPosition = -Vector3.up * (m_car.WheelRadius - 0.1f);
                }
                m_leavingSkidTrail = true;
            }
        }
        else
        {
            // reparent if leaving the skid trail
            if (m_leavingSkidTrail)
            {
                // Setting bDetached starts the fade and destroy in CarSkidTrail.
                m_skidTrail.GetComponent<CarSkidTrail>().bDetached = true;
                m_skidTrail.parent = m_skidTrailsDetachedParent; // use this so we can easily purge once detached (incase lots)
                m_leavingSkidTrail = false;
            }
        }
    }
}
