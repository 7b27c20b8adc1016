/*
 * Each frame, deactivates its GameObject once the application singleton exists and the build mode
 * is Beta or Vip.
 */
using UnityEngine;

public class UIDisableOnVipBuild : MonoBehaviour
{
	protected void Update() {
		if( SingletonMonoPersistent<GameApplication>.Created ) {
			if( SingletonMonoPersistent<GameApplication>.Instance.BuildMode == BuildMode.Beta || SingletonMonoPersistent<GameApplication>.Instance.BuildMode == BuildMode.Vip ) {
				gameObject.SetActive( false );
			}
		}
	}
}
