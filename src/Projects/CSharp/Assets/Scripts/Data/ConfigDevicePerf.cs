/*
 * Holds one device performance entry keyed by device model: a performance level, benchmark and
 * memory figures, a selection radius and a default combat zoom.
 */
using LitJson;
using System;

[System.Serializable]
public class ConfigDevicePerf : ConfigIfc
{
    string m_deviceModel;
    string m_deviceName;
    int m_perfLevel = -1;
    /// <summary>
    /// Unlike the -1 defaults, the selection radius and the combat zoom start at 10 and 130, so an
    /// entry that never sets them still reads those values.
    /// </summary>
    float m_selectRadius = 10f;
    float m_defaultCombatZoom = 130f;
    int m_benchMark = -1;
    int m_memory = -1;

    public ConfigDevicePerf()
    {
    }

	public string DeviceModel
    {
        get{ return m_deviceModel; }
    }

    /// <summary>
    /// ID returns the device model, so lookups by ID are lookups by model.
    /// </summary>
    public string ID
    {
        get{ return DeviceModel; }
    }

    public int PerfLevel
    {
        get{ return m_perfLevel; }
    }

    public float SelectRadius
    {
        get{ return m_selectRadius; }
    }

    public float DefaultCombatZoom
    {
        get{ return m_defaultCombatZoom; }
    }

	public string DeviceName
    {
        get{ return m_deviceName; }
    }

	public int BenchMark
    {
        get { return m_benchMark; }
    }

	public int Memory
    {
        get { return m_memory; }
    }
}
