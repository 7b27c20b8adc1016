/*
 * While enabled, makes a RectTransform pulse endlessly between scale 1 and 1.5. It restarts from
 * scale 1 on each enable and cancels its tweens on disable.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UILeanScale : MonoBehaviour
{
    protected void OnEnable()
    {
        // Reset current transform
        RectTransform selfRectTransform = GetComponent<RectTransform>();
        // Starting from 1 keeps a tween cancelled midway from leaving a larger base scale.
        selfRectTransform.localScale = Vector3.one;

        // Start tween
        LeanTween.scale(GetComponent<RectTransform>(), Vector3.one * 1.5f, 0.5f).setEase(LeanTweenType.easeOutQuad).setRepeat(-1).setLoopPingPong();
    }

	protected void OnDisable()
    {
        LeanTween.cancel(this.gameObject);
    }
}
