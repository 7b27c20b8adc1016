/*
 * A pooled floating damage label that tracks a unit on screen. Init parents it under the HUD
 * indicators, places it straight away by calling LateUpdate, sets the animator so one animation
 * pass lasts the given time, and hands release timing to a child AutoRelease. LateUpdate maps the
 * unit's viewport position into HUD coordinates and hides the text while the game is paused or the
 * unit leaves the view.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatDamageText : MonoBehaviour
{
    #region Cached inspector fields

    [SerializeField]
    private Text m_text;
    [SerializeField]
    private Animator m_animator;
    #endregion

    #region Cached component references

    private CombatUnit m_unit;
    private RectTransform m_rectTransform;
    #endregion

    private void Awake()
    {
        DebugUtils.Assert( m_text != null, "m_text" );

        m_rectTransform = GetComponent<RectTransform>();
        DebugUtils.Assert( m_rectTransform != null, "m_rectTransform" );
    }

    private void OnDisable()
    {
        // Clearing the unit on disable stops a reused label from tracking its previous unit.
        m_unit = null;
    }

    public void Init( CombatUnit unit, int poolID, float time )
    {
        m_unit = unit;
        transform.SetParent( CombatUIController.Instance.HudIndicators.gameObject.transform );
        LateUpdate();
        // Animator speed is the inverse of the lifetime, so a time of 0.5 gives a speed of 2.
        m_animator.speed = 1.0f / time;
        AutoRelease autoRelease = GetComponentInChildren<AutoRelease>();

        if (autoRelease != null)
        {
            autoRelease.Init( poolID, time );
        }
    }

    private void LateUpdate()
    {
        Rect screenRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

        if ( m_unit == null )
        {
        return;
        }

        m_text.enabled = !Utilities.Paused;

        if ( m_unit.UnState == CombatUnit.UnitState.Killed )
        {
        return;
        }

        Vector3 viewportPos = Camera.main.WorldToViewportPoint( m_unit.transform.position );
      
        // Viewport x or y outside 0 to 1, or z at or behind the camera, means the unit is off
        // screen, so the text is hidden and tracking stops.
        if ( !screenRect.Contains( viewportPos ) || ( viewportPos.z <= 0.0f ) )
        {
            m_text.enabled = false;
            m_unit = null;
        }

        RectTransform hud = CombatUIController.Instance.HUD;
        Vector3 adjustedPos = viewportPos;
        adjustedPos.x = ( adjustedPos.x * hud.rect.width ) + hud.rect.x;
        // Viewport coordinates are scaled to the HUD rect and raised by 3% of screen height.
        // Example: x 0.5 in a rect 1000 wide starting at x -500 gives 0.
        adjustedPos.y = ( adjustedPos.y * hud.rect.height ) + hud.rect.y + Screen.height * 0.03f;

        m_rectTransform.anchoredPosition = adjustedPos;
    }
}
