/*
 * Fades out and destroys a skid trail once its owner marks it detached. A coroutine checks the
 * flag once a second, waits persistTime, then lowers the tint alpha over fadeDuration before
 * destroying the object.
 */
using UnityEngine;
using System.Collections;

public class CarSkidTrail : MonoBehaviour
{
    public bool bDetached { get; set; }

    [SerializeField]
    private float persistTime;

    [SerializeField]
    private float fadeDuration;

    private float startAlpha;
	
	protected void Start () 
    {
        StartCoroutine(SkidTrails());
	}

    private IEnumerator SkidTrails()
    {
        while (true)
        {
            // A detach can be noticed up to a second late.
            yield return new WaitForSeconds(1);

            if (bDetached)
            {
                // The colour is read from the shared material. Writing through .material below
                // gives this renderer its own copy, so other trails are not faded.
                Color startCol = this.GetComponent<Renderer>().sharedMaterial.GetColor("_TintColor");
                yield return new WaitForSeconds(persistTime);
                float startTime = Time.time;
                while (Time.time < startTime + fadeDuration)
                {
                    float val = Mathf.InverseLerp(startTime, startTime + fadeDuration, Time.time);
                    gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", startCol * new Color(1, 1, 1, 1 - val));
                    yield return null;
                }
                GameObject.Destroy(gameObject);
            }
        }   
    }
}
