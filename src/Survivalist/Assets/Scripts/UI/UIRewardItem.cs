/*
 * Holds the icon and text of one reward entry and exposes both read-only so a popup can fill them
 * after instantiating the prefab.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRewardItem : MonoBehaviour
{
    [SerializeField]
    private Image m_image;
    [SerializeField]
    private Text m_text;

    public Image Image
    {
        get { return m_image; }
    }

    public Text Text
    {
        get { return m_text; }
    }

    protected void Awake( )
    {
        DebugUtils.Assert( m_image != null , "m_image" );
        DebugUtils.Assert( m_text != null , "m_text" );
    }


}
