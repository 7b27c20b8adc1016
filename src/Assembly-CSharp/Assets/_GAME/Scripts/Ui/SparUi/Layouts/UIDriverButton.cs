/*
 * Drives a single convoy slot button showing the car, the driver portrait and name, three health
 * pips, a vehicle render, a plus marker, a talk bubble and a notification marker. The slot index
 * comes from the last character of the GameObject's name and is sent to UIDriverButtons on a
 * click. SetHealth colors and shows the pips. When health is zero, it starts a repeating blink
 * that OnDisable and the next SetHealth call cancel.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDriverButton : MonoBehaviour
{
    [SerializeField] private GameObject m_car;
    [SerializeField] private Image m_driver;
    [SerializeField] private GameObject m_healthbar;
    [SerializeField] private Text m_driverName;
    [SerializeField] private Image[] m_healthImages;
    [SerializeField] private UIItemRender m_vehicleRender;
    [SerializeField] private GameObject m_plus;
    [SerializeField] private GameObject m_talk;
    [SerializeField] private Text m_talkText;
    [SerializeField] private GameObject m_notification;
    
    /// <summary>
    /// Parsed from one trailing character, so "Button2" gives 2; only slots 0 to 9 can be told
    /// apart.
    /// </summary>
    private int m_index;
    private int m_maxHealth;

    public GameObject Car { get { return m_car; } }
    public Image Driver { get { return m_driver; } }
    public GameObject Healthbar { get { return m_healthbar; } }
    public Text DriverName { get { return m_driverName; } }
    public Image[] HealthImages { get { return m_healthImages; } }
    public UIItemRender VehicleRender { get { return m_vehicleRender; } }
    public GameObject Plus { get { return m_plus; } }
    public GameObject Talk { get { return m_talk; } }
    public Text TalkText { get { return m_talkText; } }
    public GameObject Notification { get { return m_notification; } }
    
    private void Awake()
    {
        DebugUtils.Assert(m_car != null, "m_car");
    	DebugUtils.Assert(m_driver != null, "m_driver");
		DebugUtils.Assert(m_healthImages != null, "m_healthbar");
		DebugUtils.Assert(m_driverName != null, "m_driverName");
		DebugUtils.Assert(m_healthImages.Length == 3, "m_healthImages != " + 3);
        for (int i = 0; i < 3; i++)
        {
        	DebugUtils.Assert(m_healthImages[i] != null, "m_healthImages");
        }
        DebugUtils.Assert(m_vehicleRender != null, "m_vehicleRender");
        DebugUtils.Assert(m_plus != null, "m_plus");
        DebugUtils.Assert(m_talk != null, "m_talk");
        DebugUtils.Assert(m_talkText != null, "m_talkText");
        DebugUtils.Assert(m_notification != null, "m_notification");
     
        // A name that ends in a non-digit leaves m_index at 0 and raises a dev assert.
        if (!int.TryParse(name.Substring(name.Length - 1, 1), out m_index))
        {
        	DebugUtils.DevAssert(false, "what what");
        }
        
        m_talk.SetActive(false);
    }
    
    private void OnDisable()
    {
        CancelInvoke("BlinkHealthbars");
    }
    
    public void SelectClicked()
    {
        SingletonMono<UIDriverButtons>.Instance.SelectClicked(m_index);
    }
    
    public void SetHealth(StateVehicle stateVehicle)
    {
        int vehicleHealth = stateVehicle.TrueHealth;
        
		for (int i = 0; i < 3; i++)
		{
		    // Example with MaxHealth 3 and TrueHealth 1: pip 0 is good and shown, while pips 1 and
		    // 2 are hidden. With TrueHealth 0, all three pips are shown in the bad style, and
		    // BlinkHealthbars then makes them flash.
		    bool maxHealthGreater = i < stateVehicle.MaxHealth;
		    bool validHealth = vehicleHealth > i && maxHealthGreater;
			m_healthImages[i].sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_UI + (validHealth ? UIPaths.IconVehicleLifeGood : UIPaths.IconVehicleLifeBad));
			m_healthImages[i].color = validHealth ? SingletonMono<ColorManager>.Instance.VehicleHealthGood : SingletonMono<ColorManager>.Instance.VehicleHealthBad;
			m_healthImages[i].gameObject.SetActiveIfNotActive(maxHealthGreater && (vehicleHealth == 0 ? true : validHealth));
		}
		
        // Stored so that BlinkHealthbars, which has no vehicle at hand, knows how many pips it may
        // toggle.
        m_maxHealth = stateVehicle.MaxHealth;
        
        // Any pending blink is cancelled before a new one may be scheduled, so repeated calls
        // never run two blink chains at once.
        CancelInvoke("BlinkHealthbars");
		if (vehicleHealth == 0)
		{
			Invoke("BlinkHealthbars", 0.4f);
		}
    }
    
    /// <summary>
    /// Every 0.4 seconds it flips each pip within the max on or off and then schedules itself
    /// again. It stops only through CancelInvoke.
    /// </summary>
    private void BlinkHealthbars()
    {
		for (int i = 0; i < 3; i++)
		{
		    if (m_healthImages[i] != null)
            {
                bool maxHealthGreater = i < m_maxHealth;
    			m_healthImages[i].gameObject.SetActive(maxHealthGreater && !m_healthImages[i].gameObject.activeSelf);
            }
		}
        Invoke("BlinkHealthbars", 0.4f);
    }
}
