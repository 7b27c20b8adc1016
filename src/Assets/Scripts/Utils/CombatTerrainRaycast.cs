/*
 * Caches terrain height over the camera's map rectangle so height queries avoid raycasts, and
 * reads a cost texture for terrain cost and friction. Init must run before GetHeight or
 * GetMIPAverageHeight. It raycasts a 257 by 257 grid onto the terrain layer, quantizes heights to
 * bytes between the lowest and highest hit, sets GetHeight's scale factors and builds a 32 by 32
 * grid of averaged heights. GetHeight interpolates the byte grid bilinearly and
 * GetMIPAverageHeight averages a window of the coarse grid. The cost methods raycast on every call
 * and read channels of the texture given to SetCostTexture.
 */
using UnityEngine;

public class CombatTerrainRaycast : SingletonMono<CombatTerrainRaycast>
{
    private const int CacheSize = 256;
    private const int MIPCacheSize = 32; // must be power of 2
    private const int MIPArea = 3;  // 3 => 7x7 Area, must be at least 3 so we include all cache area
    private Texture2D m_costTexture = null;

    [SerializeField]
    private bool m_debugHeight = false;
    [SerializeField]
    private bool m_debugCost = false;
    [SerializeField]
    private bool m_debugFriction = false;

    /// <summary>
    /// One byte per sample, indexed [x step, z step]; a height decodes as byte * m_byteToFloat +
    /// m_lowPoint.
    /// </summary>
    private byte[,] m_cache = new byte[CacheSize + 1, CacheSize + 1];

    private float[,] m_mipCache;
    private int terrainLayer;

    /// <summary>
    /// Multipliers and a clamp limit that map a world offset to cache coordinates, set by
    /// GetHeightSetup.
    /// </summary>
    private float m_optCacheSizePlus1x;
    private float m_optCacheSizePlus1z;
    private float m_optCacheSizeMinus1;
    private float m_lowPoint;
    private float m_highPoint;
    private float m_floatToByte;
    private float m_byteToFloat;

    /// <summary>
    /// While off, every hit reports a green cost of 1.
    /// </summary>
    public static TweakableBool sm_enableTerrainCost = new TweakableBool("Combat.Enable Terrain Cost",false);
    public bool HasCostTexture
    {
        get
        {
            return (m_costTexture == null) ? false : true;
        }
    }

    /// <returns>The max Height in the Map</returns>
    public float MapHighPoint
    {
        get
        {
            return m_highPoint;
        }
    }

    public void Init()
    {
        terrainLayer = LayerMask.NameToLayer(UIPaths.LayerTerrain);
        DebugUtils.Assert(Utilities.FindGameObjectsWithLayer(terrainLayer) != null, "the base terrain mesh object should be in the 'Terrain' layer.");

        // Clamp wrap makes positions past the map edge read edge texels instead of wrapping
        // around.
        if (Application.isPlaying && m_costTexture != null)
        {
            DebugUtils.Assert(m_costTexture.wrapMode == TextureWrapMode.Clamp, "the terrain cost texture must have wrapmode==clamp.");
        }

        if (!SingletonMono<CameraManager>.Created) return; // can happen in Terrain TEST scene

        float startX = SingletonMono<CameraManager>.Instance.MapStartX;
        float startY = SingletonMono<CameraManager>.Instance.MapStartZ;
        float W = SingletonMono<CameraManager>.Instance.MapWidth;
        float H = SingletonMono<CameraManager>.Instance.MapHeight;

        // Starting at the opposite extremes lets the first hit set both bounds.
        m_lowPoint = float.MaxValue;
        m_highPoint = float.MinValue;

        //Pass 0 -> Find Lowest and Heighest Points
        //Pass 1 -> Write points to cache
        for (int pass = 0; pass < 2; pass++)
        {
            for (int i = 0; i <= CacheSize; i++)
            {
                for (int j = 0; j <= CacheSize; j++)
                {
                    float x = MathUtils.LerpTo(-0.0001f, CacheSize + 0.0001f, i, startX, W);
                    float y = MathUtils.LerpTo(-0.0001f, CacheSize + 0.0001f, j, startY, H);

                    Vector3 origin = new Vector3(x, 100, y);
                    Ray ray = new Ray(origin, Vector3.down);

                    RaycastHit hitInfo;

                    // The ray starts at height 100 and reaches 200 units down, hitting only the
                    // terrain layer.
                    Physics.Raycast(ray, out hitInfo, 200, 1 << terrainLayer);
                    if (pass == 1)
                    {
                        // Quantizes into 0 to 255. Example: with a lowest hit of 0 and a highest
                        // of 51, there are 5 steps per unit, so 10.3 stores as 51 and decodes as
                        // 10.2.
                        m_cache[i, j] = (byte)((hitInfo.point.y - m_lowPoint) * m_floatToByte);
                    }
                    else
                    {
                        if (hitInfo.point.y < m_lowPoint)
                        {
                            m_lowPoint = hitInfo.point.y;
                        }
                        if (hitInfo.point.y > m_highPoint)
                        {
                            m_highPoint = hitInfo.point.y;
                        }
                    }
                }
            }

            if (pass == 0)
            {
                float diff = m_highPoint - m_lowPoint;
                // Spreads 255 steps over the measured height range.
                m_floatToByte = (1/diff)*byte.MaxValue;
                m_byteToFloat = (1 / m_floatToByte);
            }
        }
        GetHeightSetup();

        CreateMIPCache();
    }

    protected void GetHeightSetup()
    {
        // 257 divided by the map extent turns a world offset into cache steps.
        m_optCacheSizePlus1x = (CacheSize + 1)/SingletonMono<CameraManager>.Instance.MapWidth;
        m_optCacheSizePlus1z = (CacheSize + 1)/SingletonMono<CameraManager>.Instance.MapHeight;
        // Upper clamp that keeps the +1 neighbour in GetHeight within index 256.
        m_optCacheSizeMinus1 = (CacheSize - 1);
    }

    public float GetHeight(Vector3 pos)
    {
        float x = (pos.x - SingletonMono<CameraManager>.Instance.MapStartX) * m_optCacheSizePlus1x;
        float z = (pos.z - SingletonMono<CameraManager>.Instance.MapStartZ) * m_optCacheSizePlus1z;

        x = x < 0 ? 0 : (x > m_optCacheSizeMinus1) ? m_optCacheSizeMinus1 : x;
        z = z < 0 ? 0 : (z > m_optCacheSizeMinus1) ? m_optCacheSizeMinus1 : z;

        // The fractional parts are the blend weights: an x of 10.25 mixes columns 10 and 11 at
        // 0.75 and 0.25.
        float bilinearX = x - (int)x;
        float bilinearZ = z - (int)z;

        float oneMinusX = 1 - bilinearX;
        float cache = ((m_cache[(int)x, (int)z] * oneMinusX +
                       m_cache[(int)x+1, (int)z] *bilinearX) * (1 - bilinearZ) +
                      (m_cache[(int)x, (int)z + 1] * oneMinusX +
                       m_cache[(int)x + 1, (int)z + 1] * bilinearX) * bilinearZ)* m_byteToFloat + m_lowPoint;
        return cache;
    }

    /// <summary>
    /// Raycasts straight down, with no length limit, from 100 above pos; a hit counts only when a
    /// cost texture is set. The texture UV is pos normalized over the map rectangle. On a miss, it
    /// returns false with black.
    /// </summary>
    public bool GetTerrainCostColor(Vector3 pos, out Color color)
    {
        pos.y += 100;

        RaycastHit hitInfo;

        if (
            m_costTexture != null &&
            Physics.Raycast(pos, -Vector3.up, out hitInfo, Mathf.Infinity, 1 << terrainLayer)
            )
        {
            float x = (pos.x - SingletonMono<CameraManager>.Instance.MapStartX) / SingletonMono<CameraManager>.Instance.MapWidth;
            float z = (pos.z - SingletonMono<CameraManager>.Instance.MapStartZ) / SingletonMono<CameraManager>.Instance.MapHeight;

            color = m_costTexture.GetPixelBilinear(x, z);

            if (!sm_enableTerrainCost.Value)
            {
                // Forces a neutral cost while the tweak is off.
                color.g = 1;
            }

            return true;
        }
        else
        {
            color = Color.black;
            return false;
        }
    }

    public float GetTerrainCost(Vector3 pos)
    {
        Color color;
        if (GetTerrainCostColor(pos, out color))
        {
            // Red above 0.7 returns float.MinValue, the same value as a miss; otherwise green is
            // the cost.
            return color.r > 0.7f ? float.MinValue : color.g;
        }
        else
        {
            return float.MinValue;
        }
    }

    public void GetTerrainCostAndFriction(Vector3 pos, out float cost, out float friction)
    {
        Color color;
        if (GetTerrainCostColor(pos, out color))
        {
            cost = color.r > 0.7f ? float.MinValue : color.g;
            // Blue is inverted into friction, so blue 0 gives 1 and blue 1 gives 0; a miss reports
            // friction 1.
            friction = 1 - color.b;
        }
        else
        {
            cost = float.MinValue;
            friction = 1;
        }
    }

    public void SetCostTexture(UnityEngine.Texture tex)
    {
        // An explicit cast, so a texture that isn't a Texture2D throws here.
        m_costTexture = (Texture2D)tex;
    }

    /// <summary>
    /// Halves 256 to 128, 64 and 32, with each cell averaging a 2 by 2 block. The first level
    /// decodes the byte cache and leaves out its last row and column. The loop ends only when size
    /// lands exactly on 32, which is why the sizes must be powers of two.
    /// </summary>
    private void CreateMIPCache()
    {
        bool isZero = true;
        int size = CacheSize; //should be CacheSize+1, but its not particularly important.
        DebugUtils.Assert(true, "not supported");

        float ave;
        float[,] newCache = null;
        float[,] prevCache = null;

        while (size != MIPCacheSize)
        {
            size = size / 2;
            // The 64 level reuses the 128 array in place: in row-major order, writing cell [i, j]
            // never overwrites a cell still to be read, since reads come from [2i..2i+1,
            // 2j..2j+1]. The final 32 level gets its own array.
            if (isZero || size == MIPCacheSize)
            {
                newCache = new float[size, size];
            }

            for (int i = 0; i < size; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    if (isZero)
                    {
                        ave = m_cache[i * 2 + 0, j * 2 + 0] * m_byteToFloat + m_lowPoint;
                        ave += m_cache[i * 2 + 1, j * 2 + 0] * m_byteToFloat + m_lowPoint;
                        ave += m_cache[i * 2 + 0, j * 2 + 1] * m_byteToFloat + m_lowPoint;
                        ave += m_cache[i * 2 + 1, j * 2 + 1] * m_byteToFloat + m_lowPoint;
                    }
                    else
                    {
                        ave = prevCache[i * 2 + 0, j * 2 + 0];
                        ave += prevCache[i * 2 + 1, j * 2 + 0];
                        ave += prevCache[i * 2 + 0, j * 2 + 1];
                        ave += prevCache[i * 2 + 1, j * 2 + 1];
                    }

                    newCache[i, j] = ave * 0.25f;
                }
            }

            prevCache = newCache;

            isZero = false;
        }

        m_mipCache = newCache;
    }

    public float GetMIPAverageHeight(Vector3 pos)
    {
        // Maps pos to one of 32 cells on each axis, clamped to the grid.
        int x = (int)((pos.x - SingletonMono<CameraManager>.Instance.MapStartX) * MIPCacheSize / SingletonMono<CameraManager>.Instance.MapWidth);
        int z = (int)((pos.z - SingletonMono<CameraManager>.Instance.MapStartZ) * MIPCacheSize / SingletonMono<CameraManager>.Instance.MapHeight);

        x = Mathf.Clamp(x, 0, MIPCacheSize - 1);
        z = Mathf.Clamp(z, 0, MIPCacheSize - 1);

        float avg = 0;
        float count = 0;

        // Averages a 7 by 7 window clipped at the grid edges, so cell (0, 0) averages 16 cells;
        // the count is never zero because the clamped centre cell is always inside.
        for (int i = z - MIPArea; i <= z + MIPArea; i++)
            if (i >= 0 && i < MIPCacheSize)
                for (int j = x - MIPArea; j <= x + MIPArea; j++)
                    if (j >= 0 && j < MIPCacheSize)
                    {
                        // Indexed [x, z], like m_cache.
                        avg = avg + m_mipCache[j, i];
                        count = count + 1;
                    }

        return avg / count;
    }

    /// <summary>
    /// An uncached raycast from height 100 down 200 units that needs no Init and returns 0 on a
    /// miss.
    /// </summary>
    public static float GetRaycastedHeight(Vector3 pos)
    {
        pos.y = 100;
        RaycastHit hitInfo;
        if (Physics.Raycast(new Ray(pos, Vector3.down), out hitInfo, 200, 1 << LayerMask.NameToLayer(UIPaths.LayerTerrain)))
            return hitInfo.point.y;
        else
            return 0;
    }
}
