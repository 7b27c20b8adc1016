/*
 * Per-vehicle physics-step controller. Each FixedUpdate it writes the terrain friction at the
 * car's position into CarPhysics, and combines the stun, avoidance and route-end slowdowns into
 * CarPhysics.ExternalSlowdown. It also turns ramming collisions with opposing vehicles into hits,
 * and on Kill it silences CarAudio and destroys the separate collider object.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(CarPhysics))]
public class CarAIControl : MonoBehaviour
{
    private CarPhysics m_carPhysics;
    private CombatVehCollider m_vehCollider;
    private CombatVehicle m_vehicle;
    private float m_avoidSlowdown;

    public CarPhysics CarPhysics { get { return m_carPhysics; } }
    public CombatVehCollider VehCollider { set { m_vehCollider = value; } }
    public CombatVehicle Vehicle { get { return m_vehicle; } }
    public float AvoidSlowdown { get { return m_avoidSlowdown; } }

    protected void Awake()
    {
        DebugUtils.Assert(ConfigManager.Instance.ConfigData != null, "must have ConfigData");
        DebugUtils.Assert(ConfigManager.Instance.ConfigData.Consts != null, "must have Consts");

        m_carPhysics = GetComponent<CarPhysics>();
        DebugUtils.DevAssert(m_carPhysics != null, "m_carPhysics");
        
        m_vehicle = GetComponent<CombatVehicle>();
        DebugUtils.DevAssert(m_vehicle != null, "m_vehicle");
    }

    protected void FixedUpdate()
    {
        float cost, friction;
        SingletonMono<CombatTerrainRaycast>.Instance.GetTerrainCostAndFriction(transform.position, out cost, out friction);
        m_carPhysics.Friction = friction;

        float slowdown = 1;
        slowdown *= m_vehicle.StunSlowdown;
        slowdown *= m_vehicle.AvoidanceAgent.Slowdown;

        m_avoidSlowdown = EndingInOtherUnitSlowdown();

        // The factors multiply, so any single 0 stops the car. For example, stun 0.5 and avoidance
        // 0.8 give 0.4, or 0 when the route end is occupied.
        m_carPhysics.ExternalSlowdown = slowdown * m_avoidSlowdown;
    }

    /// <summary>
    /// Returns 0 when another unit stands within 5 units (squared distance 25) of
    /// GetRoutePosition(RouteAndPathCount), but only once RouteAndPathCount is at most
    /// EnemyOnRouteDistance. Explosive drones and larger counts always get 1.
    /// </summary>
    public float EndingInOtherUnitSlowdown()
    {
        if (m_vehicle.Type == UnitType.ExplosiveDrone)
            return 1;

        if (m_vehicle.RouteAndPathCount > ConfigConsts.Inst.EnemyOnRouteDistance)
            return 1;

        Vector3 vec = m_vehicle.GetRoutePosition(m_vehicle.RouteAndPathCount);
        List<CombatUnit> units = SingletonMono<CombatUnitManager>.Instance.AllUnits;
        for (int i = 0; i < units.Count; i++)
        {
            CombatUnit unit = units[i];
            if (m_vehicle == unit)
                continue;
            if ((unit.transform.position - vec).sqrMagnitude < 25)
            {
                return 0;
            }
        }
        return 1;
    }

    /// <summary>
    /// Applies only in ramming mode and only against a vehicle whose Enemy flag differs. The first
    /// contact point and the relative speed are passed to RammingHit.
    /// </summary>
    public void MyCollisionEnter(Collision col)
    {
        if (m_vehicle.RammingMode && col != null && col.gameObject != null)
        {
            CombatVehicle vehicle = col.gameObject.GetComponent<CombatVehicle>();
            if (vehicle != null && m_vehicle.Enemy != vehicle.Enemy && col.contacts.Length > 0)
                m_vehicle.RammingHit(col.contacts[0].point, vehicle, col.relativeVelocity.magnitude);
        }
    }

    /// <summary>
    /// The collider reference is cleared after its object is destroyed, so a second Kill skips it.
    /// </summary>
    public void Kill()
    {
        GetComponent<CarAudio>().StopSound();
        if (m_vehCollider != null)
        {
            Destroy(m_vehCollider.gameObject);
            m_vehCollider = null;
        }
    }
}
