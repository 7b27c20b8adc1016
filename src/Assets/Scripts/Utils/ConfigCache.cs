/*
 * Writes a list of objects to a text file and reads it back, using reflection over each item's
 * fields. Only fields that changed from the previous item are written. Each item becomes a hex
 * bit-mask line, where bit j is set when field j's value follows on its own line. DeserializeList
 * parses the set fields and copies the unset ones from the previous item. Both sides therefore
 * depend on GetFields giving the same field order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.IO;

public class ConfigCache : MonoBehaviour
{
    public static void SerializeList(string filename, System.Object serializedObj)
    {
        FileStream writer = File.Create(filename);
        StreamWriter stream = new StreamWriter(writer);
        stream.AutoFlush = true;

        if (serializedObj is IList)
        {
            var list = serializedObj as IList;
            if (list.Count > 0)
            {
                // use reflection to store
                Type type = list[0].GetType();
                // The first item's runtime type gives the field layout for all items, and the
                // ulong mask has bits for 64 fields.
                FieldInfo[] infos = type.GetFields(BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // prev[j] holds the last written value of field j, in the form WriteListObject
                // stores it.
                object[] prev = new object[infos.Length];
                for (int i = 0; i < list.Count; i++)
                {
                    string buffer = string.Empty;
                    ulong flag = 0;
                    var item = list[i];
                    for (int j = 0; j < infos.Length; j++)
                    {
                        FieldInfo info = infos[j];
                        var obj = info.GetValue(item);
                        // Example: fields (int a, string b) with items {1, "x"} and {1, "y"} write
                        // "3", "1", "x" and then "2", "y", so the second item carries only b.
                        if (WriteListObject(i == 0, obj, info.FieldType, ref buffer, ref prev[j]))
                            flag |= (1UL << j);
                    }

                    stream.Write(flag.ToString("X") + "\n" + buffer);
                }
            }
        }

        writer.Flush();
        writer.Close();
    }

    /// <summary>
    /// Appends obj to buffer and returns true when it must be written: for the first item, and
    /// after that only when it differs from prev, which is updated either way. Enums are stored as
    /// integers, bools as 1 or 0, strings as they are, and other primitives by ToString.
    /// </summary>
    private static bool WriteListObject(bool first, object obj, Type type, ref string buffer, ref object prev)
    {
        if (SimpleObjectStream.IsPrimitive(type))
        {
            if (obj == null)
            {
                // A null is written as an empty line only for the first item or when the previous
                // value was not null.
                if (first || prev != null)
                {
                    buffer += "\n";
                    prev = obj;
                    return true;
                }

                prev = obj;
                return false;
            }

            if (type.IsEnum)
            {
                bool found = false;
                var values = Enum.GetNames(type);
                string str_obj = obj.ToString();
                int out_enum = 0;
                // try and make robust against changes to the underlying enumeration (as it will be just storing the reflected index)
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i].Equals(str_obj, StringComparison.OrdinalIgnoreCase))
                    {
                        // Matches the name case-insensitively and stores the enum's value cast to
                        // int.
                        out_enum = (int)Enum.Parse(type, values[i]);
                        found = true;
                        break;
                    }
                }

                // An unknown name writes nothing and leaves prev unchanged.
                if (!found)
                {
                    DebugUtils.DevAssert(false, "enum not found " + type.ToString() + " " + str_obj);
                    return false;
                }

                if (first || prev == null || (((int)prev) != out_enum))
                {
                    buffer += out_enum.ToString() + "\n";
                    prev = out_enum;
                    return true;
                }

                prev = out_enum;
                return false;
            }
            if (type == typeof(System.String))
            {
                var value = obj == null ? string.Empty : obj.ToString();
                // There is one value per line, so a newline would shift every field after it.
                DebugUtils.DevAssert(value.IndexOf('\n') == -1, "newlines not allowed: " + value);

                if (first || prev == null || !((string)prev).Equals(value))
                {
                    buffer += value + "\n";
                    prev = value;
                    return true;
                }

                prev = value;
                return false;
            }
            if (type == typeof(System.Boolean))
            {
                var value = (bool)obj;
                if (first || prev == null || (((bool)prev) != value))
                {
                    buffer += (value ? "1" : "0") + "\n";
                    prev = value;
                    return true;
                }

                prev = value;
                return false;
            }

            // Other primitives are compared by their string form, which is what prev holds for
            // them.
            var sobj = obj.ToString();
            if (first || prev == null || !((string)prev).Equals(sobj))
            {
                buffer += sobj + "\n";
                prev = sobj;
                return true;
            }

            prev = sobj;
            return false;
        }

        DebugUtils.DevAssert(false, "not primitive: " + type);
        return false;
    }

    public static IList DeserializeList(string filename, Type listType, Type itemType)
    {
        FileStream writer = File.Open(filename, FileMode.Open);
        StreamReader stream = new StreamReader(writer);

        var templateType = typeof(List<>);
        // The result is a List<> of listType's first generic argument.
        var displayListType = templateType.MakeGenericType(new System.Type[] { listType.GetGenericArguments()[0] });
        IList list = Activator.CreateInstance(displayListType) as IList;

        bool reading = true;

        var item = Activator.CreateInstance(itemType);
        Type type = item.GetType();
        // Field order comes from itemType and must match the order used when writing.
        FieldInfo[] infos = type.GetFields(BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        object prev = null;
        while (reading)
        {
            ulong flag = 0;
            item = Activator.CreateInstance(itemType);
            // Each item starts with its hex mask line, and the end of the file ends reading.
            string str = stream.ReadLine();

            if (str != null)
                flag = Convert.ToUInt64(str, 16);
            else
                break;

            for (int i = 0; i < infos.Length; i++)
            {
                FieldInfo info = infos[i];
                if ((flag & (1UL << i)) != 0)
                {
                    str = stream.ReadLine();
                    if (str == null) break;
                    object value = str;
                    // Strings are used as read, and other types go through GetValue.
                    if (info.FieldType != typeof(string))
                        value = GetValue(info.FieldType, str);

                    info.SetValue(item, value);
                }
                else
                {
                    // An unset bit copies the previous item's value for that field.
                    info.SetValue(item, info.GetValue(prev));
                }
            }
            prev = item;
            if (reading)
                list.Add(item);
        }

        stream.Close();
        return list;
    }

    private static object GetValue(Type type, string value)
    {
        // supported types
        if (type == typeof(System.Single))
            return float.Parse(value);
        // Enums come back from their stored integer.
        if (type.IsEnum)
            return Enum.ToObject(type, int.Parse(value));
        // Only "0" is false, and any other text is true.
        if (type == typeof(System.Boolean))
            return value == "0" ? false : true;
        if (type == typeof(System.UInt32))
            return uint.Parse(value);
        if (type == typeof(System.Int32))
            return int.Parse(value);
        if (type == typeof(System.Byte))
            return byte.Parse(value);
        if (type == typeof(System.SByte))
            return sbyte.Parse(value);
        if (type == typeof(System.Char))
            return char.Parse(value);
        if (type == typeof(System.Decimal))
            return decimal.Parse(value);
        if (type == typeof(System.Double))
            return double.Parse(value);
        if (type == typeof(System.UInt64))
        {
            // 64-bit integers are parsed as double and then cast.
            double l = double.Parse(value);
            return (ulong)l;
        }
        if (type == typeof(System.Int64))
        {
            double l = double.Parse(value);
            return (long)l;
        }
        if (type == typeof(System.UInt16))
            return ushort.Parse(value);
        if (type == typeof(System.Int16))
            return short.Parse(value);

        // Unsupported types give null.
        return null;
    }
}
