/*
 * Component that carries one inspector-assigned texture for other code to read.
 */
using UnityEngine;

public class CombatMap : MonoBehaviour
{
	public Texture costTexture;
}
