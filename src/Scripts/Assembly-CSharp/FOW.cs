/*
 * Draws a fog-of-war mesh over the map and tracks how much fog covers each grid cell. Init scales
 * the object to the map, and CreateMesh builds a (GridSize+1)² vertex grid and fills two per-cell
 * tables: a fixed visual amount, and a gameplay amount that RemoveFOW lowers and FixedUpdate
 * regrows. Each LateUpdate moves the UVs for scrolling and noise. It then sets vertex alpha from
 * the smaller of the two amounts over the four surrounding cells, refreshing a quarter of the
 * columns per frame. GetFOWVisible reads the gameplay table, and the protected settings that
 * CreateMesh reads have to be set before Init.
 */
using UnityEngine;

public class FOW : MonoBehaviour
{
	protected const float RemoveScale = 1.4f;

	private const float GridRandomness = 0.003f;

	private const int NoiseSize = 16;

	private const float NoiseEffect = 0.016f;

	private const float NoiseMagnitude = 3f;

	private const float EnemyDistance = 80f;

	[SerializeField]
	private bool m_debugVisual;

	[SerializeField]
	private bool m_debugGameplay;

	protected int GridSize = 64;

	protected float FOWScale;

	protected float FOWRemoveSpeed;

	protected float FOWRemoveRandomness;

	protected float FOWRegenSpeed;

	protected float NoiseSpeed = 8E-05f;

	protected bool NoiseMove;

	protected Vector2 FOWScrollDirection = Vector2.zero;

	protected bool FOWScroll;

	protected bool HasHole;

	protected int HoleSize = 16;

	protected int HoleFade = 4;

	protected float FOWToAlpha = 1f;

	protected float AlphaRandomess = 1f;

	protected float FOWVisuals = 0.2f;

	protected float FOWGameVisible = 0.8f;

	protected bool FullRegenOnFOWRemove;

	protected bool MeshWaving;

	protected float MeshWaveWavelength;

	protected float MeshWaveAmplitude;

	protected float MeshWaveY;

	protected int m_raycastMask;

	/// <summary>
	/// Per-cell fog built from randomness, the hole and nearby scenery; it is fixed after
	/// CreateMesh and indexed [x, y].
	/// </summary>
	private float[,] m_fowOrigAmount;

	/// <summary>
	/// Per-cell fog that gameplay changes, kept in 0..1; a cell counts as visible when its value is
	/// below FOWGameVisible.
	/// </summary>
	private float[,] m_fowGameplayAmount;

	private float[,] m_noise = new float[16, 16];

	private Vector2 m_fowScroll = Vector2.zero;

	private Mesh m_mesh;

	private MeshFilter m_meshFilter;

	private float m_movement;

	private float m_noiseSizeMultiplier;

	/// <summary>
	/// Set by RemoveFOW when FullRegenOnFOWRemove is on, so the next LateUpdate refreshes every
	/// vertex alpha instead of a quarter.
	/// </summary>
	private bool m_regen;

	public virtual void Init(float fowHeight)
	{
		base.transform.localScale = new Vector3((float)SingletonMono<CameraManager>.Instance.MapWidth / 2f * FOWScale, 1f, (float)SingletonMono<CameraManager>.Instance.MapHeight / 2f * FOWScale);
		m_mesh = new Mesh();
		m_meshFilter = GetComponent<MeshFilter>();
		m_meshFilter.mesh = m_mesh;
		m_fowOrigAmount = new float[GridSize, GridSize];
		m_fowGameplayAmount = new float[GridSize, GridSize];
		m_movement = 0f;
		// 15.99 rather than 16 keeps the integer cell index for a coordinate of exactly 1 at 15,
		// inside the 16-entry noise table.
		m_noiseSizeMultiplier = 15.99f;
		CreateMesh();
	}

	private void CreateMesh()
	{
		Vector3[] array;
		Vector3[] array2;
		Vector2[] array3;
		Color32[] array4;
		int[] array5;
		array = new Vector3[(GridSize + 1) * (GridSize + 1)];
		array2 = new Vector3[(GridSize + 1) * (GridSize + 1)];
		array3 = new Vector2[(GridSize + 1) * (GridSize + 1)];
		array4 = new Color32[(GridSize + 1) * (GridSize + 1)];
		for (int i = 0; i < (GridSize + 1) * (GridSize + 1); i++)
		{
			array2[i] = Vector3.up;
			array4[i] = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
		}
		// Six indices per cell. Cells touching the hole keep their zero entries, which leaves
		// degenerate triangles that draw nothing.
		array5 = new int[GridSize * GridSize * 2 * 3];
		for (int j = 0; j < GridSize; j++)
		{
			for (int k = 0; k < GridSize; k++)
			{
				if (ValidGridPos(k, j) && ValidGridPos(k + 1, j) && ValidGridPos(k, j + 1) && ValidGridPos(k + 1, j + 1))
				{
					// Each cell splits into two triangles, bottom-left/top-right/top-left and
					// bottom-left/bottom-right/top-right, with a row stride of GridSize+1.
					array5[j * (6 * GridSize) + 6 * k] = k + j * (GridSize + 1);
					array5[j * (6 * GridSize) + 6 * k + 1] = k + (j + 1) * (GridSize + 1) + 1;
					array5[j * (6 * GridSize) + 6 * k + 2] = k + (j + 1) * (GridSize + 1);
					array5[j * (6 * GridSize) + 6 * k + 3] = k + j * (GridSize + 1);
					array5[j * (6 * GridSize) + 6 * k + 4] = k + j * (GridSize + 1) + 1;
					array5[j * (6 * GridSize) + 6 * k + 5] = k + (j + 1) * (GridSize + 1) + 1;
				}
			}
		}
		Vector3 zero = Vector3.zero;
		zero.y = 0f;
		for (int l = 0; l <= GridSize; l++)
		{
			for (int m = 0; m <= GridSize; m++)
			{
				if (ValidGridPos(m, l))
				{
					zero.x = (float)m / (float)GridSize;
					zero.z = (float)l / (float)GridSize;
					// The normalized 0..1 position becomes a centred local coordinate within
					// ±FOWScale/2, jittered by up to 0.003.
					zero.x = (zero.x - 0.5f) * FOWScale + Random.Range(-0.003f, 0.003f);
					zero.z = (zero.z - 0.5f) * FOWScale + Random.Range(-0.003f, 0.003f);
					if (MeshWaving)
					{
						// The Perlin height is shifted so it ranges roughly from MeshWaveY to
						// MeshWaveY + MeshWaveAmplitude.
						zero.y = (Mathf.PerlinNoise((float)m / (float)GridSize * MeshWaveWavelength, (float)l / (float)GridSize * MeshWaveWavelength) - 0.5f) * MeshWaveAmplitude + MeshWaveAmplitude / 2f + MeshWaveY;
					}
					array[l * (GridSize + 1) + m] = zero;
				}
				// Vertex rows and columns run to GridSize, but the amount tables have only
				// GridSize entries, so the last row and column set only a position.
				if (l == GridSize || m == GridSize)
				{
					continue;
				}
				float num = Random.Range(AlphaRandomess, 1f);
				if (HasHole)
				{
					// Example with GridSize 64, HoleSize 16 and HoleFade 4: right of centre the
					// fog is 0 up to x = 42 and reaches 1 at 46; left of centre it is 1 up to 18
					// and 0 from 22. Taking the max of both axes leaves full fog wherever either
					// axis is far from the hole.
					float num2 = ((m >= GridSize / 2) ? Mathf.Clamp01((float)(m - (GridSize / 2 + HoleSize / 2 + 2)) / (float)HoleFade) : (1f - Mathf.Clamp01((float)(m - (GridSize / 2 - HoleSize / 2 - HoleFade - 2)) / (float)HoleFade)));
					float num3 = ((l >= GridSize / 2) ? Mathf.Clamp01((float)(l - (GridSize / 2 + HoleSize / 2 + 2)) / (float)HoleFade) : (1f - Mathf.Clamp01((float)(l - (GridSize / 2 - HoleSize / 2 - HoleFade - 2)) / (float)HoleFade)));
					num *= Mathf.Max(num2, num3);
				}
				// Scenery dims the visual fog. With FOWVisuals 0.2, full blocking multiplies by
				// 0.2 and half blocking by 0.6.
				num *= 1f - (1f - FOWVisuals) * GetFogBlocking(m, l);
				m_fowOrigAmount[m, l] = num;
				if (this is CombatFOW)
				{
					if (!HasHole)
					{
						Vector3 pos = Extensions.x0z(base.transform.TransformPoint(zero));
						CombatUnit combatUnit = ((CombatFOW)this).ClosestUnit(pos);
						if (combatUnit != null)
						{
							float magnitude = Extensions.XZDistance(pos, combatUnit.transform.position);
							// Combat fog starts thin near units. A vertex at half a unit's
							// AttackRange gets 0.5 × 1.4 = 0.7, and from 1/1.4 of the range
							// outward it is full.
							m_fowGameplayAmount[m, l] = Mathf.Clamp01(magnitude / (float)combatUnit.AttackRange * 1.4f);
						}
						else
						{
							m_fowGameplayAmount[m, l] = 1f;
						}
					}
					else
					{
						m_fowGameplayAmount[m, l] = 0f;
					}
				}
				else
				{
					m_fowGameplayAmount[m, l] = 1f;
				}
			}
		}
		// The amount tables must be filled before UpdateFOW computes alpha; force = true fills
		// every vertex instead of a quarter.
		RegenerateFog();
		UpdateNoise();
		UpdateFOW(ref array3, ref array4, true);
		m_mesh.vertices = array;
		m_mesh.normals = array2;
		m_mesh.uv = array3;
		m_mesh.colors32 = array4;
		m_mesh.triangles = array5;
	}

	private float GetFogBlocking(float x, float y)
	{
		Vector2 pos = default(Vector2);
		pos.x = x;
		pos.y = y;
		Vector3 worldPosition = GetWorldPosition(pos);
		worldPosition.y = base.transform.position.y;
		// Two overlap tests at fog height. Any collider within FOWScale gives full blocking; any
		// within twice FOWScale of a point FOWScale higher gives half.
		if (Physics.CheckSphere(worldPosition, FOWScale, m_raycastMask))
		{
			return 1f;
		}
		if (Physics.CheckSphere(worldPosition + new Vector3(0f, FOWScale, 0f), FOWScale * 2f, m_raycastMask))
		{
			return 0.5f;
		}
		return 0f;
	}

	protected void FixedUpdate()
	{
		RegenerateFog();
	}

	private void RegenerateFog()
	{
		// Adds FOWRegenSpeed per physics step, capped at 1, and is skipped when HasHole is set. At
		// 0.01 per step, an emptied cell refills after 100 steps.
		if (FOWRegenSpeed > 0f && !HasHole)
		{
			for (int i = 0; i < GridSize; i++)
			{
				for (int j = 0; j < GridSize; j++)
				{
					m_fowGameplayAmount[j, i] = Mathf.Min(1f, m_fowGameplayAmount[j, i] + FOWRegenSpeed);
				}
			}
		}
	}

	protected void LateUpdate()
	{
		if (FOWScroll)
		{
			// Uses unscaled time, so scrolling continues while the time scale is reduced or zero.
			m_fowScroll += FOWScrollDirection * Time.unscaledDeltaTime;
		}
		UpdateNoise();
		Vector2[] array = m_mesh.uv;
		Color32[] array2 = m_mesh.colors32;
		// m_regen is consumed here: one full refresh after RemoveFOW, then back to staggered
		// updates.
		UpdateFOW(ref array, ref array2, m_regen);
		m_regen = false;
		m_mesh.uv = array;
		m_mesh.colors32 = array2;
	}

	private void UpdateNoise()
	{
		if (NoiseMove)
		{
			m_movement += Time.unscaledTime * NoiseSpeed;
			for (int i = 0; i < 16; i++)
			{
				for (int j = 0; j < 16; j++)
				{
					// The table samples a 3-unit span of Perlin noise, scaled by 0.016 into small
					// UV offsets.
					m_noise[j, i] = Mathf.PerlinNoise((float)j / 16f * 3f + m_movement, (float)i / 16f * 3f + m_movement) * 0.016f;
				}
			}
		}
	}

	private void UpdateFOW(ref Vector2[] uvs, ref Color32[] colors, bool force = false)
	{
		Vector2 zero = Vector2.zero;
		int num = 0;
		float num2 = 1f / (float)GridSize;
		// frameCount & 3 picks one of four column phases. Column j refreshes its alpha only when j
		// & 3 matches, so each vertex updates every fourth frame unless force is set.
		int num4 = UnityEngine.Time.frameCount & 3;
		for (int i = 0; i <= GridSize; i++)
		{
			float num5 = (float)i * num2;
			num = i * (GridSize + 1);
			for (int j = 0; j <= GridSize; j++)
			{
				if (ValidGridPos(j, i))
				{
					float num6 = (float)j * num2;
					if (NoiseMove)
					{
						zero.x = num6 + GetNoise(num6, num5);
						zero.y = num5 + GetNoise(num5, num6);
					}
					else
					{
						zero.x = num6;
						zero.y = num5;
					}
					uvs[num] = zero + m_fowScroll;
					if ((j & 3) == num4 || force)
					{
						float num7 = 0f;
						for (int k = 0; k < 4; k++)
						{
							// The two bits of k select cells (j,i), (j-1,i), (j,i-1) and
							// (j-1,i-1). Index -1 maps to 0 and GridSize maps to GridSize-1, so
							// border vertices reuse the edge cells.
							int num8 = j - (k & 1);
							int num9 = i - (k >> 1);
							num8 = ((num8 != GridSize) ? ((num8 != -1) ? num8 : 0) : (num8 - 1));
							num9 = ((num9 != GridSize) ? ((num9 != -1) ? num9 : 0) : (num9 - 1));
							num7 += Mathf.Min(m_fowOrigAmount[num8, num9], m_fowGameplayAmount[num8, num9]);
						}
						// With amounts in 0..1, four full neighbours give 4 × 64 = 256, clamped to
						// 255 when FOWToAlpha is 1. Two fully clear neighbours give 128.
						colors[num].a = (byte)Mathf.Min(255f, num7 * 64f * FOWToAlpha);
					}
				}
				num++;
			}
		}
	}

	private float GetNoise(float x, float y)
	{
		// Bilinear blend of four table entries by the fractional parts, with the +1 neighbour
		// wrapping at 16.
		x *= m_noiseSizeMultiplier;
		y *= m_noiseSizeMultiplier;
		int num = (int)x;
		int num2 = (int)y;
		int num3 = (num + 1) % 16;
		int num4 = (num2 + 1) % 16;
		x -= (float)num;
		y -= (float)num2;
		return (m_noise[num, num2] * x + m_noise[num3, num2] * (1f - x)) * y + (m_noise[num, num4] * x + m_noise[num3, num4] * (1f - x)) * (1f - y);
	}

	public void RemoveFOW(Vector3 removePos, float removeRange, bool raycast, bool linear)
	{
		// Nothing is removed while HasHole is set or when there is no main camera.
		if (HasHole || Camera.main == null)
		{
			return;
		}
		if (raycast && SingletonMono<CombatTerrainRaycast>.Created)
		{
			// Shifts the point toward negative Z by 0.3 per unit the fog sits above the terrain.
			// For example, fog 10 units up gives a 3-unit shift.
			float height = SingletonMono<CombatTerrainRaycast>.Instance.GetHeight(removePos);
			float num = base.transform.position.y - height;
			removePos += new Vector3(0f, 0f, -0.3f) * num;
		}
		Vector2 gridPosition = GetGridPosition(removePos);
		Vector2 gridPosition2 = GetGridPosition(removePos + new Vector3(0f - removeRange, 0f, 0f));
		Vector2 gridPosition3 = GetGridPosition(removePos + new Vector3(removeRange, 0f, 0f));
		Vector2 gridPosition4 = GetGridPosition(removePos + new Vector3(0f, 0f, 0f - removeRange));
		Vector2 gridPosition5 = GetGridPosition(removePos + new Vector3(0f, 0f, removeRange));
		// Half-extents of the ellipse in cells. When one side is clamped at the grid edge, the
		// larger side is used.
		float num2 = Mathf.Max(gridPosition.x - gridPosition2.x, gridPosition3.x - gridPosition.x);
		float num3 = Mathf.Max(gridPosition.y - gridPosition4.y, gridPosition5.y - gridPosition.y);
		Vector2 vector = new Vector2(0f, 0f);
		for (int i = (int)gridPosition4.y; i <= (int)gridPosition5.y; i++)
		{
			for (int j = (int)gridPosition2.x; j <= (int)gridPosition3.x; j++)
			{
				vector.x = Mathf.Abs((float)j + 0.5f - gridPosition.x) / num2;
				vector.y = Mathf.Abs((float)i + 0.5f - gridPosition.y) / num3;
				float num4 = Mathf.Sqrt(vector.x * vector.x + vector.y * vector.y);
				// num4 is the normalized elliptical distance. Only cells inside the ellipse
				// change, and those nearest the centre change most.
				if (num4 < 1f)
				{
					// Removal is FOWRemoveSpeed times a random factor between 1 -
					// FOWRemoveRandomness and 1, fading to zero at the rim.
					float removeAmount = FOWRemoveSpeed * (FOWRemoveRandomness * Random.value + 1f - FOWRemoveRandomness) * (1f - num4);
					float num5;
					if (linear)
					{
						// Linear mode sets a floor of num4 × FOWGameVisible. With FOWGameVisible
						// 0.8, a cell halfway out is not lowered below 0.4 by this call.
						num5 = Mathf.Max(num4 * FOWGameVisible, m_fowGameplayAmount[j, i] - removeAmount);
					}
					else
					{
						num5 = Mathf.Max(0f, m_fowGameplayAmount[j, i] - removeAmount);
					}
					// The Min ensures a cell's fog is never raised, even when it was already below
					// the floor.
					m_fowGameplayAmount[j, i] = Mathf.Min(m_fowGameplayAmount[j, i], num5);
				}
			}
		}
		m_regen = FullRegenOnFOWRemove;
	}

	private Vector2 GetGridPosition(Vector3 pos)
	{
		pos = base.transform.InverseTransformPoint(pos);
		Vector2 result = default(Vector2);
		// Local x = 0 maps to GridSize/2 and local ±FOWScale/2 to the edges. Results clamp to
		// 0..GridSize-1, so points off the map read edge cells.
		result.x = (pos.x / FOWScale + 0.5f) * (float)GridSize;
		result.y = (pos.z / FOWScale + 0.5f) * (float)GridSize;
		if (result.x < 0f)
		{
			result.x = 0f;
		}
		if (result.y < 0f)
		{
			result.y = 0f;
		}
		if (result.x > (float)(GridSize - 1))
		{
			result.x = GridSize - 1;
		}
		if (result.y > (float)(GridSize - 1))
		{
			result.y = GridSize - 1;
		}
		return result;
	}

	private Vector3 GetWorldPosition(Vector2 pos)
	{
		Vector3 vector = default(Vector3);
		// The reverse of GetGridPosition without clamping: grid indices become a world point on
		// the fog plane.
		vector.x = (pos.x / (float)GridSize - 0.5f) * FOWScale;
		vector.z = (pos.y / (float)GridSize - 0.5f) * FOWScale;
		vector.y = 0f;
		return base.transform.TransformPoint(vector);
	}

	public bool GetFOWVisible(Vector3 position)
	{
		Vector2 gridPosition = GetGridPosition(position);
		// Cells inside the hole always report visible.
		if (!ValidGridPos((int)gridPosition.x, (int)gridPosition.y))
		{
			return true;
		}
		return m_fowGameplayAmount[(int)gridPosition.x, (int)gridPosition.y] < FOWGameVisible;
	}

	private bool ValidGridPos(int x, int y)
	{
		if (HasHole)
		{
			// Hole cells run from GridSize/2 - HoleSize/2 through GridSize/2 + HoleSize/2 on both
			// axes, which is 24..40 for 64 and 16.
			int num = GridSize / 2 - HoleSize / 2;
			int num2 = GridSize / 2 + HoleSize / 2;
			return x < num || x > num2 || y < num || y > num2;
		}
		return true;
	}
}
