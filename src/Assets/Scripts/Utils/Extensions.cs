using System.Collections.Generic;
using System.Text;
using Boomlagoon.JSON;
using UnityEngine;

public static class Extensions
{
	#region vectors
	public static Vector3 x0z(this Vector3 v)
	{
		return new Vector3(v.x, 0.0f, v.z);
	}

	public static Vector3 get_0y0(this Vector3 v)
	{
		return new Vector3(0.0f, v.y, 0.0f);
	}

	public static Vector3 xy0(this Vector3 v)
	{
		return new Vector3(v.x, v.y, 0.0f);
	}

	public static float XZDistance(this Vector3 a, Vector3 b)
	{
		float dx = a.x - b.x;
		float dz = a.z - b.z;
		return Mathf.Sqrt(dx * dx + dz * dz);
	}

	// yaw in degrees (as Quaternion.Euler's y) of the direction from 'from' to 'to'
	public static float GetAngleFromPointXZ(this Vector3 from, Vector3 to)
	{
		return Mathf.Atan2(to.x - from.x, to.z - from.z) * Mathf.Rad2Deg;
	}

	// where the ray from the rect's center towards point leaves the rect
	public static Vector2 IntersectionWithRayFromCenter(this Rect rect, Vector3 point)
	{
		Vector2 c = rect.center;
		Vector2 d = new Vector2(point.x, point.y) - c;
		if (Mathf.Abs(d.x) < 0.000001f && Mathf.Abs(d.y) < 0.000001f)
		{
			return c;
		}
		float tx = Mathf.Abs(d.x) < 0.000001f ? float.MaxValue : (rect.width * 0.5f) / Mathf.Abs(d.x);
		float ty = Mathf.Abs(d.y) < 0.000001f ? float.MaxValue : (rect.height * 0.5f) / Mathf.Abs(d.y);
		return c + d * Mathf.Min(tx, ty);
	}
	#endregion

	#region transforms
	public static void SetX(this Transform t, float x)
	{
		Vector3 p = t.position;
		p.x = x;
		t.position = p;
	}

	public static void SetY(this Transform t, float y)
	{
		Vector3 p = t.position;
		p.y = y;
		t.position = p;
	}

	public static void SetZ(this Transform t, float z)
	{
		Vector3 p = t.position;
		p.z = z;
		t.position = p;
	}

	public static void SetLocalY(this Transform t, float y)
	{
		Vector3 p = t.localPosition;
		p.y = y;
		t.localPosition = p;
	}

	public static float GetWidth(this RectTransform rt)
	{
		return rt.rect.width;
	}

	public static float GetHeight(this RectTransform rt)
	{
		return rt.rect.height;
	}

	public static void SetWidth(this RectTransform rt, float width)
	{
		rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
	}

	public static void SetHeight(this RectTransform rt, float height)
	{
		rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
	}

	public static void SetSize(this RectTransform rt, Vector2 size)
	{
		rt.SetWidth(size.x);
		rt.SetHeight(size.y);
	}
	#endregion

	#region lists and strings
	public static T PopFront<T>(this List<T> list)
	{
		T first = list[0];
		list.RemoveAt(0);
		return first;
	}

	public static T Last<T>(this List<T> list)
	{
		return list[list.Count - 1];
	}

	public static T[] Concat<T>(this T[] first, T[] second)
	{
		T[] all = new T[first.Length + second.Length];
		first.CopyTo(all, 0);
		second.CopyTo(all, first.Length);
		return all;
	}

	public static void RemoveFirst<T>(this List<T> list)
	{
		list.RemoveAt(0);
	}

	public static void RemoveLast<T>(this List<T> list)
	{
		list.RemoveAt(list.Count - 1);
	}

	public static string ReplaceAt(this string s, int index, int length, string replacement)
	{
		return s.Remove(index, length).Insert(index, replacement);
	}

	public static string Truncate(this string s, int length)
	{
		return s.Length <= length ? s : s.Substring(0, length);
	}

	// drops line breaks, tabs and the other control characters
	public static string RemoveWhitespaceControl(this string s)
	{
		StringBuilder sb = new StringBuilder(s.Length);
		foreach (char c in s)
		{
			if (!char.IsControl(c))
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
	}

	public static string GetStringOr(this JSONObject obj, string key, string defaultValue)
	{
		string value = obj.ContainsKey(key) ? obj.GetString(key) : null;
		return value ?? defaultValue;
	}
	#endregion
}
