using UnityEngine;

public static class PhysUtils
{
	private const float Density = 150.0f;	// kg per cubic metre: vehicles are mostly empty boxes
	private const float MinMass = 1.0f;

	// a mass from the collider's box volume (in world scale)
	public static float CalculateGameSuitableMass(BoxCollider box)
	{
		Vector3 size = Vector3.Scale(box.size, box.transform.lossyScale);
		return Mathf.Max(MinMass, Mathf.Abs(size.x * size.y * size.z) * Density);
	}
}
