// Stand-in for UnityEngine.Resources and TextAsset: text files from EngineHost.ResourcesPath, prefabs from the host, blank art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public partial class TextAsset : Object
	{
		byte[] m_bytes = new byte[0];
		public TextAsset() { }
		public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes, string name) { m_bytes = bytes; this.name = name; }
		public string text => Encoding.UTF8.GetString(m_bytes);
		public byte[] bytes => m_bytes;
		public override string ToString() => text;
	}

	public partial class Resources
	{
		internal static readonly Dictionary<string, Func<GameObject>> s_prefabs = new Dictionary<string, Func<GameObject>>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<(string, Type), Object> s_loaded = new Dictionary<(string, Type), Object>();
		static readonly Dictionary<string, GameObject> s_prefabCache = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		internal static void Register(string path, Func<GameObject> make)
		{
			path = path.Replace('\\', '/').Trim('/');
			s_prefabs[path] = make;
			s_prefabCache.Remove(path);
			foreach (var k in s_loaded.Keys.Where(k => k.Item1 == path.ToLowerInvariant()).ToList()) s_loaded.Remove(k);
		}
		// Folders the host says hold one kind of art (e.g. "Audio/" holds AudioClips), for untyped loads.
		internal static readonly Dictionary<string, Type> s_folders = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
		internal static void Clear() { s_prefabs.Clear(); s_loaded.Clear(); s_prefabCache.Clear(); s_folders.Clear(); }

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type systemTypeInstance)
		{
			var type = systemTypeInstance ?? typeof(Object);
			path = path.Replace('\\', '/').Trim('/');
			if (type == typeof(Object)) type = s_folders.FirstOrDefault(f => path.StartsWith(f.Key, StringComparison.OrdinalIgnoreCase)).Value ?? type;
			var key = (path.ToLowerInvariant(), type);
			if (s_loaded.TryGetValue(key, out var hit) && !Object.IsNull(hit)) return hit;
			Object r = null;
			if (type.IsAssignableFrom(typeof(TextAsset))) r = ReadText(path);
			if (r == null && (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)))
			{
				var go = Prefab(path);
				r = type.IsInstanceOfType(go) ? go : go.GetComponent(type);
			}
			else if (r == null && type != typeof(TextAsset) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
			{
				r = (Object)Activator.CreateInstance(type);
				r.name = Path.GetFileName(path);
			}
			if (r != null) s_loaded[key] = r;
			return r;
		}
		static TextAsset ReadText(string path)
		{
			var full = Path.Combine(EngineHost.ResourcesPath ?? "", path);
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			var name = Path.GetFileName(full);
			var file = new[] { ".json", ".txt", ".bytes" }.Select(e => full + e).FirstOrDefault(File.Exists)
				?? Directory.GetFiles(dir, name + ".*").FirstOrDefault(f => !f.EndsWith(".meta"));
			return file == null ? null : new TextAsset(File.ReadAllBytes(file), name);
		}
		// A registered prefab, or a blank GameObject named after the path; an asset, outside the scene.
		static GameObject Prefab(string path)
		{
			if (s_prefabCache.TryGetValue(path, out var hit) && !Object.IsNull(hit)) return hit;
			Engine.s_assetMode++;
			try
			{
				var go = s_prefabs.TryGetValue(path, out var make) ? make() : new GameObject(Path.GetFileName(path));
				go.m_asset = true;
				Placeholders.FillTree(go);
				return s_prefabCache[path] = go;
			}
			finally { Engine.s_assetMode--; }
		}
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
	}
}
