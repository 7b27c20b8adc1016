using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Boomlagoon.JSON;

// an object that writes and reads itself as JSON
public interface StreamedObjectIfc
{
	bool WriteAsJson(TextWriter writer);
	bool SetupFromJson(JSONValue jsonValue);
}

// reads JSON rows into objects: a key is the field name without "m_", matched ignoring case
public static class SimpleObjectStream
{
	const BindingFlags Fields = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase;

	public static string ToJsonName(string fieldName)
	{
		string name = fieldName.StartsWith("m_") ? fieldName.Substring(2) : fieldName;
		return name.Substring(0, 1).ToUpper() + name.Substring(1);
	}

	public static string ToFieldName(string jsonName)
	{
		return "m_" + jsonName;
	}

	public static bool IsPrimitive(Type type)
	{
		return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
	}

	// value: a cell's text; a JSON string's quotes are dropped
	public static object GetValue(Type type, string value)
	{
		if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
		{
			value = value.Substring(1, value.Length - 2);
		}
		if (type == typeof(string))
		{
			return value;
		}
		if (value.Length == 0)
		{
			return Activator.CreateInstance(type);
		}
		if (type.IsEnum)
		{
			return Enum.Parse(type, value, true);
		}
		return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}

	public static bool ReadList(ref object obj, Type listType, JSONArray array)
	{
		IList list = (IList)Activator.CreateInstance(listType);
		Type itemType = listType.GetGenericArguments()[0];
		foreach (JSONValue value in array)
		{
			list.Add(ReadValue(itemType, value));
		}
		obj = list;
		return true;
	}

	public static bool ReadObject(ref object obj, Type type, JSONValue json)
	{
		obj = ReadValue(type, json);
		return obj != null;
	}

	public static bool WriteObject(object obj, Type type, TextWriter writer)
	{
		return ((StreamedObjectIfc)obj).WriteAsJson(writer);
	}

	static object ReadValue(Type type, JSONValue json)
	{
		if (json == null || json.Type == JSONValueType.Null)
		{
			return null;
		}
		if (IsPrimitive(type))
		{
			return GetValue(type, json.Type == JSONValueType.String ? json.Str : json.ToString());
		}
		if (typeof(IList).IsAssignableFrom(type))
		{
			object list = null;
			ReadList(ref list, type, json.Array);
			return list;
		}
		object obj = Activator.CreateInstance(type);
		if (obj is StreamedObjectIfc)
		{
			return ((StreamedObjectIfc)obj).SetupFromJson(json) ? obj : null;
		}
		foreach (KeyValuePair<string, JSONValue> kv in json.Obj)
		{
			FieldInfo field = type.GetField(ToFieldName(kv.Key), Fields);
			if (field != null)
			{
				field.SetValue(obj, ReadValue(field.FieldType, kv.Value));
			}
		}
		return obj;
	}
}
