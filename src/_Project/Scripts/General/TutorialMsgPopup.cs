/*
 * Shows a tutorial message whose text comes from the item's first parameter, which must be a
 * string. The popup blurs the combat view while it is enabled. Pressing the button completes the
 * item and hides the popup, and hiding turns the blur off again.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialMsgPopup : MonoBehaviour
{
	[SerializeField] private Text m_message;

	private TutorialItem m_ti;

	void OnEnable()
	{
        // Enabling needs GameApplication as well as CombatMain, but disabling checks only
        // CombatMain, so the blur is switched off even when it was never enabled here.
        if (SingletonMonoPersistent<GameApplication>.Created && SingletonMono<CombatMain>.Created && SingletonMono<CombatMain>.Instance.BlurControl != null)
        {
            SingletonMono<CombatMain>.Instance.BlurControl.EnableBlur(true);
        }
	}

	void OnDisable()
	{
        if (SingletonMono<CombatMain>.Created && SingletonMono<CombatMain>.Instance.BlurControl != null)
        {
            SingletonMono<CombatMain>.Instance.BlurControl.EnableBlur(false);
        }
	}

	public void GotItClicked()
    {
        if (m_ti != null)
        {
            TutorialEvents.NotifyTutorialCompleted(m_ti.ID);
        }
		// Deactivating the popup runs OnDisable, which removes the blur.
		gameObject.SetActive(false);
	}

	public void SetTutorialItem(TutorialItem ti)
	{
        if (m_message == null)
        {
            Debug.LogWarning("m_message");
            // Without a text field, the item is completed at once instead of being shown.
            TutorialEvents.NotifyTutorialCompleted(ti.ID);
        }
        else
        {
		    m_ti = ti;
		    m_message.text = LS.TryGet((string)ti.Params[0]);
        }
	}
}
