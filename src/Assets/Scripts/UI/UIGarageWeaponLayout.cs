/*
 * Once the application exists, Escape on any layout but the map plays the map click sound and goes
 * back.
 */
using UnityEngine;

public class UIGarageWeaponLayout : MonoBehaviour
{
	void Update()
	{
		if (!SingletonMonoPersistent<GameApplication>.Created)
		{
			return;
		}

		if (UIShowHide.CurrentLayout != "map")
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				SingletonMono<UIMap>.Instance.ClickSound();
				UIShowHide.AuxChangeLayout("back", true);
			}
		}
	}
}
