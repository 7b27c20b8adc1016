// Not a Unity API: the host registers a non-GameObject asset (a material, a texture) that Resources.Load(path) then returns.
namespace UnityEngine
{
	public static partial class EngineHost
	{
		public static void RegisterAsset(string path, Object asset) => Resources.RegisterAsset(path, asset);
	}

	public partial class Resources
	{
		internal static void RegisterAsset(string path, Object asset) { asset.name = System.IO.Path.GetFileName(path); s_loaded[(path.Trim('/').ToLowerInvariant(), typeof(Object))] = asset; }
	}
}
