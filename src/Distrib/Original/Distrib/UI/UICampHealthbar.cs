/*
 * Shows a vehicle's health as three pips, or a bunker text in their place. At zero health the
 * active pips blink through a self-rescheduling Invoke that SetHealth and OnDisable cancel.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICampHealthbar : MonoBehaviour 
{
	[SerializeField] private Image[] m_healthImages;
	[SerializeField] private Text m_bunkerText;

	private int m_maxHealth;

	void Awake()
	{
		DebugUtils.Assert(m_healthImages.Length == 3, "m_healthImages != " + 3);
		for (int i = 0; i < 3; ++i)
		{
			DebugUtils.Assert(m_healthImages[i] != null, "m_healthImages");
		}
		DebugUtils.Assert(m_bunkerText != null, "m_bunkerText");
	}

	void OnDisable()
	{
		CancelInvoke("BlinkHealthbars");
	}

	public void SetHealth(StateVehicle stateVehicle)
	{
		int healthBarFilled = stateVehicle.TrueHealth;

		for (int i = 0; i < 3; ++i)
		{
			// Pips beyond MaxHealth are hidden. Above zero health only filled pips show; for
			// example, MaxHealth 3 with TrueHealth 1 shows one good pip. At zero, every active pip
			// shows as bad.
			bool barActive = i < stateVehicle.MaxHealth;
			bool barFilled = healthBarFilled > i && barActive;

			m_healthImages[i].sprite = SpriteStash.Instance.GetSprite(UIPaths.MAP_UI_UI + (barFilled ? UIPaths.IconVehicleLifeGood : UIPaths.IconVehicleLifeBad));
			m_healthImages[i].color = barFilled ? ColorManager.Instance.VehicleHealthGood : ColorManager.Instance.VehicleHealthBad;
			m_healthImages[i].gameObject.SetActiveIfNotActive(barActive && (healthBarFilled == 0 || barFilled));
        }

		m_bunkerText.gameObject.SetActive(false);
		m_maxHealth = stateVehicle.MaxHealth;
		// Cancelling first keeps repeated calls from stacking blink loops.
		CancelInvoke("BlinkHealthbars");
		if (healthBarFilled == 0)
		{
			Invoke("BlinkHealthbars", 0.4f);
		}
	}

	public void SetBunkerText(string msg)
	{
		for (int i = 0; i < 3; ++i)
		{
			m_healthImages[i].gameObject.SetActiveIfNotActive(false);
        }

		m_bunkerText.gameObject.SetActive(true);
		m_bunkerText.text = msg;
	}

	void BlinkHealthbars()
	{
		for (int i = 0; i < 3; ++i)
		{
			if (m_healthImages[i] != null)
			{
				bool barActive = i < m_maxHealth;
				// Toggles each active pip's visibility every 0.4 seconds and reschedules itself
				// until cancelled.
				m_healthImages[i].gameObject.SetActive(barActive && !m_healthImages[i].gameObject.activeSelf);
			}
		}

		Invoke("BlinkHealthbars", 0.4f);
	}
}
