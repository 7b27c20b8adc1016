/*
 * Copies DebugUtils.AssertString into this object's Text once, at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAssertText : MonoBehaviour
{

	void Start ()
	{
		GetComponent<Text> ().text = DebugUtils.AssertString;
	}
}
