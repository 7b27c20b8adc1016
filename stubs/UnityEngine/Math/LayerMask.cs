// Stand-in for UnityEngine.LayerMask: a bit mask of layers, with the project's layer names at fixed indices.
namespace UnityEngine
{
	public partial struct LayerMask
	{
		// 0..5 are the engine's built-in layers; 8.. are the names the game's code asks for (UIPaths.Layer*)
		static readonly string[] s_names =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Terrain", "Vehicle", "VehCollider", "BreakableStructure", "TerrainStructure", "TerrainEdge", "TerrainDecoration", "Bunker",
			"CombatArea", "MapCollider", "BulletReflector", "Mines", "Ammo", "AmmoVehCollide", "AltRender", "Camp",
			"", "", "", "", "", "", "", ""
		};

		int m_mask;

		public int value { get => m_mask; set => m_mask = value; }
		public static implicit operator int(LayerMask m) => m.m_mask;
		public static implicit operator LayerMask(int i) => new LayerMask { m_mask = i };

		public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_names[layer] : "";
		public static int NameToLayer(string name)
		{
			if (string.IsNullOrEmpty(name)) return -1;
			return System.Array.IndexOf(s_names, name);
		}
		public static int GetMask(params string[] names)
		{
			int m = 0;
			foreach (string n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
			return m;
		}
	}
}
