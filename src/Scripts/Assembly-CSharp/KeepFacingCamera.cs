/*
 * Copies the main camera's rotation each frame so this object always faces the view.
 */
using UnityEngine;

public class KeepFacingCamera : MonoBehaviour
{
	private void Update()
	{
		if (Camera.main != null)
		{
			base.transform.rotation = Camera.main.transform.rotation;
		}
	}
}
