/*
 * Each frame, once the application exists and the current layout is not the map, Escape plays a
 * click sound and changes the layout back.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI garage ability layout.
/// </summary>
public class UIGarageAbilityLayout : MonoBehaviour
{
    void Update()
    {
        if (SingletonMonoPersistent<GameApplication>.Created == false)
        {
            return;
        }
        if (UIShowHide.CurrentLayout != "map")
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                SingletonMono<UIMap>.Instance.ClickSound();
                UIShowHide.AuxChangeLayout("back", true);
            }
        }
    }
		
}
