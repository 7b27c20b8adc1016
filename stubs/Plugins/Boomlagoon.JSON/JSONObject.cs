// Stand-in for the Boomlagoon JSON library's JSONObject (Unity plug-in, not on NuGet), written from the game's callers.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Boomlagoon.JSON
{
	public class JSONObject : JSONValue, IEnumerable<KeyValuePair<string, JSONValue>>
	{
		readonly OrderedDictionary<string, JSONValue> m_values = new OrderedDictionary<string, JSONValue>();

		public JSONObject() : base(JSONValueType.Object) { }

		// Null when the text is not one valid JSON object.
		public static JSONObject Parse(string text) => JSONParser.ParseText(text) as JSONObject;

		public int Count => m_values.Count;

		// A missing key reads as null; setting one adds or replaces it.
		public JSONValue this[string key]
		{
			get => GetValue(key);
			set => Add(key, value);
		}

		public bool ContainsKey(string key) => m_values.ContainsKey(key);

		public JSONValue GetValue(string key) => m_values.TryGetValue(key, out JSONValue v) ? v : null;

		// Missing key or other kind of value: null, 0, false, null, null.
		public string GetString(string key) => GetValue(key)?.Str;
		public double GetNumber(string key) => GetValue(key)?.Number ?? 0;
		public bool GetBoolean(string key) => GetValue(key)?.Boolean ?? false;
		public JSONObject GetObject(string key) => GetValue(key) as JSONObject;
		public JSONArray GetArray(string key) => GetValue(key) as JSONArray;

		// Adding a key that is there replaces its value.
		public void Add(string key, JSONValue value) => m_values[key] = value ?? NullValue;

		public void Remove(string key) => m_values.Remove(key);

		public void Clear() => m_values.Clear();

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator() => m_values.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			bool first = true;
			foreach (var kv in m_values)
			{
				if (!first) sb.Append(',');
				first = false;
				WriteString(sb, kv.Key);
				sb.Append(':');
				Write(sb, kv.Value);
			}
			sb.Append('}');
		}
	}
}
