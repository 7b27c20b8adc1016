// The sound groups: the 13 AudioController sets up channels for (in its order), then the ones it has none for.
public enum AudioGroupID
{
	Background, Engine, Build, Weapon, Instant, Debuff, Hit, VehicleKill, Suppresion, Taunt, Music, Tutorial, Victory,
	UI, Ability, Weapon_Flamethrower, Jingles, Others, Singles
}
