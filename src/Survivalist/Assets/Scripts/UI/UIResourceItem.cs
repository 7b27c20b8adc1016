using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is the item that can be in the
/// UIResourceScrollContent items.
/// 
/// Mixes simple UI text/image and circle
/// loader image (simple fade) through a 
/// temporary material.
/// </summary>
public class UIResourceItem : MonoBehaviour
{    
    [SerializeField]
    private Image m_image;
    [SerializeField]
    private Text m_haveText;
    [SerializeField]
    private Text m_needText;
    [SerializeField]
    private Image m_circle;    
    
    private bool m_initialized;
    private Color m_circleColor = Color.white;

    protected void Awake()
    {
        DebugUtils.Assert( m_image != null ,"m_image");
        DebugUtils.Assert( m_haveText != null , "m_haveText");
        DebugUtils.Assert( m_needText != null , "m_needText");
        DebugUtils.Assert( m_circle != null , "m_circle");
        
        if( !m_initialized)
        {
            // Copy the shared material so that setting _Range and _Color on one item does not
            // recolor every image using it. m_initialized stops a second Awake from copying again.
            m_circle.material = new Material( m_circle.material );
            m_initialized = true;
        }
    }

    public void Init( ConfigItem configItem , int have , int need  )
    {
        // Item icon.
        m_image.sprite = SingletonMono<SpriteStash>.Instance.GetSprite( UIPaths.MAP_UI_INVENTORY + configItem.InventoryIcon );
        
        // How much of the item do ya got.
        m_haveText.text = have.ToString( );
        
        // How much of the item do ya need.
        m_needText.text = need.ToString( );
        
        // Circle progress.
        float p = ( float ) have / need;
        // have is cast to float before the division, so 3 of 4 gives 0.75 and not integer 0. 6 of
        // 4 is clamped to 1.
        p = Mathf.Clamp01( p );
        m_circle.material.SetFloat( "_Range" , p );        
        m_circle.material.SetColor( "_Color" , m_circleColor );
        
        // Status Colors.
        m_haveText.color = ( ( have < need ) ? SingletonMono<ColorManager>.Instance.ItemUnavailable : SingletonMono<ColorManager>.Instance.ItemAvailable );       

    }
}
