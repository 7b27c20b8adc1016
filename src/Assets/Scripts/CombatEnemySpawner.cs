/*
 * A HUD marker that counts down to an enemy spawn at a world position. Init stores the position
 * and spawn time, parents the marker under the HUD indicators and colours the timer red. Each
 * Update places the marker over the world point, shows the whole seconds left, blinks the enemy
 * image and destroys the marker once the spawn time has passed.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatEnemySpawner : MonoBehaviour
{
    #region Cached inspector fields

    [SerializeField]
    private Text m_timer;
    [SerializeField]
    private Image m_enemyImage;
    #endregion

    private float m_spawnTime;
    private bool m_initialized;
    private Vector3 m_worldPos;

    private void Awake()
    {
        DebugUtils.Assert(m_timer != null, "m_timer");
        DebugUtils.Assert(m_enemyImage != null, "m_enemyImage");
        DebugUtils.Assert(CombatUIController.Instance.HudIndicators != null, "hud" );
    }

    public void Init( Vector3 worldPos, float spawnTime )
    {
        m_spawnTime = spawnTime;
        m_initialized = true;
        m_worldPos = worldPos;
        gameObject.transform.SetParent( CombatUIController.Instance.HudIndicators );
        m_timer.color = ColorManager.Instance.UIRed;
    }

    public void Update()
    {
        if ( !m_initialized )
        {
            return;
        }

        RectTransform rt = GetComponent<RectTransform>();
        DebugUtils.DevAssert( rt != null, "rt" );

        if ( rt != null )
        {
            rt.anchoredPosition = Utilities.WorldToHUDPosition( CombatUIController.Instance.HudIndicators, m_worldPos );

            // Adding 0.5 before truncating rounds to the nearest second. With 2.6 s left it shows
            // 3; with 0.4 s left it shows 0 and hides the timer.
            int seconds = ( int )Mathf.Max( 0, m_spawnTime - Time.time + 0.5f );
            m_timer.text = seconds.ToString();

            if ( seconds == 0 )
            {
                m_timer.enabled = false;
            }

            // Toggles every 0.35 s of unscaled time, so the blink keeps going while game time is
            // paused.
            m_enemyImage.enabled = ( ( int )( Time.unscaledTime / 0.35f ) & 1 ) == 0 ? false : true;

            if ( Time.time > m_spawnTime )
            {
                Destroy( gameObject );
            }
        }
    }
}
