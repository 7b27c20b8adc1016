/*
 * Pre-battle popup whose start button fires UICombatEvents.NotifyCombatStart. Opening and closing
 * push tutorial state and notify AndroidHub. The button is shown only while the combat blur is off
 * and AndroidHub exists and allows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatStartPopup :	MonoBehaviour
{
	[SerializeField]
	private Button m_startButton;

	private void OnEnable()
	{
		if (SingletonMono<CombatMain>.Created)
		{
			TutorialEvents.NotifyTutorialPush("tc.start_combat");
			TutorialEvents.NotifyTutorialTrigger("ct.start");
		}

		// Hidden at once so the button does not show before the first Update decides its
		// visibility.
		m_startButton.gameObject.SetActive(false);

        if (SingletonMono<AndroidHub>.Created)
        {
            SingletonMono<AndroidHub>.Instance.CombatStartPopupOpened();
        }
    }

	private void OnDisable()
	{
        if (SingletonMono<CombatMain>.Created)
		{
			TutorialEvents.NotifyTutorialPush("tc.start_combat");
		}

        if (SingletonMono<AndroidHub>.Created)
        {
            SingletonMono<AndroidHub>.Instance.CombatStartPopupClosed();
        }
    }

	public void ClickStart()
	{
		TutorialEvents.NotifyTutorialCompleted("ct.start_tap");

		SingletonMono<CombatUIController>.Instance.ClickSound();

		UICombatEvents.NotifyCombatStart();
	}

	public void Update()
	{
		if (m_startButton != null)
		{
			// Uses unscaled time, so it animates while paused. The sine argument sweeps 0 to π
			// every 2 seconds, and the fifth power flattens it into a short peak that reaches 1.05
			// at unscaledTime 1.0.
			float scale = Mathf.Lerp(1.0f, 1.05f, Mathf.Pow(Mathf.Sin(Time.unscaledTime / 4.0f % 0.5f * 2.0f* Mathf.PI), 5.0f));
			m_startButton.transform.localScale = new Vector3(scale, scale, 1.0f);
		}

		m_startButton.gameObject.SetActive(!SingletonMono<CombatMain>.Instance.BlurControl.Enabled &&
            (SingletonMono<AndroidHub>.Created && SingletonMono<AndroidHub>.Instance.AllowCombatStartButton()));
	}
}
