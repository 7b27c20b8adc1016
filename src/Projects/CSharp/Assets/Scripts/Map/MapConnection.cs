/*
 * Represents one map connection: an ID and the two node IDs it joins, with no direction. It reads
 * itself from a JSON object of the form {"id": ..., "nodes": [a, b]} and writes the same form
 * back. CompareTo sorts connections by ID, and Other returns the node at the far end.
 */
using UnityEngine;
using System.IO;
using System;


[System.Serializable]
public class ConfigConnection: IComparable, StreamedObjectIfc
{
    public ConfigConnection()
    {
    }

    public string ID
    {
        get { return m_ID;}
    }
    public string NodeA
    {
        get{ return m_nodeA; }
    }
    public string NodeB
    {
        get{ return m_nodeB; }
    }

    public void Init(string name, string nodeA, string nodeB)
    {
        m_ID = name;
        m_nodeA = nodeA;
        m_nodeB = nodeB;
    }

    /// <summary>
    /// Writes the object on one line without a trailing separator, because ConfigMap places the
    /// commas between entries. The method always returns true.
    /// </summary>
    public bool WriteAsJson( System.IO.TextWriter writer )
    {
        writer.Write("{ " +
                     "\"id\":\"" + m_ID + "\"" + 
                     ", " +
                     "\"nodes\":" + "[" + 
                     "\"" + m_nodeA + "\"" + ", " +
                     "\"" + m_nodeB + "\"" +
                     "]" +
                     " }");
        return true;
    }

    /// <summary>
    /// Given one end, returns the other, so for a connection A-B, Other("A") is "B". A node that is
    /// neither end gives null.
    /// </summary>
    public string Other(string node)
    {
        if(node == m_nodeA)
            return m_nodeB;
        
        if(node == m_nodeB)
            return m_nodeA;

        return null;
    }

    public bool SetupFromJson(Boomlagoon.JSON.JSONValue jsonValue)
    {
        Boomlagoon.JSON.JSONObject obj = jsonValue.Obj;
        bool success = true;
        string id = obj.GetString("id");
        Boomlagoon.JSON.JSONArray nodes = obj.GetArray("nodes");
        // "nodes" must hold exactly two entries; any other count returns false and leaves the
        // connection unchanged.
        if(nodes.Length != 2)
        {
            return false;
        }

        string A = nodes[0].Str;
        string B = nodes[1].Str;
        
        if(success)
        {
            Init(id, A, B);
        }
        
        return success;
    }

    /// <summary>
    /// Orders connections by ID using string.Compare, which compares by culture.
    /// </summary>
    public int CompareTo( object obj )
    {
        ConfigConnection A = obj as ConfigConnection;
        if(A == null)
            return -1;  // "this" is greater than obj.

        return string.Compare(m_ID, A.ID);
    }

    string m_ID;
    string m_nodeA;
    string m_nodeB;
}
