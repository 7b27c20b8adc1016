// Stand-in for the Boomlagoon JSON library's JSONValue and JSONValueType (Unity plug-in, not on NuGet),
// written from the game's callers. JSONObject and JSONArray derive from JSONValue (callers pass them as values).
using System;
using System.Globalization;
using System.Text;

namespace Boomlagoon.JSON
{
	public enum JSONValueType { String, Number, Object, Array, Boolean, Null }

	public class JSONValue
	{
		public JSONValueType Type { get; }
		// Str is null unless the value is a string (JsonDiff tells path keys from indices by it).
		public string Str { get; }
		public double Number { get; }
		public bool Boolean { get; }
		public JSONObject Obj => this as JSONObject;
		public JSONArray Array => this as JSONArray;

		protected JSONValue(JSONValueType type) { Type = type; }
		public JSONValue(string str) { Type = str == null ? JSONValueType.Null : JSONValueType.String; Str = str; }
		public JSONValue(double number) { Type = JSONValueType.Number; Number = number; }
		public JSONValue(bool boolean) { Type = JSONValueType.Boolean; Boolean = boolean; }

		internal static readonly JSONValue NullValue = new JSONValue((string)null);

		public static implicit operator JSONValue(string str) => new JSONValue(str);
		public static implicit operator JSONValue(double number) => new JSONValue(number);
		public static implicit operator JSONValue(bool boolean) => new JSONValue(boolean);

		public override string ToString()
		{
			var sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal virtual void Write(StringBuilder sb)
		{
			switch (Type)
			{
				case JSONValueType.String: WriteString(sb, Str); break;
				case JSONValueType.Boolean: sb.Append(Boolean ? "true" : "false"); break;
				case JSONValueType.Number:
					// Integers without a decimal point; other doubles in their shortest round-trip form.
					if (double.IsNaN(Number) || double.IsInfinity(Number)) sb.Append("null");
					else if (Math.Floor(Number) == Number && Math.Abs(Number) < 1e15) sb.Append(((long)Number).ToString(CultureInfo.InvariantCulture));
					else sb.Append(Number.ToString("R", CultureInfo.InvariantCulture));
					break;
				default: sb.Append("null"); break;
			}
		}

		internal static void Write(StringBuilder sb, JSONValue v)
		{
			if (v == null) sb.Append("null"); else v.Write(sb);
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}

	// Strict JSON reader: any error gives null (callers test Parse(...) == null).
	internal class JSONParser
	{
		readonly string m_s;
		int m_i, m_depth;

		JSONParser(string s) { m_s = s; }

		internal static JSONValue ParseText(string text)
		{
			if (text == null) return null;
			var p = new JSONParser(text);
			JSONValue v = p.Value();
			p.Ws();
			return v != null && p.m_i == text.Length ? v : null;
		}

		void Ws() { while (m_i < m_s.Length && (m_s[m_i] == ' ' || m_s[m_i] == '\t' || m_s[m_i] == '\n' || m_s[m_i] == '\r')) m_i++; }

		bool Eat(char c)
		{
			Ws();
			if (m_i < m_s.Length && m_s[m_i] == c) { m_i++; return true; }
			return false;
		}

		bool Word(string w)
		{
			if (string.CompareOrdinal(m_s, m_i, w, 0, w.Length) != 0) return false;
			m_i += w.Length;
			return true;
		}

		JSONValue Value()
		{
			Ws();
			if (m_i >= m_s.Length || m_depth > 512) return null;
			char c = m_s[m_i];
			if (c == '{') return Obj();
			if (c == '[') return Arr();
			if (c == '"') { string s = Str(); return s == null ? null : new JSONValue(s); }
			if (c == '-' || (c >= '0' && c <= '9')) return Num();
			if (Word("true")) return new JSONValue(true);
			if (Word("false")) return new JSONValue(false);
			if (Word("null")) return JSONValue.NullValue;
			return null;
		}

		JSONObject Obj()
		{
			m_i++; m_depth++;
			var o = new JSONObject();
			if (!Eat('}'))
			{
				do
				{
					Ws();
					if (m_i >= m_s.Length || m_s[m_i] != '"') return null;
					string key = Str();
					if (key == null || !Eat(':')) return null;
					JSONValue v = Value();
					if (v == null) return null;
					o.Add(key, v);
				} while (Eat(','));
				if (!Eat('}')) return null;
			}
			m_depth--;
			return o;
		}

		JSONArray Arr()
		{
			m_i++; m_depth++;
			var a = new JSONArray();
			if (!Eat(']'))
			{
				do
				{
					JSONValue v = Value();
					if (v == null) return null;
					a.Add(v);
				} while (Eat(','));
				if (!Eat(']')) return null;
			}
			m_depth--;
			return a;
		}

		string Str()
		{
			m_i++;
			var sb = new StringBuilder();
			while (m_i < m_s.Length)
			{
				char c = m_s[m_i++];
				if (c == '"') return sb.ToString();
				if (c < ' ') return null;
				if (c != '\\') { sb.Append(c); continue; }
				if (m_i >= m_s.Length) return null;
				switch (m_s[m_i++])
				{
					case '"': sb.Append('"'); break;
					case '\\': sb.Append('\\'); break;
					case '/': sb.Append('/'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						if (m_i + 4 > m_s.Length || !int.TryParse(m_s.AsSpan(m_i, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int code)) return null;
						sb.Append((char)code);
						m_i += 4;
						break;
					default: return null;
				}
			}
			return null;
		}

		JSONValue Num()
		{
			int start = m_i;
			if (m_s[m_i] == '-') m_i++;
			if (m_i < m_s.Length && m_s[m_i] == '0') m_i++;
			else if (Digits() == 0) return null;
			if (m_i < m_s.Length && m_s[m_i] == '.') { m_i++; if (Digits() == 0) return null; }
			if (m_i < m_s.Length && (m_s[m_i] == 'e' || m_s[m_i] == 'E'))
			{
				m_i++;
				if (m_i < m_s.Length && (m_s[m_i] == '+' || m_s[m_i] == '-')) m_i++;
				if (Digits() == 0) return null;
			}
			return new JSONValue(double.Parse(m_s.AsSpan(start, m_i - start), NumberStyles.Float, CultureInfo.InvariantCulture));
		}

		int Digits()
		{
			int start = m_i;
			while (m_i < m_s.Length && m_s[m_i] >= '0' && m_s[m_i] <= '9') m_i++;
			return m_i - start;
		}
	}
}
