// The sounds: the clips AudioController.Init loads (in its order, indexing its 74 clips), then the ones only combat names.
public enum AudioID
{
	Click, ClickInvalid, CollectEnergy, ResultStar, CollectResource, Ambush, Treasure, BuildReady, MissionReward,
	MissileLaunch, MG2_0, MG2_1, LightCannon, HeavyCannon, Grenade, Laser, Electrogun, Flamethrower, Rocket,
	RocketInsane, Minigun, Artillery, HitMissile, HitMG, HitCannon, HitArtillery, HitRocket, VehicleKill,
	VehicleKill2nd, FireArtillery, EngineSoundSmall, EngineSoundMedium, EngineSoundBig, Heal, MineDrop,
	MineExplosion, EMP, PerformanceBoost, AimedShot, Turbo, HunkerDown, Ramming, RadioSilence, DroneLaunch,
	RPGLaunch, MolotovLaunch, SMLaunch, GCLaunch, TurretDrop, ExpDroneDrop, AirStrikePlane, IncreaseX,
	CorpseCollision, BreakableObjCollision, CombatEnd, Thunder, MapWind, MapHeavyWind, MapGarage0, MapGarage1,
	CombatDistant0, CombatDistant1, CombatDistant2, CombatDistant3, Music0, Music1, Music2, Music3, Music4,
	Intro, LevelUp, MissionWelcome0, MissionWelcome1, MissionWelcome2, DistantBattle_1, WEP_MG_Loop, WEP_MG_Start
}
