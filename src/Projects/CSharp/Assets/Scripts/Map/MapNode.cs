/*
 * Represents one map node: an ID, a node type, a position, a zone and a POIType. SetupFromJson
 * reads these fields from a JSON object and WriteAsJson writes them back. CompareTo orders nodes
 * by ID, which is how ConfigMap sorts them before writing.
 */
using UnityEngine;
using LitJson;
using System.IO;
using System;

[System.Serializable]
public class ConfigNode: IComparable, StreamedObjectIfc
{
    public ConfigNode()
    {
    }

    public string ID
    {
        get { return m_ID;}
    }
    public NodeType NodeType
    {
        get{ return m_nodeType; }
    }
    public FloatPosition Pos
    {
        get{ return m_pos; }
    }
    public string Zone
    {
        get{ return m_zone; }
    }
    public POIType POIType
    {
        get{ return m_poiType; }
    }

    public void Init(string name, NodeType nodeType, FloatPosition pos, string zone, POIType poiType)
    {
        m_ID = name;
        m_nodeType = nodeType;
        m_pos = pos;
        m_zone = zone;
        m_poiType = poiType;
    }

    /// <summary>
    /// Lowercases the enum name, so NodeType.City is written as "city".
    /// </summary>
    private string GetNodeTypeAsString()
    {
        return m_nodeType.ToString().ToLower();
    }

    /// <summary>
    /// nodeType is written lowercased, but poiType keeps its enum name unchanged. The position goes
    /// through FloatPosition as an [x, z] array. Returns false only if the position write fails.
    /// </summary>
    public bool WriteAsJson( TextWriter writer )
    {
        bool success = true;
        writer.Write("{" + 
                     "\"id\": " + "\"" + m_ID  + "\"" + ", " + 
                     "\"nodeType\": " + "\"" + GetNodeTypeAsString()  + "\"" + ", " + 
                     "\"zone\": " + "\"" + m_zone  + "\"" + ", " + 
                     "\"poiType\": " + "\"" + m_poiType  + "\"" + ", " + 
                     "\"position\": ");
        success &= m_pos.WriteAsJson(writer);
        writer.Write( "}" );
        return success;
    }

    /// <summary>
    /// Only the position can make this fail: a "position" that is not a two-element array returns
    /// false and leaves the node unset. The string and enum fields are taken exactly as parsed.
    /// </summary>
    public bool SetupFromJson(Boomlagoon.JSON.JSONValue jsonValue)
    {
        Boomlagoon.JSON.JSONObject obj = jsonValue.Obj;
        bool success = true;
        string id = obj.GetString("id");
        string zone = obj.GetString("zone");
        string poiTypeStr = obj.GetString("poiType");
        POIType poiType = Utilities.EnumParse<POIType>(poiTypeStr);

        string nodeTypeStr = obj.GetString("nodeType");
        NodeType nodeType = Utilities.EnumParse<NodeType>(nodeTypeStr);
        FloatPosition pos = new FloatPosition();
        Boomlagoon.JSON.JSONValue posValue = obj.GetValue("position");
        success &= pos.SetupFromJson(posValue);
        
        if(success)
        {
            Init(id, nodeType, pos, zone, poiType);
        }
        
        return success;
    }

    /// <summary>
    /// Orders nodes by ID with string.Compare, the same way ConfigConnection does.
    /// </summary>
    public int CompareTo( object obj )
    {
        ConfigNode A = obj as ConfigNode;
        if(A == null)
            return -1;  // "this" is greater than obj.

        return string.Compare(m_ID, A.ID);
    }

    string m_ID;
    NodeType m_nodeType;
    /// <summary>
    /// FloatPosition is a struct, so Pos returns a copy, and changing that copy does not move the
    /// node.
    /// </summary>
    FloatPosition m_pos;
    string m_zone;
    POIType m_poiType;
}
