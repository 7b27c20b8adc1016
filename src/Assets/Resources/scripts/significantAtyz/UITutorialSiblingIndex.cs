/*
 * Exposes this transform's current index among its parent's children.
 */
using UnityEngine;

public class UITutorialSiblingIndex : MonoBehaviour {

    public int SiblingIndex
    {
        get
        {
            return transform.GetSiblingIndex();
        }
    }
}
