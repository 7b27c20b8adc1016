/*
 * Pause menu for combat. Init turns on the combat blur, and each button turns it off again before
 * hiding the popup. Resume hands control back through CombatUIController.PauseClicked. Retreat
 * clears pause mode and asks CombatMain to retreat from the level. Close, also bound to Escape,
 * only hides the popup and leaves pause state alone.
 */
using UnityEngine;

public class CombatMenuPopup: MonoBehaviour
{
	public CombatMenuPopup()
	{
	}

	/*
	============================================================================
	Public Methods
	============================================================================
	*/
	public void Init()
	{
		if (SingletonMono<CombatMain>.Instance.BlurControl != null)
		{
			SingletonMono<CombatMain>.Instance.BlurControl.EnableBlur(true);
		}
	}

	public void ResumeClicked()
	{
		if (SingletonMono<CombatMain>.Instance.BlurControl != null)
		{
			SingletonMono<CombatMain>.Instance.BlurControl.EnableBlur(false);
		}
		SingletonMono<CombatUIController>.Instance.PauseClicked();
		gameObject.SetActive(false);
	}
	
	public void RetreatClicked()
	{
		if (SingletonMono<CombatMain>.Instance.BlurControl != null)
		{
			SingletonMono<CombatMain>.Instance.BlurControl.EnableBlur(false);
		}
		SingletonMono<CombatUIController>.Instance.ClickSound();
		// Pause mode is cleared before RetreatLevel runs, so the retreat does not start from a
		// paused state.
		SingletonMono<CombatUIController>.Instance.SetPauseMode(false);
		SingletonMono<CombatMain>.Instance.RetreatLevel();
		gameObject.SetActive(false);
	}

	public void CloseClicked()
	{
		if (SingletonMono<CombatMain>.Instance.BlurControl != null)
		{
			SingletonMono<CombatMain>.Instance.BlurControl.EnableBlur(false);
		}
		gameObject.SetActive(false);
	}

	void Update()
	{
		if (SingletonMonoPersistent<GameApplication>.Created == false)
		{
			return;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			CloseClicked();
		}
	}
}
