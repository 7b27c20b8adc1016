/*
 * Drives asset-bundle caching for the map and combat scenes, and builds the convoy model shown on
 * the map. InitAssetBundles and CacheCombatAssets are polled: each call does at most one step and
 * returns true once loading is finished. Their progress lives in two static fields, so the caller
 * must keep calling until it gets true. GetRecipeWeapon finds the weapon a recipe produces.
 * InstantiateConvoyVehicle picks the largest driven vehicle and rebuilds its model and turret only
 * when the vehicle or weapon has changed.
 */
using Boomlagoon.JSON;
using System;
using System.Collections.Generic;
using UnityEngine;

// NOTE NOTE: make sure to use UIPaths class to deal with AssetBundle paths

public class AssetLoader : MonoBehaviour
{
	/// <summary>
	/// Steps of InitAssetBundles; the combat path skips CacheVehicles and goes straight from Start
	/// to LoadingBundles.
	/// </summary>
	public enum AssetBundleState
	{
		Start,
		CacheVehicles,
		LoadingBundles,
		Done,
	}
	
	/// <summary>
	/// Set by the CacheCombatAssets call that queues loads and cleared once those loads finish, so
	/// later calls poll for idle instead of queueing again.
	/// </summary>
	private static bool sm_loadingCombatStuff = false;
	/// <summary>
	/// The shown code never sets this back to Start, so preload, download and quickcache bundles
	/// are queued only on the first pass; a later Map load resumes from CacheVehicles.
	/// </summary>
	private static AssetLoader.AssetBundleState sm_assetBundleState = AssetBundleState.Start;

	public static void CacheConvoyVehicles()
	{
	}

	public static void CacheVehiclesAndTurrets()
	{
	}

	public static void CacheGarageVehicles()
	{
	}

	/// <summary>
	/// Walks the recipe outputs in order and returns the first item ID that ConfigData classifies
	/// as a weapon, or null if none is.
	/// </summary>
	public static string GetRecipeWeapon(string recipeID)
	{
		ConfigRecipe configRecipe = ConfigData.Inst.GetRecipe(recipeID);
		ConfigRecipeItem[] itemList = configRecipe.GetOutputs();
		foreach (ConfigRecipeItem item in itemList)
		{
			ConfigItem configItem = ConfigData.Inst.GetItem(item.m_resourceID);
			if (ConfigData.Inst.IsAWeapon(configItem.ID))
				return configItem.ID;
		}
		return null;
	}

	public static bool CacheEnemy(StatePOI statePOI)
	{
		bool isValid = true;

		return isValid;
	}

	public static bool CacheVehicle(string vehicleID, ConfigWeapon configWeapon)
	{
		bool isValid = true;

		return isValid;
	}

	public static void CacheCombatVehiclePrefabs(CombatMapSetup mapSetup)
	{
	}

	/// <summary>
	/// Returns false on the call that queues loads and true on a later call once the bundle manager
	/// is idle; any scene other than Combat returns true at once.
	/// </summary>
	public static bool CacheCombatAssets(Scenes levelToLoad)
	{
		bool ready = false;
		if (levelToLoad == Scenes.Combat)
		{
			// Live server modes load the map chosen in MapSetup, while SpreadSheet and Local load
			// the default test level instead.
			if (SingletonMonoPersistent<GameApplication>.Instance.ServerMode != ServerMode.SpreadSheet && SingletonMonoPersistent<GameApplication>.Instance.ServerMode != ServerMode.Local)
			{
				if (!sm_loadingCombatStuff)
				{
					// load all combat specific stuff
					AnalyticsHub.LogBeginProfile(AnalyticsHub.ProfileEnum.LoadCombatBundle);
					
					ConfigCombatMap map = ConfigManager.Instance.ConfigData.GetCombatMap(SingletonMonoPersistent<GameApplication>.Instance.MapSetup.m_mapID);

					string[] neededBundles = new string[] { map.PrefabName.ToLower() }; 
					string assetPath = "Assets/" + UIPaths.BUNDLED_PREFAB_MAPS + map.PrefabName + ".prefab";
					// The map bundle and the combat audio bundles are cached only when the map
					// prefab is a bundled asset; otherwise only vehicle prefabs are queued.
					if (SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.IsBundledAsset(assetPath))
					{
						neededBundles = neededBundles.Concat(SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetBundlesWithTag("audio_combat"));
						SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.CacheBundles(neededBundles, AssetBundleManager.AssetType.Sticky, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant);
					}
					
					CacheCombatVehiclePrefabs(SingletonMonoPersistent<GameApplication>.Instance.MapSetup);

					sm_loadingCombatStuff = true;
				}
				else if (SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.IsIdle(true))
				{
					SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.ForgetAssets(new List<string>(), false);

					ConfigCombatMap map = ConfigManager.Instance.ConfigData.GetCombatMap(SingletonMonoPersistent<GameApplication>.Instance.MapSetup.m_mapID);

					// Closes the profile opened when the loads were queued and tags it with the
					// map prefab name.
					AnalyticsHub.LogEndProfile(AnalyticsHub.ProfileEnum.LoadCombatBundle, map.PrefabName);

					ready = true;
					sm_loadingCombatStuff = false;
				}
			}
			else
			{
				if (!sm_loadingCombatStuff)
				{
					// load all combat specific stuff
					
					CombatMapSetup mapSetup = new CombatMapSetup();
					// Builds a throwaway setup from DefaultTestLevel with no other data and
					// BattleType.Invalid, used only to feed CacheCombatVehiclePrefabs.
					ConfigCombatMap defaultMap = ConfigManager.Instance.ConfigData.GetCombatMap(ConfigConsts.Inst.DefaultTestLevel);
					mapSetup.Init(defaultMap, null, null, null, null, BattleType.Invalid);

					CacheCombatVehiclePrefabs(mapSetup);

					sm_loadingCombatStuff = true;
				}
				else if (SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.IsIdle(true))
				{
					ready = true;
					sm_loadingCombatStuff = false;
				}
			}
		}
		else
		{
			// just dont load anything if levelToLoad isnt Combat
			ready = true;
		}
		return ready;
	}

	// returns true if done loading, false if still loading
	public static bool InitAssetBundles(Scenes levelToLoad)
	{
		// From Start the Map path needs at least three calls: Start to CacheVehicles (false), then
		// to LoadingBundles (false), then Done (true) once the manager is idle.
		if (levelToLoad == Scenes.Map)
		{
			// Coming back to the map after a finished load restarts at CacheVehicles, so vehicles
			// are cached again and this call returns false.
			if (sm_assetBundleState == AssetBundleState.Done)
			{
				sm_assetBundleState = AssetBundleState.CacheVehicles;
			}
			
			switch (sm_assetBundleState)
			{
			case AssetBundleState.Start:
				{
					SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.ClearProgressTracking();
					SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.CacheBundles(SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetBundlesOfType("preload"), AssetBundleManager.AssetType.Preload, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant);
					SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.CacheBundles(SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetBundlesOfType("download"), AssetBundleManager.AssetType.Download, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant);
					SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.CacheBundles(SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetBundlesOfType("quickcache"), AssetBundleManager.AssetType.QuickCache, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant);
	
					sm_assetBundleState = AssetBundleState.CacheVehicles;
				}
				break;
			case AssetBundleState.CacheVehicles:
				{	
					CacheGarageVehicles();
					CacheConvoyVehicles();
	
					sm_assetBundleState = AssetBundleState.LoadingBundles;
				}
				break;
			case AssetBundleState.LoadingBundles:
				{
					if (SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.IsIdle(false))
					{
						sm_assetBundleState = AssetBundleState.Done;
	
						// These bundles are queued after the state is already Done, so the method
						// returns true without waiting for them.
						SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.CacheBundles(SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetBundlesOfType("cache"), AssetBundleManager.AssetType.Cache, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant);
					}
				}
				break;
			}
		}
		else if (levelToLoad == Scenes.Combat)
		{
			// Other server modes leave the state untouched here, so the result reflects however
			// far earlier Map loading got.
			if (SingletonMonoPersistent<GameApplication>.Instance.ServerMode == ServerMode.SpreadSheet || SingletonMonoPersistent<GameApplication>.Instance.ServerMode == ServerMode.Local)
			{
				switch (sm_assetBundleState)
				{
				case AssetBundleState.Start:
					{
						// start cache of downloaded textures, hard coded particles, etc...
						SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.ClearProgressTracking();
						SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.CacheBundles(SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetBundlesOfType("preload"), AssetBundleManager.AssetType.Preload, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant);			
						SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.CacheBundles(SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetBundlesWithTag("combat_extra"), AssetBundleManager.AssetType.Sticky, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant);
						SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.CacheBundles(SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetBundlesWithTag("audio_combat"), AssetBundleManager.AssetType.Sticky, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant);

						ConfigCombatMap map = ConfigManager.Instance.ConfigData.GetCombatMap(ConfigConsts.Inst.DefaultTestLevel);
						// The map bundle is queued only if the manager knows its lowercased prefab
						// name as a bundle for the current variant.
						if (SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.IsValidBundle(map.PrefabName.ToLower(), SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant))
						{
							string[] asyncBundles = { map.PrefabName.ToLower() };
							SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.CacheBundles(asyncBundles, AssetBundleManager.AssetType.Sticky, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant);
						}
						
						sm_assetBundleState = AssetBundleState.LoadingBundles;
					}
					break;
				case AssetBundleState.LoadingBundles:
					if (SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.IsIdle(false))
					{
						sm_assetBundleState = AssetBundleState.Done;
					}
					break;
				}					
			}
		}

		return sm_assetBundleState == AssetBundleState.Done;
	}

	
	/// <summary>
	/// The ref parameters record which vehicle and weapon are on screen; each is updated only when
	/// its object is instantiated.
	/// </summary>
	public static GameObject InstantiateConvoyVehicle(GameObject currentConvoy, ref string currentVehicleID, ref string currentWeaponID)
	{
		StateVehicle biggestStateVehicle = null;
		// Starting at float.MinValue lets the first vehicle always win; because the comparison is
		// strict, a tie keeps the earlier driver.
		float biggestVehicleSize = float.MinValue;
		for (int i = 0; i < StateConvoy.Inst.Drivers.Count; i++)
		{
			string driverVehID = StateConvoy.Inst.Drivers[i].IDVehicle;
			if (!string.IsNullOrEmpty(driverVehID))
			{
				StateVehicle stateVehicle = StateGarage.Inst.FindByUID(driverVehID);
				if (stateVehicle != null)
				{
					ConfigVehicle vehConfig = ConfigData.Inst.GetVehicle(stateVehicle.VehicleID);
					// Only units of type Vehicle can be shown; other unit types are skipped.
					if (vehConfig.UnitType == UnitType.Vehicle)
					{
						if (vehConfig.SizeFactor > biggestVehicleSize)
						{
							biggestStateVehicle = stateVehicle;
							biggestVehicleSize = vehConfig.SizeFactor;
						}
					}
				}
			}
		}

		if (biggestStateVehicle != null)
		{
			string driverWeaponID = biggestStateVehicle.GetEquipedWeapon();

			// Rebuilds only if nothing is shown yet, the vehicle ID differs, or the equipped
			// weapon differs; otherwise the existing object is returned unchanged.
			if (string.IsNullOrEmpty(currentVehicleID) || !currentVehicleID.Equals(biggestStateVehicle.VehicleID) || driverWeaponID != currentWeaponID)
			{
				Quaternion rot = Quaternion.identity;
				// The old convoy's rotation is kept for the new model before the old object is
				// destroyed.
				if (currentConvoy != null)
				{
					rot = currentConvoy.transform.localRotation;
					GameObject.Destroy(currentConvoy);
				}
				
				ConfigVehicle vehicleConfig = ConfigData.Inst.GetVehicle(biggestStateVehicle.VehicleID);
				GameObject vehicle = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_VEHICLE_MODELS + vehicleConfig.MeshName + ".fbx", Vector3.zero, rot, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant, AssetBundleManager.AssetType.Normal);
				if (vehicle != null)
				{
					currentVehicleID = biggestStateVehicle.VehicleID;
					
					vehicle.transform.SetParent(MapConvoy.Instance.transform, false);
					
					// Looks for the named turret location first, then falls back to the first
					// child whose name starts with the turret root name.
					Transform turretMountPoint = Utilities.FindNamedChildObject(vehicle.transform, UIPaths.ObjectLocationTurret);
					if (turretMountPoint == null)
					{
						turretMountPoint = Utilities.FindChildObjectNameStartsWith(vehicle.transform, UIPaths.ObjectRootTurret, false, true);
					}
					
					if (turretMountPoint != null && !string.IsNullOrEmpty(driverWeaponID))
					{
						ConfigWeapon weaponConfig = ConfigData.Inst.GetWeapon(driverWeaponID);
						
						GameObject newTurret = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset("Assets/" + UIPaths.BUNDLED_PREFAB_TURRETS + weaponConfig.TurretName + ".prefab", Vector3.zero, Quaternion.identity, SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant, AssetBundleManager.AssetType.Normal);
						if (newTurret != null)
						{
							currentWeaponID = driverWeaponID;
							
							newTurret.transform.position = turretMountPoint.position;
							newTurret.transform.parent = turretMountPoint;
						}

					}
				}
				if (vehicle != null)
				{
					float scale = SingletonMonoPersistent<GameApplication>.Instance.IsiPadPro ? 0.7f : 0.5f;
					// Larger SizeFactor shrinks the model: with size 40 and scale 0.5, (1 - 0.4) /
					// 3 + 0.6667 = 0.8667, giving 0.433; size 0 gives the full scale and size 100
					// gives two thirds of it.
					vehicle.transform.localScale = Vector3.one * scale * (((1 - (biggestVehicleSize / 100)) / 3) + 0.6666667f);
				}

				return vehicle;
			}
		}
		
		// Reached when no driver has a Vehicle-type unit or when nothing changed.
		return currentConvoy;
		
	}
}
