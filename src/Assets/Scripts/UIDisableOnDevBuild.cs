/*
 * Each frame, deactivates its GameObject once the application singleton exists and reports a
 * Development build.
 */
using UnityEngine;

public class UIDisableOnDevBuild : MonoBehaviour
{
	protected void Update() {
		if( SingletonMonoPersistent<GameApplication>.Created ) {
			if( SingletonMonoPersistent<GameApplication>.Instance.BuildMode == BuildMode.Development ) {
				gameObject.SetActive( false );
			}
		}
	}
}
