using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mixes simple UI text/image with a
/// gray scale effect through a 
/// temporary material.
/// </summary>
public class UISpecialistItem : MonoBehaviour
{    
    [SerializeField]
    private Image m_image;
    [SerializeField]
    private Text m_text;
    
    private bool m_initialized;

    public Image Image
    {
        set { m_image = value; }
    }

    public Text Text
    {
        set { m_text = value; }
    }

    protected void Awake()
    {
        DebugUtils.Assert( m_image != null , "m_image");
        DebugUtils.Assert( m_text != null , "m_text");
        
        if( !m_initialized)
        {
            // need to create a new material so the fade doesn't affect all.
            m_image.material = new Material( m_image.material );
            // The flag keeps a repeated Awake from copying the material again.
            m_initialized = true;
        }
    }
    
    /// <summary>
    /// _GrayScale is 1 for any positive haveAmount and 0 for zero or less. It is written to the
    /// per-item material copied in Awake.
    /// </summary>
    public void Init( ConfigItem configItem , int haveAmount )
    {
        // icon
        m_image.sprite = SingletonMono< SpriteStash >.Instance.GetSprite( UIPaths.MAP_UI_INVENTORY + configItem.InventoryIcon );
        
        // level
        m_text.text = "Lvl 1";
        
        // gray scale depends on whether you have the item
          m_image.material.SetFloat( "_GrayScale" , ( haveAmount > 0 ) ? 1 : 0 );
    }
}
