using System;



///===================================================
/// <summary>
/// Ability configuration.
/// </summary>
[Serializable]
public class ConfigAbility : ConfigIfc
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public ConfigAbility()
	{
	}

	/// <summary>
	/// Gets the iD.
	/// </summary>
	/// <value>The iD.</value>
	public string ID { get { return m_ID; } }

	/// <summary>
	/// Gets the size.
	/// </summary>
	/// <value>The size.</value>
	public UnitSize Size { get { return m_size; } }

	/// <summary>
	/// Gets or sets the type.
	/// </summary>
	/// <value>The type.</value>
	public AbilityType Type { get { return m_type; } set { m_type = value; } }

	/// <summary>
	/// Gets the level.
	/// </summary>
	/// <value>The level.</value>
	public int Level { get { return m_level; } }

	/// <summary>
	/// Gets the text.
	/// </summary>
	/// <value>The text.</value>
	public string Text { get { return m_text; } }

	/// <summary>
	/// Gets the cooldown time.
	/// </summary>
	/// <value>The cooldown time.</value>
	public float CooldownTime { get { return m_cooldownTime; } }

	/// <summary>
	/// Gets the effect time.
	/// </summary>
	/// <value>The effect time.</value>
	public float EffectTime { get { return m_effectTime; } }

	/// <summary>
	/// Gets or sets the trigger distance.
	/// </summary>
	/// <value>The trigger distance.</value>
	public float TriggerDistance { get { return m_triggerDistance; } set { m_triggerDistance = value; } }

	/// <summary>
	/// Gets or sets the effect.
	/// </summary>
	/// <value>The effect.</value>
	public float Effect { get { return m_effect; } set { m_effect = value; } }

	/// <summary>
	/// Gets or sets the effect area.
	/// </summary>
	/// <value>The effect area.</value>
	public float EffectArea { get { return m_effectArea; } set { m_effectArea = value; } }

	/// <summary>
	/// Gets the rate of fire.
	/// </summary>
	/// <value>The rate of fire.</value>
	public float RateOfFire { get { return m_rateOfFire; } }

	/// <summary>
	/// Gets or sets the speed.
	/// </summary>
	/// <value>The speed.</value>
	public float Speed { get { return m_speed; } set { m_speed = value; } }

	/// <summary>
	/// Gets the total available.
	/// </summary>
	/// <value>The total available.</value>
	public int TotalAvailable { get { return m_totalAvailable; } }

	/// <summary>
	/// Gets the range multiplier.
	/// </summary>
	/// <value>The range multiplier.</value>
	public float RangeMultiplier { get { return m_rangeMultiplier; } }

	/// <summary>
	/// Gets the cost.
	/// </summary>
	/// <value>The cost.</value>
	public int Cost { get { return m_cost; } }

	/// <summary>
	/// Gets the thing this ability descibes (vehicle, weapon or specialist).
	/// </summary>
	/// <value>The thing.</value>
	public string Thing { get { return m_thing; } }

	/// <summary>
	/// Gets the ability vehicle.
	/// </summary>
	/// <returns>The ability vehicle.</returns>
	public ConfigVehicle GetAbilityVehicle()
	{
		// m_thing can name a vehicle, a weapon or a specialist, and this always looks it up as a
		// vehicle. Call it only when the ability's thing is a vehicle.
		return ConfigData.Inst.GetVehicle(m_thing);
	}

	/// <summary>
	/// Gets the ability weapon.
	/// </summary>
	/// <returns>The ability weapon.</returns>
	public ConfigWeapon GetAbilityWeapon()
	{
		// Same lookup with m_thing, this time as a weapon. Only meaningful when the ability's
		// thing is a weapon.
		return ConfigData.Inst.GetWeapon(m_thing);
	}



    #region values

    // unique (DB) identifier
    private string m_ID;

	// ability size
	private UnitSize m_size = UnitSize.Invalid;

	// ability type
	private AbilityType m_type = AbilityType.Invalid;

	// ability level
	private int m_level = -1;

	// attack mode description
	private string m_text;

	// recharge time
	private float m_cooldownTime = -1;

	/// <summary>
	/// Like the other numeric fields here it starts at -1, so a value that no data sets stays -1
	/// and reads as unset.
	/// </summary>
	private float m_effectTime = -1;

	// trigger distance
	private float m_triggerDistance = -1;

	// damage inflicted
	private float m_effect = -1;

	// radius of the effect of the ability
	private float m_effectArea = -1;

	/// <summary>
	/// Defaults to -1 like the fields around it. This one has only a getter.
	/// </summary>
	private float m_rateOfFire = -1;
	/// <summary>
	/// Has a public setter, so code can change it after loading, unlike RateOfFire.
	/// </summary>
	private float m_speed = -1;

	// If 0 - no ammo aplicable else a value greater than 0 (like frag grenades)
	private int m_totalAvailable = -1;

	/// <summary>
	/// Read-only after loading, and -1 until data provides it.
	/// </summary>
	private float m_rangeMultiplier = -1;

	/// <summary>
	/// Specialist cost (in crafting materials)
	/// </summary>
	private int m_cost;

	/// <summary>
	/// thing name
	/// </summary>
	private string m_thing;


    #endregion
}
