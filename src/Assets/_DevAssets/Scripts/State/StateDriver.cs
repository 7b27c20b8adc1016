/*
 * Serializable link between a convoy slot, a driver and the unique ID of the vehicle that driver
 * uses.
 */
using System;

[Serializable]
public class StateDriver
{
    private string m_slotIdx;
    private string m_driverId;
    private string m_vehicleId;

    public string SlotIdx
    {
        get { return m_slotIdx; }
        set { m_slotIdx = value; }
    }

    public string DriverID
    {
        get { return m_driverId; }
        set { m_driverId = value; }
    }

    /// <summary>
    /// StateVehicle.IsActive and GetDriverSlot match this against StateVehicle.ID, not the config
    /// VehicleID.
    /// </summary>
    public string IDVehicle
    {
        get
        { return m_vehicleId; }
        set
        { m_vehicleId = value; }
    }
	
	public void Init( string driverId, string idVehicle ) 
	{
		m_driverId  = driverId;
		m_vehicleId = idVehicle;
	}
	
	
	/// <summary>
	/// False unless both IDs are set; the vehicle is looked up by unique ID, and a missing vehicle
	/// asserts and also gives false.
	/// </summary>
	public bool IsHQ()
    {
        if (String.IsNullOrEmpty(m_driverId))
            return false;
        if (String.IsNullOrEmpty(m_vehicleId))
            return false;

        StateVehicle sv = StateGarage.Inst.FindByUID(m_vehicleId);
        DebugUtils.DevAssert(sv != null, "statevehicle is null");

        return sv != null ? sv.IsHQ() : false;        
    }
}
