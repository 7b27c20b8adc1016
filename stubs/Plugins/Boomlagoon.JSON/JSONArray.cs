// Stand-in for the Boomlagoon JSON library's JSONArray (Unity plug-in, not on NuGet), written from the game's callers.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Boomlagoon.JSON
{
	public class JSONArray : JSONValue, IEnumerable<JSONValue>
	{
		readonly List<JSONValue> m_values = new List<JSONValue>();

		public JSONArray() : base(JSONValueType.Array) { }

		// Null when the text is not one valid JSON array.
		public static JSONArray Parse(string text) => JSONParser.ParseText(text) as JSONArray;

		public int Length => m_values.Count;

		public JSONValue this[int index]
		{
			get => m_values[index];
			set => m_values[index] = value ?? NullValue;
		}

		public void Add(JSONValue value) => m_values.Add(value ?? NullValue);

		// Removes the element at the index (JsonDiff drops the last one).
		public void Remove(int index) => m_values.RemoveAt(index);

		public void Clear() => m_values.Clear();

		public IEnumerator<JSONValue> GetEnumerator() => m_values.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < m_values.Count; i++)
			{
				if (i > 0) sb.Append(',');
				Write(sb, m_values[i]);
			}
			sb.Append(']');
		}
	}
}
