/*
 * Relays collisions on the trailer's collider to the CombatVehicle on its parent transform, so the
 * vehicle handles trailer impacts itself; collisions arriving before Init has found that parent
 * are ignored.
 */
using UnityEngine;

public class CombatRollerTrailer : MonoBehaviour
{
    [SerializeField]
    private BoxCollider m_trailerCollider;

    private CombatVehicle m_parent;
    
    #region properties

    public BoxCollider TrailerCollider
    {
        get { return m_trailerCollider; }
    }

    #endregion

    #region methods

    public void Init()
    {
        // Throws if the trailer has no parent transform.
        m_parent = transform.parent.GetComponent<CombatVehicle>();
        DebugUtils.Assert(m_parent != null, "trailer must have parent");
    }

    #endregion

    #region event handlers

    protected void OnCollisionEnter(Collision collision)
    {
        if (m_parent != null)
        {
            m_parent.OnCollisionEnter(collision);
        }
    }

    #endregion
}
