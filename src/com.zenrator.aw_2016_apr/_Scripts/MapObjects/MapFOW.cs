/*
 * Sets fixed FOW settings on the inherited FOW base before handing the height to its Init, and
 * clears FOW in a 12.0 radius around a map node.
 */
using UnityEngine;

public class MapFOW : FOW
{
	public void Init(float fowHeight)
	{
		// A single-bit mask, so raycasts hit only the terrain layer.
		m_raycastMask = 1 << LayerMask.NameToLayer(UIPaths.LayerTerrain);
		FOWScale = 1.795f;
		FOWRemoveSpeed = 1f;
		FOWRemoveRandomness = 0f;
		FOWVisuals = 0f;
		NoiseMove = false;
		FOWScroll = true;
		FOWScrollDirection = new Vector2(18e-4f, -12e-4f);
		FOWToAlpha = 1f;
		MeshWaving = true;
		MeshWaveWavelength = 6f;
		MeshWaveAmplitude = 4f;
		MeshWaveY = -1f;
		FullRegenOnFOWRemove = true;

		// Every setting above is assigned before base.Init runs.
		base.Init(fowHeight);
	}

	public void RemoveFOWFromNode(MapNode node)
	{
		RemoveFOW(node.transform.position, 12.0f, false, false);
	}
}
