/*
 * Returns a finished particle effect to ObjectPoolManager under the pool id given to Init. Init
 * must be called to start the half-second polling.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class AutoReleasePS : MonoBehaviour
{
    int m_poolID;

    public void Init(int poolID)
    {
        m_poolID = poolID;
        StartCoroutine("AutoRelease");
    }

    protected IEnumerator AutoRelease()
    {
        while(true)
        {
            yield return new WaitForSeconds(0.5f);

            if(!GetComponent<ParticleSystem>().IsAlive(true)) 
            {
                // If the pool manager no longer exists, the polling stops and the object stays
                // active.
                if (SingletonMono<ObjectPoolManager>.Created)
                {
                    SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(m_poolID, gameObject);
                }
                break;
            }
        }
    }
}
