/*
 * Holds a node slot entry that pairs a slot ID with a production ID.
 */
using LitJson;
using System;

[System.Serializable]
public class ConfigNodeSlot : ConfigIfc
{
    string m_id;
    string m_productionId;

    public ConfigNodeSlot()
    {
    }

    public string ID
    {
        get{ return m_id; }
    }

    public string ProductionID
    {
        get{ return m_productionId; }
    }
}
