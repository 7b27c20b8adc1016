/*
 * Button handler that reports the tutorial done and hides the popup.
 */
using UnityEngine;


public class MapTutorialPopup : MonoBehaviour {	

	public void OnTutorialClick()
	{
		UIMapEvents.NotifyShowTutorialDone();
		gameObject.SetActive(false);
	}	
}
