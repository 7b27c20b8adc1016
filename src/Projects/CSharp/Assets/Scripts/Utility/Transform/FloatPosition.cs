/*
 * Stores a 2D position on the map's ground plane as x and z. It provides vector math, conversion
 * to a Unity Vector3 at a given height, and JSON reading and writing as a two-number array.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Boomlagoon.JSON;

[System.Serializable]
public struct FloatPosition: StreamedObjectIfc
{
    public FloatPosition(float x, float z)
    {
        this.x = x;
        this.z = z;
    }


    /// <summary>
    /// The squared length avoids the square root when only comparing lengths.
    /// </summary>
    public float SqrMagnitude()
    {
        return x*x + z*z;
    }

    public float Magnitude()
    {
        return Mathf.Sqrt(x*x + z*z);
    }

    /// <summary>
    /// Divides each component by the length, so (3,4) becomes (0.6,0.8). A zero position divides 0
    /// by 0 and gives NaN components.
    /// </summary>
    public FloatPosition Normalize()
    {
        float mag = Magnitude();
        return new FloatPosition(x/mag, z/mag);
    }

    /// <summary>
    /// The straight-line distance in the plane; from (0,0) to (3,4) it is 5.
    /// </summary>
    public static float Distance(FloatPosition pa, FloatPosition pb)
    {
        float dx = pa.x - pb.x;
        float dz = pa.z - pb.z;
        return (float) Mathf.Sqrt(dx*dx + dz*dz);        
    }

    /// <summary>
    /// x and z keep their values in world space, and the given height becomes y.
    /// </summary>
    public Vector3 FloatPositionToMapWorldPosition(float height)
    {
        return new Vector3(x, height, z);
    }

    public bool WriteAsJson( TextWriter writer )
    {
        // The invariant culture always writes '.' as the decimal point, whatever the device
        // locale, so the output stays valid JSON.
        writer.Write( "[" + x.ToString(CultureInfo.InvariantCulture) + ", " +
                      z.ToString(CultureInfo.InvariantCulture) +
                      "]" );
        
        return true;
    }

    /// <summary>
    /// Returns false for anything other than a two-element array and leaves x and z unchanged in
    /// that case. The numbers are read as doubles and cast to float.
    /// </summary>
    public bool SetupFromJson(JSONValue jsonValue)
    {
        if(jsonValue.Type != JSONValueType.Array)
        {
            return false;
        }

        JSONArray array = jsonValue.Array;

        if(array.Length != 2)
        {
            return false;
        }

        x = (float) array[0].Number;
        z = (float) array[1].Number;

        return true;
    }

    public static FloatPosition operator+(FloatPosition a, FloatPosition b)
    {
        return new FloatPosition(a.x + b.x, a.z + b.z);
    }

    public static FloatPosition operator-(FloatPosition a, FloatPosition b)
    {
        return new FloatPosition(a.x - b.x, a.z - b.z);
    }

    public static FloatPosition operator-(FloatPosition a)
    {
        return new FloatPosition(-a.x, -a.z);
    }

    public static FloatPosition operator*(FloatPosition a, float b)
    {
        return new FloatPosition(a.x * b, a.z * b);
    }

    public float x;
    public float z;

}
