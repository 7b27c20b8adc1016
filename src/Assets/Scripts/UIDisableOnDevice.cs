/*
 * Deactivates its GameObject on the first Update after it becomes active.
 */
using UnityEngine;

public class UIDisableOnDevice : MonoBehaviour
{
	protected void Update() {
		gameObject.SetActive( false );
	}
}
