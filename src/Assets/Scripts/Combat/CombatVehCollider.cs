/*
 * Keeps a trigger sphere locked to its parent car. While it overlaps another car's sphere, it
 * pushes its own car away, or dissolves the car if it is already killed. Start checks the setup,
 * registers the sphere on the parent CarAIControl and latches its local offset. Update reapplies
 * that offset each frame.
 */
using UnityEngine;

public class CombatVehCollider : MonoBehaviour
{
    public CarAIControl CarParent { get; private set; }
    public Vector3 m_localPos; // latched in case problems with parent rotation

	void Start ()
    {
        bool colSet = true;
        SphereCollider sc = GetComponent<SphereCollider>();
        DebugUtils.Assert(sc != null, "must have SphereCollider");
        // The sphere must be a trigger.
        DebugUtils.Assert(sc.isTrigger == colSet, "must have SphereCollider");

        DebugUtils.Assert(gameObject.layer == LayerMask.NameToLayer("VehCollider"), "must be in VehCollider layer");

        CarParent = transform.parent.GetComponent<CarAIControl>();
        DebugUtils.Assert(CarParent != null, "must have car parent");

        CarParent.VehCollider = this;

        m_localPos = transform.localPosition;
        
        gameObject.ConvertToDynamicObject();

        // add a rigid body (to receive trigger detection) which doesn't respond to physics
        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        // The body exists so trigger callbacks fire.
        rb.mass = 1.0f;
        // With gravity off, the sphere does not fall away between the position resets in Update.
        rb.useGravity = false;
    }

    void Update()
    {
        // Places the sphere at the latched offset in the parent's current frame.
        transform.position = CarParent.transform.localToWorldMatrix.MultiplyPoint(m_localPos);
    }

    protected void OnTriggerStay(Collider col)
    {
        // Spheres of the same car share a CarParent, so overlap with them is ignored.
        if (CarParent == col.gameObject.GetComponent<CombatVehCollider>().CarParent)
        {
            // don't collide with yourself
            return;
        }

        if (CarParent.Vehicle.UnState == CombatUnit.UnitState.Killed)
        {
            CarParent.Vehicle.DisolveKilled();
        }
        else
        {
            Vector3 dir = (transform.position) - (col.transform.position);
            dir.Normalize();
            // push us off the car we are colliding with
            float vehDisplaceSpeedMin = 3000.0f * col.gameObject.GetComponent<Rigidbody>().mass;

            // The push points from the other collider's centre toward this sphere. Its size is
            // 3000 times the other car's mass, and it is applied at the other collider's position.
            CarParent.Vehicle.Rigidbody.AddForceAtPosition(dir * vehDisplaceSpeedMin, col.transform.position);
        }
    }
}
