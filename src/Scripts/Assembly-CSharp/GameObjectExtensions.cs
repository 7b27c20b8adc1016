/*
 * Calls SetActive only when activeSelf differs from the requested state.
 */
using UnityEngine;

public static class GameObjectExtensions
{
	public static void SetActiveIfNotActive(this GameObject go, bool active)
	{
		if (go.activeSelf != active)
		{
			go.SetActive(active);
		}
	}
}
