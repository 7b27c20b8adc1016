/*
 * Invisible Graphic, its color cleared on enable, that accepts raycasts at every point so its rect
 * catches touches.
 */
using UnityEngine;
using UnityEngine.UI;


public class Touchable : Graphic, ICanvasRaycastFilter {
	public void OnEnable() {
		base.OnEnable();
		color = Color.clear;
	}

	public virtual bool IsInteractable() {
		return true;
	}

	public virtual bool IsRaycastLocationValid( Vector2 screenPoint, Camera eventCamera ) {
		return true;
	}
}
