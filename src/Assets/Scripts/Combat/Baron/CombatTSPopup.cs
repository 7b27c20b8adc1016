/*
 * Target-selection prompt shown while an ability waits for a target. SetType loads the ability's
 * inventory icon and picks the instruction text. Cancel or the Escape key tells the targeting
 * vehicle held by CombatInput to leave map targeting mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatTSPopup: MonoBehaviour
{
	[SerializeField]
	private Text m_selectTargetText;
	[SerializeField]
	private Image m_abilityIcon;

	private void Awake()
	{
		DebugUtils.Assert(m_selectTargetText != null, "m_selectTargetText");
		DebugUtils.Assert(m_abilityIcon != null, "m_abilityIcon");
	}

	public void ClickCancel()
	{
		SingletonMono<CombatInput>.Instance.TargetingVehicle.MapTargetModeCancel();
	}

	public void SetType(ConfigAbility configAbility)
	{
		// The icon comes from the inventory item whose ID matches the ability ID.
		var item = ConfigData.Inst.GetItem(configAbility.ID);
		m_abilityIcon.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_INVENTORY + item.InventoryIcon);

		// Area prompt for artillery, gas and mines, unit prompt for RPG, Molotov and both air
		// strikes, and location prompt for the turret. Any other type keeps the previous text.
		switch (configAbility.Type)
		{
		case AbilityType.ArtilleryStrike:
			m_selectTargetText.text = LS.Get("tr.ability.select_target_area");
			break;
		case AbilityType.RPG:
            m_selectTargetText.text = LS.Get("tr.ability.select_target_unit");
			break;
		case AbilityType.GasCanister:
            m_selectTargetText.text = LS.Get("tr.ability.select_target_area");
			break;
		case AbilityType.ScatterMines:
            m_selectTargetText.text = LS.Get("tr.ability.select_target_area");
			break;
        case AbilityType.Molotov:
            m_selectTargetText.text = LS.Get("tr.ability.select_target_unit");
            break;
        case AbilityType.AirStrike:
			m_selectTargetText.text = LS.Get("tr.ability.select_target_unit");
			break;
		case AbilityType.AirStrikeMolotov:
			m_selectTargetText.text = LS.Get("tr.ability.select_target_unit");
			break;
		case AbilityType.Turret:
			m_selectTargetText.text = LS.Get("tr.ability.select_target_location");
			break;
		}
	}

	private void Update()
	{
		if (SingletonMonoPersistent<GameApplication>.Created == false)
		{
			return;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			ClickCancel();
		}
	}
}
