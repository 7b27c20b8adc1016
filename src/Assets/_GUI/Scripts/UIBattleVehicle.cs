/*
 * Exposes a battle UI element's vehicle image, class icon, player and enemy backgrounds and health
 * bar through read-only properties. Awake asserts that each one is assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays image of vehicle in battle UI.
/// </summary>
public class UIBattleVehicle : MonoBehaviour
{
    public RawImage VehicleImage
    {
        get
        {
            return m_vehicleImage;
        }
    }

    public Image ClassImage
    {
        get
        {
            return m_classImage;
        }
    }

    public GameObject PlayerBG
    {
        get
        {
            return m_playerBG;
        }
    }

    public GameObject EnemyBG
    {
        get
        {
            return m_enemyBG;
        }
    }

    public GameObject Healthbar
    {
        get
        {
            return m_healthbar;
        }
    }

    private void Awake()
    {
        DebugUtils.Assert(m_vehicleImage != null, "m_vehicleImage");
        DebugUtils.Assert(m_classImage != null, "m_classImage");
        DebugUtils.Assert(m_playerBG != null, "m_playerBG");
        DebugUtils.Assert(m_enemyBG != null, "m_enemyBG");
        DebugUtils.Assert(m_healthbar != null, "m_healthbar");
    }

    /// <summary>
    /// Sets the image width to its height every frame, keeping it square; a height of 120 gives a
    /// width of 120. LateUpdate runs after every Update, so a height changed by other scripts this
    /// frame is followed.
    /// </summary>
    private void LateUpdate()
    {
        m_vehicleImage.rectTransform.SetWidth(m_vehicleImage.rectTransform.GetHeight());
    }
    /* for the inspector */
    [SerializeField]
    private RawImage        m_vehicleImage;

    [SerializeField]
    private Image           m_classImage;

    [SerializeField]
    private GameObject      m_playerBG;

    [SerializeField]
    private GameObject      m_enemyBG;

    [SerializeField]
    private GameObject      m_healthbar;
}
