/*
 * Holds a key and a string, exposed through read-only properties.
 */
using UnityEngine;

[System.Serializable]
public class ConfigKeyString
{
    public string Key { get { return m_key; } }
    public string TheString { get { return m_string; } }

    private string m_key;
    private string m_string;
}
