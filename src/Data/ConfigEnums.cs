// the kinds the config sheets and the game name (values: the code's uses and the sheets' strings)
public enum UnitType { Invalid, None, Vehicle, Bunker, Camp, Drone, ExplosiveDrone }

public enum UnitSize { Invalid, Small, Medium, Large }

public enum VehicleClass { Invalid, None, Hq, Armored, Artillery, Base, Defence }

public enum WeaponType { Invalid, MG, MG2, Cannon, Rocket, Missile, Artillery, Grenade, Flame, Laser, Electrogun }

public enum AbilityType
{
	Invalid, AimedShot, AirStrike, AirStrikeMolotov, ArtilleryStrike, Drone, EMPMine, ExplosiveBarrel, ExplosiveDrone, GasBurst,
	GasCanister, HunkerDown, IncreaseAOE, IncreaseDamage, IncreasePenetration, IncreaseROF, IncreaseRange, Mine, Minefield,
	Molotov, PerformanceBoost, RPG, RadioSilence, Ramming, RollingMine, ScatterMines, SelfRepair, SupplyDrop, Turbo, Turret
}

public enum ItemType { Invalid, Resource, Vehicle, Weapon, Ability, Driver }

public enum MissionType { Invalid, story, dailyFight, dailyTrade }

public enum TaskType { Invalid }

public enum BattleType { Invalid, Normal, Ambush, Attack, Defence, Boss, Capture, Custom, FogOfWar, Rival, Skirmish }

public enum InstallationType { Invalid, weapon, ability }

public enum StatType { Invalid, Health, Armor, Speed, Accuracy, Damage, Penetration, RateOfFire, ReloadTime, MagSize, MaxRange }

public enum Faction { Invalid, Friendly, Enemy }

public enum RangeEffectType { Invalid, Range, RangeLine, RangeVisibility, BlastWave }

public enum VehicleFilter { Unlocked, Armored, Recon, Artillery, Assault, Support, Bunker }

public enum GarageFilter { Active, Hq, Bunker }

public enum AIStrategy { Invalid, General, Attack, Defend, Ambush, Patrol }
