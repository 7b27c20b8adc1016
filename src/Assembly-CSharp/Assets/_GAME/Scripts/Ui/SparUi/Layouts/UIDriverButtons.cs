using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Singleton row of driver buttons on the map. While it is enabled, it listens to layout,
/// inventory, asset-bundle, health and UI events, and each of these leads to UpdateDrivers when the
/// current layout is "map". UpdateDrivers walks the convoy's drivers, skips null, HQ and turret
/// entries, and fills buttons in order up to the button count and the player-level driver cap.
/// Buttons left over are hidden. Update delays the first fill by one frame after enabling and sets
/// the row's visibility from the layout. Now and then it also shows the oldest queued talk message
/// in a random occupied button for ten seconds.
/// </summary>
public class UIDriverButtons : SingletonMono<UIDriverButtons>
{
    [SerializeField] private GameObject m_driversRow;
    [SerializeField] private UIDriverButton[] m_driverButtons;
    [SerializeField] private GameObject m_newDriverButton;

    /// <summary>
    /// Same length as m_driverButtons; entry i belongs to the i-th filled button, and
    /// m_driverIndices holds that driver's SlotIdx parsed as an integer.
    /// </summary>
    private StateDriver[] m_drivers;
    private int[] m_driverIndices;
    /// <summary>
    /// -1 whenever the new-driver button is hidden; otherwise the position at which it appeared.
    /// </summary>
    private int m_newDriverIndex;
    private UIDriverButton m_talkDriverButton;
    private bool m_showNotification = false;
    /// <summary>
    /// Set in OnEnable and cleared by the first Update, so UpdateDrivers does nothing until one
    /// frame has passed.
    /// </summary>
    private bool m_initialDelay;
    
    /// <summary>
    /// Only the front of m_activeTalks is ever displayed; once removed, it moves to m_seenTalks,
    /// and AddDriverTalk rejects messages already in that list.
    /// </summary>
    private List<DriverTalk> m_seenTalks = new List<DriverTalk>();
    private List<DriverTalk> m_activeTalks = new List<DriverTalk>();
    
    public class DriverTalk
    {
        public string message;
    }
    
	void Awake()
	{
	    base.Awake();
	    
		DebugUtils.Assert(m_driversRow != null, "m_driversRow");
	    for (int i = 0; i < m_driverButtons.Length; i++)
	    {
		    DebugUtils.Assert(m_driverButtons[i] != null, "m_driverButtons");
		}
		DebugUtils.Assert(m_newDriverButton != null, "m_newDriverButton");
        // Sized once to the button count, which also bounds how many drivers one update can show.
        m_drivers = new StateDriver[m_driverButtons.Length];
        m_driverIndices = new int[m_driverButtons.Length];
	}
	
    protected void OnEnable()
	{	
		if (!GameApplication.Created )
		{
			return;
		}
		
		// Every handler added here is removed in OnDisable. Removing a handler that was never
		// added, as happens when the application was not yet created, does nothing.
		UIShowHide.OnLayoutChangedDelegate += OnLayoutChanged;
        UIMapEvents.OnUpdateInventory += OnUpdateInventory;
        UIMapEvents.OnAssetBundleLoaded += OnAssetBundleLoaded;
        UIMapEvents.OnVehiclesHealthChanged += OnVehiclesHealthChanged;
        UIMapEvents.OnUpdateUI += OnUpdateUI;
        
        m_initialDelay = true;
        // The row stays hidden until the first Update, which shows it and performs the first fill.
        m_driversRow.SetActiveIfNotActive(false);
	}
	
    protected void OnDisable()
    {
		UIShowHide.OnLayoutChangedDelegate -= OnLayoutChanged;
		UIMapEvents.OnUpdateInventory -= OnUpdateInventory;
		UIMapEvents.OnAssetBundleLoaded -= OnAssetBundleLoaded;
        UIMapEvents.OnVehiclesHealthChanged -= OnVehiclesHealthChanged;
        UIMapEvents.OnUpdateUI -= OnUpdateUI;
        
        // Any pending timed removal is cancelled, then the bubble is removed at once, so a bubble
        // is never left on screen and its message still moves to the seen list.
        CancelInvoke("RemoveDriverTalk");
        RemoveDriverTalk();
    }
    
    private void OnDestroy()
    {
        base.OnDestroy();

        CancelInvoke("RemoveDriverTalk");
        RemoveDriverTalk();
    }
    
    public void OnLayoutChanged(string layout)
    {
		// Reads the global current layout instead of the passed name.
		if (UIShowHide.CurrentLayout == "map")
		{	
			UpdateDrivers();
		}
	}

    public void OnAssetBundleLoaded()
    {
        OnUpdateInventory();
	}

	public void OnUpdateUI()
	{
		OnUpdateInventory();
	}
	
    public void OnUpdateInventory()
    {
		if (!GameApplication.Created )
		{
			return;
		}

		if (UIShowHide.CurrentLayout == "map")
		{
			UpdateDrivers();
		}
	}

	public void OnVehiclesHealthChanged()
	{
        OnUpdateInventory();
	}

	private void UpdateDrivers()
	{
	    if (m_initialDelay)
	    {
	        return;
	    }
	    
        int index = 0;
        int driverIndex = 0;
        int numActiveDrivers = 0;
        // The driver cap depends on the player's current level; buttons beyond both this cap and
        // the button count are never filled.
        int maximumDrivers = ConfigData.Inst.GetPlayerLevel(StateData.Inst.Level).MaxDrivers;
        
        m_newDriverIndex = -1;
        m_newDriverButton.SetActive(false);
        
        for (; index < StateConvoy.Inst.Drivers.Count &&
               driverIndex < m_driverButtons.Length && 
               numActiveDrivers < maximumDrivers; index++)
        {
            StateDriver driver = StateConvoy.Inst.Drivers[index];
            
            if (driver == null)
            {
                continue;   
            }
            
            bool driverIDValid = !string.IsNullOrEmpty(driver.DriverID);
            
			// HQ and turret entries get no button and do not count toward the cap.
			if (driver.IsHQ())
			{
                continue;
			}

			if (driver.DriverID.Equals(UIPaths.DriverTurret))
			{
                continue;
			}

            // driverIndex advances only for entries that get a button, so skipped entries leave no
            // gaps in the row.
            UIDriverButton driverButton = m_driverButtons[driverIndex];
			driverButton.Plus.SetActiveIfNotActive(false);
            driverButton.Notification.SetActiveIfNotActive(m_showNotification && driverIDValid);
            
            StateVehicle vehicle = null;
            ConfigVehicle configVehicle = null;
            
            string vehicleUID = StateConvoy.Inst.Drivers[index].IDVehicle;
            
            if (!string.IsNullOrEmpty(vehicleUID))
            {
	            vehicle = StateGarage.Inst.FindByUID(vehicleUID);
	            if (vehicle != null)
	            {
				    configVehicle = ConfigData.Inst.GetVehicle(vehicle.VehicleID);
				}
            }
            
			// Example with a cap of 3: two drivers are filled, and the next entry has an empty
			// DriverID. m_newDriverIndex becomes 2, the new-driver button appears and the loop
			// stops. The button at position 2 is then hidden by the trailing loop.
			if (!driverIDValid && m_newDriverIndex == -1 && numActiveDrivers == maximumDrivers - 1)
			{
				m_newDriverIndex = numActiveDrivers;
				m_newDriverButton.SetActive(true);
			    break;
			}
            
            if (driverIDValid)
            {
            	ConfigItem configDriver = ConfigData.Inst.GetItem(driver.DriverID);
				// Driver
				driverButton.Driver.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PORTRAITS + configDriver.InventoryIcon);
			    driverButton.Driver.enabled = true;
			    driverButton.DriverName.text = LS.Get(configDriver.Text);
		    }
		    else
		    {
			    driverButton.Driver.enabled = false;
			    driverButton.DriverName.text = string.Empty;
			}
			
            // The plus marker appears when there is no vehicle, or when there is a vehicle but no
            // driver.
            if (vehicle != null)
            {
                driverButton.SetHealth(vehicle);
				if (configVehicle != null)
				{
					driverButton.Car.SetActiveIfNotActive(true);
				}
				else
				{
					driverButton.Car.SetActiveIfNotActive(false);
				}
				driverButton.Healthbar.SetActiveIfNotActive(true);
				driverButton.Plus.SetActiveIfNotActive(!driverIDValid);
            }
            else
            {
                driverButton.Car.SetActiveIfNotActive(false);
				driverButton.Healthbar.SetActiveIfNotActive(false);
				driverButton.Plus.SetActiveIfNotActive(true);
            }

            driverButton.gameObject.SetActive(true);
            
            m_drivers[driverIndex] = driver;
            // A SlotIdx that does not parse leaves 0 in this entry and triggers an assert.
            if (!int.TryParse(driver.SlotIdx, out m_driverIndices[driverIndex]))
            {
                DebugUtils.Assert(false, "invalid slot");
            }
            
            numActiveDrivers++;
            driverIndex++;
            
            // The render is refreshed only for slots with a vehicle found in the garage; an
            // equipped weapon UID that is empty leaves the weapon null.
            if (vehicle != null)
            {
                ConfigWeapon weapon = null;
                string weaponUID = vehicle.GetEquipedWeapon();
                if (!string.IsNullOrEmpty(weaponUID))
                {
                    weapon = ConfigData.Inst.GetWeapon(weaponUID);
                }
                driverButton.VehicleRender.Init(vehicle.VehicleID, weapon);
                driverButton.VehicleRender.ManualUpdate();
            }
        }
        
        // Picks up from the first button not filled, including after the new-driver break, and
        // hides the rest.
        for (; driverIndex < m_driverButtons.Length; driverIndex++)
        {
            m_driverButtons[driverIndex].gameObject.SetActive(false);
        }
    }
    
    public void SelectClicked(int idx)
    {
        // Selection clears the notification flag and empties the talk queue. The bubble on screen
        // is removed before the clear, so its message is still marked as seen.
        m_showNotification = false;
        
        CancelInvoke("RemoveDriverTalk");
        RemoveDriverTalk();
        m_activeTalks.Clear();
        
        SingletonMono<MapMain>.Instance.ClickSound();
        SingletonMono<UICamp>.Instance.SetSelected(idx);
        UIShowHide.AuxChangeLayout("camp", true);
    }
    
    public void NewDriverClicked()
    {
        // Uses the position recorded by UpdateDrivers, which is -1 if the new-driver button was
        // not shown.
        SelectClicked(m_newDriverIndex);
    }
    
    public void AddDriverTalk(string message)
    {
        // Only seen messages are checked, so a message already waiting in the active queue can be
        // queued again.
        DriverTalk newTalk = m_seenTalks.Find(t => t.message.Equals(message));
        if (newTalk == null)
        {
            newTalk = new DriverTalk();
            newTalk.message = message;
            m_activeTalks.Add(newTalk);
        }
    }
    
    private void Update()
    {
        if (m_initialDelay)
        {
            m_initialDelay = false;
            m_driversRow.SetActiveIfNotActive(true);
            UpdateDrivers();
        }
        else
        {
            m_driversRow.SetActiveIfNotActive(UIShowHide.CurrentLayout == "map");
        }
        
		// A bubble appears only on the map, with messages queued, no bubble already open and the
		// named tutorial done. Random.Range(0, 20) returns 0 to 19, so each visible button with a
		// driver has a 1-in-20 chance per frame. The first one to pass takes the message.
		if (UIShowHide.CurrentLayout == "map" && 
            m_activeTalks.Count > 0 &&
		    m_talkDriverButton == null && 
		    SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.camp_change_third_vehicle.done"))
		{
			for (int i = 0; i < m_driverButtons.Length; i++)
			{
				UIDriverButton uiDriverButton = m_driverButtons[i];
				if (uiDriverButton.gameObject.activeSelf && 
				    uiDriverButton.Driver.enabled && 
				    UnityEngine.Random.Range (0, 20) == 0)
				{
					m_talkDriverButton = uiDriverButton;
					m_talkDriverButton.Talk.SetActive(true);
                    m_talkDriverButton.TalkText.text = m_activeTalks[0].message;
					// After ten seconds, RemoveDriverTalk hides the bubble and moves the message
					// to the seen list.
					Invoke("RemoveDriverTalk", 10f);
					break;
				}
			}
		}
	}

	private void RemoveDriverTalk()
	{	
		if (m_talkDriverButton != null)
		{
			m_talkDriverButton.Talk.SetActive(false);
            m_talkDriverButton = null;
            
            // Only the front entry is moved, because it is the one Update displayed.
            if (m_activeTalks.Count > 0)
            {
                m_seenTalks.Add(m_activeTalks[0]);
                m_activeTalks.RemoveFirst();
            }
		}
	}
	
	public void ShowNotification()
	{
        // The flag only takes effect on the next fill, so a refresh follows, and markers appear
        // only on buttons whose slot has a driver.
        m_showNotification = true;
        
        OnUpdateInventory();
	}
}
