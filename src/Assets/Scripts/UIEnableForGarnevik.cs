/*
 * Keeps the object active only on machines whose lowercased device name contains one of six listed
 * substrings; elsewhere it deactivates itself once the application singleton exists. The check is
 * public, so other code can call it.
 */
using UnityEngine;

public class UIEnableForGarnevik : MonoBehaviour
{
	public static bool IsThisGarnevik() {
		return SystemInfo.deviceName.ToLower().Contains( "workstation-a" ) ||
		SystemInfo.deviceName.ToLower().Contains( "workstation-b" ) ||
		SystemInfo.deviceName.ToLower().Contains( "workstation-c" ) ||
		SystemInfo.deviceName.ToLower().Contains( "workstation-d" ) ||
		SystemInfo.deviceName.ToLower().Contains( "workstation-e" ) ||
		SystemInfo.deviceName.ToLower().Contains( "workstation-f" );
	}

	protected void Update() {
		if( SingletonMonoPersistent<GameApplication>.Created && !IsThisGarnevik() ) {
			gameObject.SetActive( false );
		}
	}
}
