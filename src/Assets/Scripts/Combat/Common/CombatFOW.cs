/*
 * Configures a combat fog-of-war layer and clears it around units. Init sets the raycast mask and
 * fixed fog tuning, applies the optional hole variant on top, and then calls the base Init;
 * RemoveFOW picks a clearing radius by unit side.
 */
using UnityEngine;

public class CombatFOW : FOW
{
	[SerializeField] private Material m_hasHoleMaterial;


	private void Awake()
	{
		DebugUtils.Assert(m_hasHoleMaterial != null, "m_hasHoleMaterial");
	}


	public void Init(float fowHeight, bool hasHole)
	{
		// The mask sets one bit each for the terrain, terrain-structure and breakable-structure
		// layers, so a raycast against it can hit any of the three.
		m_raycastMask = ( 1 << LayerMask.NameToLayer(UIPaths.LayerTerrain)
			| 1 << LayerMask.NameToLayer(UIPaths.LayerTerrainStructure)
			| 1 << LayerMask.NameToLayer(UIPaths.LayerBreakableStructure) );

		// these are all copied from the FOW prefab
		FOWScale = 1.8f;
		FOWRemoveSpeed = 0.15f;
		FOWRemoveRandomness = 0.6f;
		FOWRegenSpeed = 0.002f;
		AlphaRandomess = 0.8f;
		NoiseMove = false;
		FOWScroll = true;
		FOWScrollDirection = new Vector2(-0.002f, 0.002f);
		FOWToAlpha = 1f;

		HasHole = hasHole;
		// The hole variant overwrites AlphaRandomess and also sets grid, material and height, so
		// it must stay after the shared assignments.
		if ( hasHole )
		{
			GridSize = 24;
			HoleSize = 10;
			HoleFade = 1;
			AlphaRandomess = 0.9f;
			GetComponent<Renderer>().material = m_hasHoleMaterial;
			transform.SetY(30);
		}

		// base.Init runs last so it sees every value set above.
		base.Init(fowHeight);
	}

	/// <summary>
	/// Scans friendly units by XZ distance and returns null for an empty list; the strict
	/// comparison keeps the earlier unit on ties.
	/// </summary>
	public CombatUnit ClosestUnit( Vector3 pos )
	{
		CombatUnit closestUnit = null;
		float dist = float.MaxValue;
		for ( int i = 0; i < CombatUnitManager.Instance.FriendlyUnits.Count; ++i )
		{
			float tempDist = CombatUnitManager.Instance.FriendlyUnits[i].transform.position.XZDistance( pos );
			if ( tempDist < dist )
			{
				dist = tempDist;
				closestUnit = CombatUnitManager.Instance.FriendlyUnits[i];
			}
		}
		return closestUnit;
	}

	public void RemoveFOW(CombatUnit unit)
	{
		if ( unit.Enemy )
		{
			RemoveFOW(unit.transform.position, ConfigConsts.Inst.EnemyFowRemoveDistance, true, true);
		}
		else
		{
			// Friendly units clear their attack range times RemoveScale; a range below 0.5, for
			// example 0.2, falls back to FixedFOWRemoveRange times RemoveScale.
			RemoveFOW(unit.transform.position, (unit.AttackRange < 0.5f ? ConfigConsts.Inst.FixedFOWRemoveRange : unit.AttackRange) * RemoveScale, true, true);
		}
	}
}
