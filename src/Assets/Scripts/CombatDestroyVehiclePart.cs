/*
 * Hides its game object five seconds after Start by using a delayed Invoke.
 */
using UnityEngine;

public class CombatDestroyVehiclePart : MonoBehaviour
{

    protected void Start()
    {
        Invoke( "DeactivateVehiclePart", 5.0f );
    }

    protected void DeactivateVehiclePart()
    {
        gameObject.SetActive( false );
    }
}
