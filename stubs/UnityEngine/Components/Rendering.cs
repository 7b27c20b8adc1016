// Stand-in for Unity's renderers, materials, shaders and meshes: they keep what is set on them and draw nothing.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        Material[] m_shared;
        // Who holds its own material copies: a clone made by Instantiate does not until it reads material.
        Renderer m_instancedBy;
        bool m_instanced { get => ReferenceEquals(m_instancedBy, this); set => m_instancedBy = value ? this : null; }
        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        // A renderer of a blank scene holds one blank material, as art stands in blank.
        public Material[] sharedMaterials
        {
            get { if (m_shared == null) m_shared = new[] { new Material { name = "Default-Material" } }; return (Material[])m_shared.Clone(); }
            set { m_shared = value == null ? new Material[0] : (Material[])value.Clone(); m_instanced = false; }
        }
        public Material sharedMaterial
        {
            get { var m = sharedMaterials; return m.Length > 0 ? m[0] : null; }
            set { var m = sharedMaterials; if (m.Length == 0) m = new Material[1]; m[0] = value; m_shared = m; m_instanced = false; }
        }
        // The first read of material/materials gives this renderer its own copies, as Unity does.
        public Material[] materials
        {
            get
            {
                var m = sharedMaterials;
                if (!m_instanced) { for (int i = 0; i < m.Length; i++) if (m[i] != null) m[i] = m[i].Instance(); m_shared = m; m_instanced = true; }
                return (Material[])m_shared.Clone();
            }
            set { sharedMaterials = value; m_instanced = true; }
        }
        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; m_instanced = true; }
        }
        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
                return Mesh.TransformBounds(local, transform);
            }
        }
    }

    public partial class MeshRenderer : Renderer { }
    public partial class SkinnedMeshRenderer : Renderer { }
    public partial class SpriteRenderer : Renderer { }
    public partial class LineRenderer : Renderer { }
    public partial class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_byName = new Dictionary<string, Shader>();
        // Shaders ship with the game, so a name always finds one (the same one each time); it draws nothing.
        public static Shader Find(string name)
        {
            if (!s_byName.TryGetValue(name, out var s) || s == null) s_byName[name] = s = new Shader { name = name };
            return s;
        }
        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        public int renderQueue { get; set; } = 2000;
    }

    public partial class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        Shader m_shader;
        int m_renderQueue = -1;

        public Material() { }
        public Material(Shader shader) { m_shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            if (source == null) return;
            foreach (var kv in source.m_props) m_props[kv.Key] = kv.Value;
            m_shader = source.m_shader; m_renderQueue = source.m_renderQueue; name = source.name;
        }

        internal Material Instance()
        {
            var m = new Material(this);
            m.name = (name ?? "") + " (Instance)";
            return m;
        }
        public Shader shader { get => m_shader; set => m_shader = value; }
        public int renderQueue { get => m_renderQueue >= 0 ? m_renderQueue : m_shader != null ? m_shader.renderQueue : 2000; set => m_renderQueue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        T Get<T>(string n, T dflt) => m_props.TryGetValue(n, out var v) && v is T t ? t : dflt;
        public bool HasProperty(string n) => m_props.ContainsKey(n);
        public void SetColor(string n, Color c) { m_props[n] = c; }
        public Color GetColor(string n) => Get(n, Color.white);
        public void SetFloat(string n, float f) { m_props[n] = f; }
        public float GetFloat(string n) => Get(n, 0f);
        public void SetInt(string n, int i) { SetFloat(n, i); }
        public int GetInt(string n) => (int)GetFloat(n);
        public void SetTexture(string n, Texture t) { m_props[n] = t; }
        public Texture GetTexture(string n) => Get<Texture>(n, null);
    }

    public partial class MeshFilter : Component
    {
        Mesh m_mesh;
        MeshFilter m_ownedBy;
        bool m_own { get => ReferenceEquals(m_ownedBy, this); set => m_ownedBy = value ? this : null; }
        public Mesh sharedMesh { get => m_mesh; set { m_mesh = value; m_own = false; } }
        // Reading mesh gives this filter its own copy of the shared mesh (a new empty one if there is none).
        public Mesh mesh
        {
            get { if (!m_own || m_mesh == null) { m_mesh = m_mesh == null ? new Mesh() : m_mesh.Copy(); m_own = true; } return m_mesh; }
            set { m_mesh = value; m_own = true; }
        }
    }

    public partial class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0], m_normals = new Vector3[0];
        Vector2[] m_uv = new Vector2[0];
        Color32[] m_colors = new Color32[0];
        int[] m_triangles = new int[0];
        Bounds m_bounds;

        static T[] Cp<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        internal Mesh Copy()
        {
            var m = new Mesh { name = name + " Instance" };
            m.m_vertices = Cp(m_vertices); m.m_normals = Cp(m_normals); m.m_uv = Cp(m_uv);
            m.m_colors = Cp(m_colors); m.m_triangles = Cp(m_triangles); m.m_bounds = m_bounds;
            return m;
        }
        // Getters hand out copies, as Unity's do; setting vertices recomputes bounds.
        public Vector3[] vertices { get => Cp(m_vertices); set { m_vertices = Cp(value); RecalculateBounds(); } }
        public Vector3[] normals { get => Cp(m_normals); set => m_normals = Cp(value); }
        public Vector2[] uv { get => Cp(m_uv); set => m_uv = Cp(value); }
        public Color32[] colors32 { get => Cp(m_colors); set => m_colors = Cp(value); }
        public int[] triangles { get => Cp(m_triangles); set => m_triangles = Cp(value); }
        public Bounds bounds { get => m_bounds; set => m_bounds = value; }
        public void Clear()
        {
            m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_uv = new Vector2[0];
            m_colors = new Color32[0]; m_triangles = new int[0]; m_bounds = default;
        }
        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { m_bounds = default; return; }
            Vector3 min = m_vertices[0], max = m_vertices[0];
            foreach (var v in m_vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_bounds = new Bounds((min + max) * 0.5f, max - min);
        }
        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
                var f = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_normals = n;
        }

        internal static Bounds TransformBounds(Bounds b, Transform t)
        {
            var r = new Bounds(t.TransformPoint(b.center), Vector3.zero);
            var e = b.extents;
            for (int i = 0; i < 8; i++)
                r.Encapsulate(t.TransformPoint(b.center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
            return r;
        }
    }
}
