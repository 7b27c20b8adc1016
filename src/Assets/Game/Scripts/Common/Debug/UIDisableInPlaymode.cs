/*
 * Deactivates its GameObject in Awake, so the object is hidden as soon as it starts running.
 */
using UnityEngine;

public class UIDisableInPlaymode : MonoBehaviour
{
    void Awake()
    {
        gameObject.SetActive(false);
    }
}
