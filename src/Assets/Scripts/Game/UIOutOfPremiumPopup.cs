/*
 * Handles the out-of-premium popup's back key: once GameApplication exists, Escape under any
 * layout but the map plays a click and goes back.
 */
using UnityEngine;

public class UIOutOfPremiumPopup : MonoBehaviour
{
	protected void Awake()
	{
	}

	protected void OnEnable()
	{
		if (!SingletonMonoPersistent<GameApplication>.Created)
		{
			return;
		}
	}
	
	void Update()
	{
		// Process android back button.
		if (SingletonMonoPersistent<GameApplication>.Created &&
			UIShowHide.CurrentLayout != "map" &&
			Input.GetKeyDown(KeyCode.Escape))
		{
			SingletonMono<UIMap>.Instance.ClickSound();
			UIShowHide.AuxChangeLayout("back");
		}
	}
}
