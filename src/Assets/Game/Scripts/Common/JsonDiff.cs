/*
 * Keeps a JSON document and patches it in place from delta messages. Apply reads each entry of
 * "operations" as [op, path, value] and sends "+" to Add, "=" to Set and "-" to Del. Each of these
 * resolves the path with GetJSONAtPath into a parent container plus an object key or array index,
 * then edits that parent. Arrays only grow or shrink at their end.
 */
using UnityEngine;
using System.Collections.Generic;

using Boomlagoon.JSON;

public class JsonDiff
{
    private JSONObject m_jsonObject;

    public JsonDiff()
    {
        m_jsonObject = new JSONObject();
    }

    public JSONObject JSONObject
    {
        get
        {
            return m_jsonObject;
        }
    }

    public bool Apply(JSONObject jsonDelta)
    {
        // if no operation there is none
        if (!jsonDelta.ContainsKey("operations"))
        {
            return true;
        }

        JSONArray ops = jsonDelta.GetArray("operations");
        // Unknown operation strings are ignored. Every op needs three elements, since the value is
        // read even for deletes.
        for (int i=0; i < ops.Length; i++)
        {
            JSONArray op = ops[i].Array;
            
            string patchOp = op[0].Str;
            JSONArray path = op[1].Array;
            JSONValue val = op[2];

            switch(patchOp)
            {
                case "+":
                    {
                        Add(path, val);
                    } break;
                case "=":
                    {
                        Set(path, val);
                    } break;
                case "-":
                    {
                        Del(path, val);
                    } break;
            }
        }

        return true;
    }

    private void Add(JSONArray path, JSONValue value)
    {
        string key;
        JSONValue parent;
        JSONValue curVal;
        int arrayIndex;
        GetJSONAtPath(path, out parent, out curVal, out key, out arrayIndex);

        if (arrayIndex != -1)
        {
            // check we are at the end of an array
            DebugUtils.Assert(parent.Array != null, "error patching json, not an array");
            // Appending is the only way to insert into an array: path ["items", 3] on a
            // three-element array adds the value as index 3.
            DebugUtils.Assert(path[path.Length - 1].Number == parent.Array.Length, "error patching json, not adding at end");
            parent.Array.Add(value);
        }
        else
        {
            DebugUtils.Assert(parent.Obj != null, "error patching json, not an object");
            parent.Obj.Add(key, value);
        }
    }

    private void Set(JSONArray path, JSONValue value)
    {
        string key;
        JSONValue parent;
        JSONValue curVal;
        int arrayIndex;
        GetJSONAtPath(path, out parent, out curVal, out key, out arrayIndex);

        // we need to have replacing something
        DebugUtils.Assert(curVal != null, "error patching json, can't find element");
        
        if (arrayIndex != -1)
        {
            DebugUtils.Assert(parent.Array != null, "error patching json, not an array");
            parent.Array[arrayIndex] = value;
        }
        else
        {
            DebugUtils.Assert(parent.Obj != null, "error patching json, not an object");
            parent.Obj.Remove(key);
            parent.Obj.Add(key, value);
        }
    }

    private void Del(JSONArray path, JSONValue value)
    {
        string key;
        JSONValue parent;
        JSONValue curVal;
        int arrayIndex;
        GetJSONAtPath(path, out parent, out curVal, out key, out arrayIndex);

        // we need to have replacing something
        DebugUtils.Assert(curVal != null, "error patching json, can't find element");

        if (arrayIndex != -1)
        {
            // check we are at the end of an array
            DebugUtils.Assert(parent.Array != null, "error patching json, not an array");
            // Only the last element may be removed, so on a four-element array the path must end
            // in 3.
            DebugUtils.Assert(path[path.Length - 1].Number == parent.Array.Length - 1, "error patching json, not removing at end");
            parent.Array.Remove((int)path[path.Length - 1].Number);
        }
        else
        {
            DebugUtils.Assert(parent.Obj != null, "error patching json, not an object");
            parent.Obj.Remove(key);
        }        
    }

    private void GetJSONAtPath(JSONArray path, out JSONValue parent, out JSONValue value, out string key, out int arrayIndex)
    {
        // The walk starts at the root, so an empty path leaves parent as the root, value null and
        // arrayIndex -1.
        key = null;
        parent = m_jsonObject;
        value = null;
        arrayIndex = -1;

        for (int i = 0; i < path.Length; i++)
        {
            string sKey = path[i].Str;
            // A path element that is not a string is taken as a numeric array index; string
            // elements are object keys.
            arrayIndex = (sKey == null) ? ((int)path[i].Number) : -1;
            // Every step after the first descends into the value the previous step found.
            if (value != null)
            {
                parent = value;
                DebugUtils.Assert(parent != null, "error patching json, not object or array");
            }

            if (sKey == null)
            {
                JSONArray array = parent.Array;
                DebugUtils.Assert(array != null, "error patching json, not an array");

                // An index at or past the end gives a null value rather than failing, which Add
                // relies on when appending at index Length.
                if (arrayIndex < array.Length)
                {
                    value = array[arrayIndex];

                }
                else
                {
                    value = null;
                }
            }
            else
            {
                // key changes only on string steps, so after a path ending in an index it still
                // holds the last object key seen; callers check arrayIndex first.
                value = parent.Obj.GetValue(sKey);
                key = sKey;
            }
        }
    }
}
