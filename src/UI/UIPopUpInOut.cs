/*
 * Each time the object is enabled, it scales the attached rect from zero to full size over
 * FadeInDuration, using a LeanTween sine ease-out.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UIPopUpInOut : MonoBehaviour
{
    public const float FadeInDuration = 0.3f;
    public const float FadeOutDuration = 0.3f;

    protected void OnEnable()
    {
        this.GetComponent<RectTransform>().localScale = Vector3.zero;
        LeanTween.scale(this.gameObject, Vector3.one, FadeInDuration).setFrom(Vector3.zero).setEase(LeanTweenType.easeOutSine);
    }

    protected void Update()
    {
    }
}
