// Stand-in for Unity's textures, render textures and sprites: they keep their size and pixel data; nothing is drawn into them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, Default = 7 }

    public partial class Texture : Object
    {
        protected int m_width, m_height;
        public int width => m_width;
        public int height => m_height;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public partial class Texture2D : Texture
    {
        Color[] m_pixels = new Color[0];

        public Texture2D() { }
        // New pixels are clear.
        public Texture2D(int width, int height)
        {
            m_width = Math.Max(0, width); m_height = Math.Max(0, height);
            m_pixels = new Color[m_width * m_height];
        }

        int Wrap(int i, int n)
        {
            if (wrapMode == TextureWrapMode.Clamp) return Math.Clamp(i, 0, n - 1);
            i %= n;
            return i < 0 ? i + n : i;
        }
        public Color GetPixel(int x, int y) => m_pixels.Length == 0 ? Color.clear : m_pixels[Wrap(y, m_height) * m_width + Wrap(x, m_width)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = c; }
        public void SetPixels(Color[] colors) { Array.Copy(colors, m_pixels, Math.Min(colors.Length, m_pixels.Length)); }
        // Bilinear sample at normalized (u, v), pixel centres at half-texel offsets.
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_pixels.Length == 0) return Color.clear;
            float x = u * m_width - 0.5f, y = v * m_height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            var a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            var b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }
        // Copies from the active render texture, which nothing has drawn into: the area reads as clear.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.clear);
        }
        public void Apply() { }
    }

    public partial class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
        int m_depth;
        bool m_created;
        RenderTextureFormat m_format;
        public static RenderTexture active { get; set; }

        public RenderTexture() { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            m_width = width; m_height = height; m_depth = depth; m_format = format;
        }

        // Released temporaries are handed out again when a request matches them.
        public static RenderTexture GetTemporary(int width, int height, int depth = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            var rt = s_pool.Find(r => r != null && r.m_width == width && r.m_height == height && r.m_depth == depth && r.m_format == format);
            if (rt == null) return new RenderTexture(width, height, depth, format);
            s_pool.Remove(rt);
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture rt) { if (rt != null && !s_pool.Contains(rt)) s_pool.Add(rt); }
        public bool Create() => m_created = true;
        public bool IsCreated() => m_created;
        public void DiscardContents() { }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
    }
}
