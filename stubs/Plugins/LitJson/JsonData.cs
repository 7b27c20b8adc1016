// Stand-in for LitJSON's JsonData (Unity plug-in copy, not the NuGet one), written from the game's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
	public class JsonData
	{
		// One of: string, bool, int, long, double, List<JsonData>, OrderedDictionary<string, JsonData>; JSON null is a null JsonData.
		readonly object m_value;
		static readonly JsonSerializerOptions s_write = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		JsonData(object value) { m_value = value; }

		public bool IsArray => m_value is List<JsonData>;
		public bool IsObject => m_value is OrderedDictionary<string, JsonData>;

		List<JsonData> List => m_value as List<JsonData> ?? throw new InvalidOperationException("JsonData is not an array");
		OrderedDictionary<string, JsonData> Dict => m_value as OrderedDictionary<string, JsonData> ?? throw new InvalidOperationException("JsonData is not an object");

		public int Count => IsArray ? List.Count : Dict.Count;
		public ICollection<string> Keys => Dict.Keys;

		// A missing key throws KeyNotFoundException.
		public JsonData this[string key]
		{
			get => Dict[key];
			set => Dict[key] = value;
		}

		public JsonData this[int index]
		{
			get => List[index];
			set => List[index] = value;
		}

		public static implicit operator JsonData(string v) => new JsonData(v);
		public static implicit operator JsonData(bool v) => new JsonData(v);
		public static implicit operator JsonData(int v) => new JsonData(v);
		public static implicit operator JsonData(long v) => new JsonData(v);
		public static implicit operator JsonData(double v) => new JsonData(v);

		public static explicit operator string(JsonData d) => d.m_value as string ?? throw new InvalidCastException("JsonData is not a string");
		public static explicit operator bool(JsonData d) => d.m_value is bool b ? b : throw new InvalidCastException("JsonData is not a boolean");
		public static explicit operator double(JsonData d) => d.m_value is int || d.m_value is long || d.m_value is double ? Convert.ToDouble(d.m_value, CultureInfo.InvariantCulture) : throw new InvalidCastException("JsonData is not a number");
		public static explicit operator long(JsonData d) => d.m_value is int || d.m_value is long ? Convert.ToInt64(d.m_value) : throw new InvalidCastException("JsonData is not an integer");
		public static explicit operator int(JsonData d) => checked((int)(long)d);

		internal static JsonData From(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new OrderedDictionary<string, JsonData>();
					foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = From(p.Value);
					return new JsonData(dict);
				case JsonValueKind.Array:
					var list = new List<JsonData>();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(From(item));
					return new JsonData(list);
				case JsonValueKind.String: return new JsonData(e.GetString());
				case JsonValueKind.True: return new JsonData(true);
				case JsonValueKind.False: return new JsonData(false);
				case JsonValueKind.Number:
					if (e.TryGetInt32(out int i)) return new JsonData(i);
					if (e.TryGetInt64(out long l)) return new JsonData(l);
					return new JsonData(e.GetDouble());
				default: return null;
			}
		}

		// Scalars give their plain text (a string unquoted, numbers in invariant culture); arrays and objects give JSON.
		public override string ToString()
		{
			switch (m_value)
			{
				case string s: return s;
				case bool b: return b ? "True" : "False";
				case double d: return d.ToString("R", CultureInfo.InvariantCulture);
				case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
				default: return ToJson();
			}
		}

		public string ToJson()
		{
			var sb = new StringBuilder();
			Write(sb, this);
			return sb.ToString();
		}

		static void Write(StringBuilder sb, JsonData d)
		{
			switch (d?.m_value)
			{
				case null: sb.Append("null"); break;
				case bool b: sb.Append(b ? "true" : "false"); break;
				case string s: sb.Append(JsonSerializer.Serialize(s, s_write)); break;
				case List<JsonData> list:
					sb.Append('[');
					for (int i = 0; i < list.Count; i++) { if (i > 0) sb.Append(','); Write(sb, list[i]); }
					sb.Append(']');
					break;
				case OrderedDictionary<string, JsonData> dict:
					sb.Append('{');
					bool first = true;
					foreach (var kv in dict)
					{
						if (!first) sb.Append(',');
						first = false;
						sb.Append(JsonSerializer.Serialize(kv.Key, s_write)).Append(':');
						Write(sb, kv.Value);
					}
					sb.Append('}');
					break;
				default: sb.Append(d.ToString()); break;
			}
		}
	}
}
