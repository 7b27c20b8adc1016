/*
 * Fills a workshop slot from the first recipe in the crafting queue, showing its remaining time,
 * its progress and a picture of the vehicle, weapon or ability it produces. The item renderer and
 * ability image are always hidden first. ActiveWorkshopItem returns true only when that first
 * recipe's first output is one of those three types; in every other case it also hides the
 * progress group and glow.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICommon : MonoBehaviour
{
  public static bool ActiveWorkshopItem(GameObject glow, GameObject progressGroup, Text progressTimer, Image progressBar, UIItemRender uiItemRender, Image abilityImage)
  {
    bool flag = false;
    ((Component) uiItemRender).gameObject.SetActive(false);
    ((Component) abilityImage).gameObject.SetActive(false);
    if (StateCrafting.Inst.Recipes.Count > 0)
    {
      StateRecipe recipe1 = StateCrafting.Inst.Recipes[0];
      if (recipe1 != null)
      {
        ConfigRecipe recipe2 = ConfigData.Inst.GetRecipe(recipe1.RecipeID);
        if (recipe2 != null)
        {
          ConfigRecipeItem[] outputs = recipe2.GetOutputs();
          if (outputs != null && outputs.Length != 0)
          {
            ConfigItem configItem = ConfigData.Inst.GetItem(recipe2.GetOutputs()[0].m_resourceID);
            if (configItem != null && (configItem.Type == ItemType.Vehicle || configItem.Type == ItemType.Weapon || configItem.Type == ItemType.Ability))
            {
              // glow may be null, while progressGroup, progressTimer and progressBar are used
              // without a check.
              if ((Object) glow != (Object) null)
                glow.SetActive(true);
              progressGroup.SetActive(true);
              progressTimer.text = Utilities.TimeToLocalizedString(Mathf.Max(0, recipe1.TrueFinishedIn), true);
              // The fill is the elapsed fraction: with a duration of 600 and 150 left, 1 - 150/600
              // = 0.75. A negative remaining time is clamped to 0, giving a full bar and a zero
              // timer.
              progressBar.fillAmount = 1f - (float) Mathf.Max(0, recipe1.TrueFinishedIn) / (float) recipe2.Duration;
              switch (configItem.Type)
              {
                case ItemType.Vehicle:
                  // A vehicle is rendered with the weapon from its base weapon slot 0.
                  ConfigWeapon weapon1 = ConfigData.Inst.GetWeapon(ConfigData.Inst.GetVehicle(configItem.ID).GetBaseWeapon(0).ID);
                  ((Component) uiItemRender).gameObject.SetActive(true);
                  uiItemRender.Init(configItem.ID, weapon1);
                  uiItemRender.ManualUpdate();
                  break;
                case ItemType.Weapon:
                  ((Component) uiItemRender).gameObject.SetActive(true);
                  ConfigWeapon weapon2 = ConfigData.Inst.GetWeapon(configItem.ID);
                  uiItemRender.Init((string) null, weapon2);
                  uiItemRender.ManualUpdate();
                  break;
                case ItemType.Ability:
                  ((Component) abilityImage).gameObject.SetActive(true);
                  abilityImage.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + configItem.InventoryIconSmall);
                  break;
              }
              flag = true;
            }
          }
        }
      }
    }
    if (!flag)
    {
      progressGroup.SetActive(false);
      if ((Object) glow != (Object) null)
        glow.SetActive(false);
    }
    return flag;
  }
}
