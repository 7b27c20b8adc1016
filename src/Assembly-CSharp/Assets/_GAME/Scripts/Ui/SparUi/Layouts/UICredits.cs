/*
 * While the game application exists and the layout is not "map", pressing Escape plays a click
 * sound and switches to the "back" layout.
 */
using UnityEngine;

public class UICreditsLayout : MonoBehaviour
{
    void Update()
    {
        if (GameApplication.Created)
        {
            // Back button
            if (UIShowHide.CurrentLayout != "map" && Input.GetKeyDown(KeyCode.Escape))
            {
                SingletonMono<UIMap>.Instance.ClickSound();
                UIShowHide.AuxChangeLayout("back", true);
            }
        }
    }
}
