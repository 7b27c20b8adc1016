/*
 * Deactivates the particle system's GameObject once it and its children have no live particles,
 * checking every half second. Re-enabling the object starts the check again through OnEnable.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class AutoDisablePS : MonoBehaviour
{
	void OnEnable()
	{
		StartCoroutine("AutoDisable");
	}

	IEnumerator AutoDisable()
	{
		while(true)
		{
			yield return new WaitForSeconds(0.5f);

			if(!GetComponent<ParticleSystem>().IsAlive(true)) 
			{
                gameObject.SetActive(false);
                break;
			}
		}
	}
}
