/*
 * Holds the icon and amount text of one stat upgrade entry and exposes both read-only; Awake
 * asserts both references are set.
 */
using UnityEngine.UI;

public class UIStatUpgradeItem : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private Image m_icon;
    [UnityEngine.SerializeField]
    private Text m_amount;

    public Image Icon
    {
        get { return m_icon; }
    }

    public Text Amount
    {
        get { return m_amount; }
    }

    private void Awake( )
    {
        DebugUtils.Assert( m_icon != null , "m_icon" );
        DebugUtils.Assert( m_amount != null , "m_amount" );
    }
}
