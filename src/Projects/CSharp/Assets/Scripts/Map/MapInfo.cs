/*
 * Holds the map graph: nodes stored by ID, an undirected list of connections, and the IDs of the
 * city nodes. SetupFromJson rebuilds all three from a JSON object with "nodes" and "connections"
 * arrays and hands each entry to ConfigNode or ConfigConnection. WriteAsJson writes the same two
 * arrays back, sorted by ID. The shared map is reached through Inst, which reads it from
 * ConfigManager. GetNode asserts and falls back when an ID is missing, FindNode returns null
 * instead, and FindConnection matches a connection in either direction.
 */
using System.Collections.Generic;
using LitJson;
using System.IO;
using System;
using UnityEngine;

[System.Serializable]
public class ConfigMap: StreamedObjectIfc
{
    public ConfigMap()
    {
    }

    /// <summary>
    /// Keyed by node ID, so AddNode throws on a duplicate ID, as Dictionary.Add does.
    /// </summary>
    private Dictionary<string, ConfigNode> m_dictNodes = new Dictionary<string, ConfigNode>();
    
    private List<ConfigConnection> m_listConnections = new List<ConfigConnection>();

    /// <summary>
    /// Only SetupFromJson fills this list; AddNode and RemoveNode do not update it.
    /// </summary>
    private List<string> m_cityNodes = new List<string>();


    /// <summary>
    /// Copies every node into a new array on each read, in the dictionary's enumeration order.
    /// </summary>
    public ConfigNode[] AllNodesSlow
    {
        get 
        {
            ConfigNode[] allNodes = new ConfigNode[m_dictNodes.Count];
            m_dictNodes.Values.CopyTo(allNodes,0);
            return allNodes;
        }
    }

    public List<ConfigConnection> AllConnections
    {
        // Returns the stored list itself, so a caller that changes it changes the map.
        get{ return m_listConnections; }  
    }

    public List<string> CityNodes
    {
        get { return m_cityNodes; }
    }

    public static ConfigMap Inst
    {
        get{ return ConfigManager.Instance.ConfigMap; }
    }

    public void AddNode(string id, ConfigNode node)
    {
        m_dictNodes.Add(id, node);
    }

    public void AddConnection(ConfigConnection connection)
    {
        m_listConnections.Add(connection);
    }

    public void RemoveNode(string id)
    {
        m_dictNodes.Remove(id);
    }

    /// <summary>
    /// For a missing ID, fails a development assertion and returns the first node the dictionary
    /// enumerates, or null if the map is empty. Use FindNode to get null without the assertion.
    /// </summary>
    public ConfigNode GetNode(string id)
    {
        ConfigNode node = null;
        m_dictNodes.TryGetValue(id, out node);

        DebugUtils.DevAssert(node != null, "couldn't find node: " + id);
        if(node == null)
        {
			foreach (KeyValuePair<string, ConfigNode> kvp in m_dictNodes) 
			{
				return kvp.Value;
			}
        }
        
        return node;
    }


    public ConfigNode FindNode(string id)
    {
        ConfigNode node = null;
        m_dictNodes.TryGetValue(id, out node);

        return node;
    }

    /// <summary>
    /// A linear search that matches either orientation, so FindConnection("A", "B") also finds a
    /// connection stored as B-A.
    /// </summary>
    public ConfigConnection FindConnection(string nodeA, string nodeB)
    {
        foreach(ConfigConnection connection in m_listConnections)
        {
            if(connection.NodeA == nodeA && connection.NodeB == nodeB)
                return connection;
            if(connection.NodeA == nodeB && connection.NodeB == nodeA)
                return connection;
        }
        
        return null;
    }

    /// <summary>
    /// Writes the two arrays as members of an enclosing object but leaves out its braces. Before
    /// each entry it writes a line holding a space for the first entry and a comma for the rest.
    /// Nodes are sorted in a copy, but the connections list is sorted in place. Returns false if
    /// any entry fails to write.
    /// </summary>
    public bool WriteAsJson( TextWriter writer )
    {
        bool success = true;
        writer.WriteLine( "\"nodes\": [");
        char separator = ' ';

        List<ConfigNode> nodes = new List<ConfigNode>();
        foreach (KeyValuePair<string, ConfigNode> kvp in m_dictNodes)
        {
            nodes.Add(kvp.Value);
        }
        nodes.Sort();

        foreach (ConfigNode node in nodes)
        {
            writer.WriteLine(separator);
            success &= node.WriteAsJson(writer);
            separator = ',';
        }
        writer.WriteLine();
        
        writer.WriteLine( "]," );
        
        writer.WriteLine( "\"connections\": [");
        m_listConnections.Sort();
        separator = ' ';
        foreach( ConfigConnection value in m_listConnections)
        {
            writer.WriteLine(separator);
            success &= value.WriteAsJson(writer);
            separator = ',';
        }
        writer.WriteLine();
        writer.WriteLine( "]" );
        return success;
    }

    /// <summary>
    /// Clears all three collections first, so a failure partway returns false and leaves a partly
    /// loaded map.
    /// </summary>
    public bool SetupFromJson(Boomlagoon.JSON.JSONValue jsonValue)
    {
        Boomlagoon.JSON.JSONObject mapInfo = jsonValue.Obj;

        m_dictNodes.Clear();
        m_listConnections.Clear();
        Boomlagoon.JSON.JSONArray nodes = mapInfo.GetArray("nodes");
        m_cityNodes.Clear();
        foreach(Boomlagoon.JSON.JSONValue item in nodes)
        {
            ConfigNode node = new ConfigNode();
            
            if(!node.SetupFromJson(item))
            {
                return false;
            }

            AddNode(node.ID, node);
            // City node IDs are collected in the order the nodes appear in the JSON.
            if(node.NodeType == NodeType.City)
            {
                m_cityNodes.Add(node.ID);
            }
        }
        
        Boomlagoon.JSON.JSONArray connections = mapInfo.GetArray("connections");
        foreach(Boomlagoon.JSON.JSONValue item in connections)
        {
            ConfigConnection mapConnection = new ConfigConnection();
            if(!mapConnection.SetupFromJson(item))
            {
                return false;
            }
            AddConnection(mapConnection);
        }

        return true;
    }
}
