/*
 * Holds one combat map's configuration entry: an ID, a prefab name, a display name, an enabled
 * flag, a rotation, a variation and an AI strategy. Each of these has a property, and every
 * property except Strategy can also be set.
 */
using UnityEngine;
using LitJson;
using System;

[System.Serializable]
public class ConfigCombatMap : ConfigIfc
{
    string m_ID;
    string m_prefabName;
    bool m_enabled;
    string m_name;
    /// <summary>
    /// Rotation and variation start at -1 and the strategy starts at Invalid, so an entry that
    /// never sets them reads those values rather than zero.
    /// </summary>
    int m_rotation = -1;
    int m_variation = -1;
    AIStrategy m_aIStrategy = AIStrategy.Invalid;

    public ConfigCombatMap()
    {
    }

    public string ID
    {
        get{ return m_ID; }
        set{ m_ID = value; }
    }

    public string PrefabName
    {
        get{ return m_prefabName; }
        set{ m_prefabName = value; }
    }

    public int Rotation
    {
        get{ return m_rotation; }
        set{ m_rotation = value; }
    }

    public int Variation
    {
        get{ return m_variation; }
        set{ m_variation = value; }
    }

    public bool Enabled
    {
        get{ return m_enabled; }
        set{ m_enabled = value; }
    }

    public AIStrategy Strategy
    {
        get{ return m_aIStrategy; }
    }
    
    public string Name
    {
        get{ return m_name; }
        set{ m_name = value; }
    }
}
