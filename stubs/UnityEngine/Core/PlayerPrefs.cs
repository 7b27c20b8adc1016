// Stand-in for UnityEngine.PlayerPrefs: one JSON file in Application.persistentDataPath, written on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public partial class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}
		static Store s_store;
		static string s_file;

		static Store Data
		{
			get
			{
				var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (s_store == null || file != s_file)
				{
					s_file = file;
					s_store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file), s_options) ?? new Store() : new Store();
				}
				return s_store;
			}
		}
		static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };
		static void Set<T>(Dictionary<string, T> d, string key, T value)
		{
			Data.Ints.Remove(key); Data.Floats.Remove(key); Data.Strings.Remove(key);
			d[key] = value;
			Save();
		}
		public static void SetInt(string key, int value) => Set(Data.Ints, key, value);
		public static void SetFloat(string key, float value) => Set(Data.Floats, key, value);
		public static void SetString(string key, string value) => Set(Data.Strings, key, value);
		public static int GetInt(string key, int defaultValue = 0) => Data.Ints.TryGetValue(key, out var v) ? v : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Data.Floats.TryGetValue(key, out var v) ? v : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Data.Strings.TryGetValue(key, out var v) ? v : defaultValue;
		public static bool HasKey(string key) => Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key);
		public static void DeleteKey(string key)
		{
			var d = Data;
			if (d.Ints.Remove(key) | d.Floats.Remove(key) | d.Strings.Remove(key)) Save();
		}
		public static void DeleteAll() { var d = Data; d.Ints.Clear(); d.Floats.Clear(); d.Strings.Clear(); Save(); }
		public static void Save() { var d = Data; File.WriteAllText(s_file, JsonSerializer.Serialize(d, s_options)); }
		internal static void ClearCache() { s_store = null; s_file = null; }
	}
}
