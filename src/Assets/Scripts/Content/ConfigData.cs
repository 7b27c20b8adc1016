/*
 * Holds every game configuration table in memory and fills each one from one of two sources. Read
 * mode loads files already cached under the persistent data path. Write mode takes a JSONArray
 * passed in, builds the table from it and then stores it as a cache file. ReadLocalConfig saves
 * the path and starts a worker thread that runs ApplyConfig in Read mode for each qualifying
 * sheet; callers poll ReadLocalConfigDone, which reads a flag guarded by m_threadLock. Tables
 * keyed by ID are cleared and refilled in place, list tables and language tables are replaced by
 * new instances, and the Get helpers fall back to an arbitrary entry when an ID is missing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Boomlagoon.JSON;

[Serializable]
public class ConfigData
{
    /// <summary>
    /// Each value's integer is used as an index into
    /// StateManager.Instance.Settings.ConfigSheetHash, and its name builds the cache file name (for
    /// example "ItemsConfig.cfg") and drives LanguageSheetFilter through the "Lang" prefix.
    /// Reordering or renaming a value therefore changes which hash slot and which file belong to a
    /// sheet.
    /// </summary>
    public enum ConfigSheet
    {
        Achievements,
        ActionCosts,
        Enemies,
        GameConstants,
        Items,
        LootBoxes,
        Missions,
        NodeSlots,
        PlayerLevels,
        Production,
        Recipes,
        StoreProducts,
        Tasks,
        TimeCosts,
        Vehicles,
        Zones,
        Abilities,
        CombatMaps,
        CombatTestSetup,
        DevicePerfs,
        Drivers,
        LangEnglish,
        Weapons,
        LangGerman,
        LangItalian,
        LangSpanish,
        LangPortuguese,
        LangTurkish,
        LangRussian,
        LangFrench,

// This should always stay at the end
        NumSheets
    }

    /// <summary>
    /// The ordinals here differ from ConfigSheet (Enemies is 5 here but 2 in ConfigSheet), so
    /// values must not be cast between the two enums. Four of these names (AmbushItems, Battles,
    /// CityPriceFactors, InitialPlayerSetup) have no case in ApplyConfig.
    /// </summary>
    public enum ConfigSheetAll
    {
        Achievements,
        ActionCosts,
        AmbushItems,
        Battles,
        CityPriceFactors,
        Enemies,
        GameConstants,
        InitialPlayerSetup,
        Items,
        LootBoxes,
        Missions,
        NodeSlots,
        PlayerLevels,
        Production,
        Recipes,
        StoreProducts,
        Tasks,
        TimeCosts,
        Vehicles,
        Zones,
        Abilities,
        CombatMaps,
        CombatTestSetup,
        DevicePerfs,
        Drivers,
        LangEnglish,
        Weapons,
        LangGerman,
        LangItalian,
        LangSpanish,
        LangPortuguese,
        LangTurkish,
        LangRussian,
        LangFrench,

// This should always stay at the end
        NumSheets
    }

    /// <summary>
    /// Again a different ordering from ConfigSheet (Vehicles is 1 here and 14 there), so an int
    /// cast from this enum does not select the same sheet in ConfigSheet or in the settings hash
    /// array.
    /// </summary>
    public enum ConfigSheetCombat
    {
        GameConstants,
        Vehicles,
        Weapons,
        Drivers,
        Abilities,
        CombatMaps,
        DevicePerfs,
        Items,
        CombatTestSetup,
        LootBoxes,
        LangEnglish,
        Battles,
      
// This should always stay at the end
        NumSheets
    }

    /// <summary>
    /// Read loads a sheet from its cache file on disk and ignores the passed array, except that
    /// GameConstants reads its own JSON file. Write builds the sheet from the passed JSONArray and
    /// then writes it out to disk.
    /// </summary>
    public enum Mode
    {
        Read,
        Write
    }

    /// <summary>
    /// Points at whichever language dictionary ApplyLanguageConfig handled last, or at what was
    /// assigned through Language; it stays null until one of those happens.
    /// </summary>
    private Dictionary<string, string> m_language;
    /// <summary>
    /// Tables keyed by each entry's ID. AddConfigObjects clears and refills the same instance, so
    /// references already handed out through the getters see the new contents.
    /// </summary>
    Dictionary<string, ConfigAbility> m_abilities = new Dictionary<string, ConfigAbility>();
    Dictionary<string, ConfigAchievement> m_achievements = new Dictionary<string, ConfigAchievement>();
    Dictionary<string, ConfigActionCost> m_actionCosts = new Dictionary<string, ConfigActionCost>();
    Dictionary<string, ConfigDriver> m_drivers = new Dictionary<string, ConfigDriver>();
    ConfigConsts m_consts = new ConfigConsts();
    Dictionary<string, ConfigCombatMap> m_combatMaps = new Dictionary<string, ConfigCombatMap>();
    /// <summary>
    /// List tables are replaced wholesale by ApplyConfig with the newly deserialized list, so a
    /// list reference obtained earlier keeps the old rows; Add appends to the current list instead.
    /// </summary>
    List<ConfigCombatTestSetup> m_combatTestSetup = new List<ConfigCombatTestSetup>();
    Dictionary<string, ConfigDevicePerf> m_devicePerfs = new Dictionary<string, ConfigDevicePerf>();
    Dictionary<string, ConfigEnemy> m_enemies = new Dictionary<string, ConfigEnemy>();
    Dictionary<string, ConfigItem> m_items = new Dictionary<string, ConfigItem>();
    /// <summary>
    /// ApplyLanguageConfig swaps each of these for a brand-new dictionary, unlike the ID tables
    /// above, which are refilled in place.
    /// </summary>
    Dictionary<string, string> m_langEnglish = new Dictionary<string, string>();
    Dictionary<string, string> m_langGerman = new Dictionary<string, string>();
    Dictionary<string, string> m_langItalian = new Dictionary<string, string>();
    Dictionary<string, string> m_langSpanish = new Dictionary<string, string>();
    Dictionary<string, string> m_langPortuguese = new Dictionary<string, string>();
    Dictionary<string, string> m_langTurkish = new Dictionary<string, string>();
    Dictionary<string, string> m_langRussian = new Dictionary<string, string>();
    Dictionary<string, string> m_langFrench = new Dictionary<string, string>();
    Dictionary<string, ConfigLootBox> m_lootBoxes = new Dictionary<string, ConfigLootBox>();
    Dictionary<string, ConfigMission> m_missions = new Dictionary<string, ConfigMission>();
    List<ConfigNodeSlot> m_nodeSlots = new List<ConfigNodeSlot>();
    List<ConfigPlayerLevel> m_playerLevels = new List<ConfigPlayerLevel>();
    List<ConfigProduction> m_productions = new List<ConfigProduction>();
    Dictionary<string, ConfigRecipe> m_recipes = new Dictionary<string, ConfigRecipe>();
    Dictionary<string, ConfigStoreProduct> m_storeProducts = new Dictionary<string, ConfigStoreProduct>();
    Dictionary<string, ConfigTask> m_tasks = new Dictionary<string, ConfigTask>();
    List<ConfigTimeCost> m_timeCosts = new List<ConfigTimeCost>();
    Dictionary<string, ConfigVehicle> m_vehicles = new Dictionary<string, ConfigVehicle>();
    Dictionary<string, ConfigWeapon> m_weapons = new Dictionary<string, ConfigWeapon>();
    Dictionary<string, ConfigZone> m_zones = new Dictionary<string, ConfigZone>();

    /// <summary>
    /// m_threadFinished is written by the worker and read by ReadLocalConfigDone; both accesses go
    /// through m_threadLock so the main thread sees the final value.
    /// </summary>
    Thread m_thread;
    bool m_threadFinished;
    UnityEngine.Object m_threadLock = new UnityEngine.Object();
    /// <summary>
    /// Filled on the calling thread by ReadLocalConfig; ApplyConfig and ConfigFileExists build
    /// every path from it, so it must be set before either of them runs.
    /// </summary>
    string m_persistentDataPath;

    /// <summary>
    /// Sheets the worker thread loaded from disk. A later ApplyConfig in Read mode without reread
    /// returns early for these, so a startup load is not repeated; Write mode ignores this list.
    /// </summary>
    List<ConfigSheet> m_cachedSheets = new List<ConfigSheet>();

    public Dictionary<string, ConfigAbility> Abilities { get { return m_abilities; } }
    public Dictionary<string, ConfigAchievement> Achievements { get { return m_achievements; } }
    public Dictionary<string, ConfigActionCost> ActionCosts { get { return m_actionCosts; } }
    public Dictionary<string, ConfigDriver> Drivers { get { return m_drivers; } }
    public ConfigConsts Consts { get { return m_consts; } }
    public Dictionary<string, ConfigCombatMap> CombatMaps { get { return m_combatMaps; } }
    public List<ConfigCombatTestSetup> CombatTestSetup { get { return m_combatTestSetup; } }
    /// <summary>
    /// FindAll builds a new filtered list on every access, so changing the result does not affect
    /// m_combatTestSetup.
    /// </summary>
    public List<ConfigCombatTestSetup> CombatFriendlyTestVehicles { get { return m_combatTestSetup.FindAll(x => x.Faction == Faction.Friendly); } }
    public List<ConfigCombatTestSetup> CombatEnemyTestVehicles { get { return m_combatTestSetup.FindAll(x => x.Faction == Faction.Enemy); } }
    public Dictionary<string, ConfigDevicePerf> DevicePerfs { get { return m_devicePerfs; } }
    public Dictionary<string, ConfigEnemy> Enemies { get { return m_enemies; } }
    public Dictionary<string, ConfigItem> Items { get { return m_items; } }
    /// <summary>
    /// Only LangEnglish and Language expose setters; the other language tables can change only
    /// through ApplyConfig.
    /// </summary>
    public Dictionary<string, string> LangEnglish { get { return m_langEnglish; } set { m_langEnglish = value; } }
    public Dictionary<string, string> LangGerman { get { return m_langGerman; } }
    public Dictionary<string, string> LangItalian { get { return m_langItalian; } }
    public Dictionary<string, string> LangSpanish { get { return m_langSpanish; } }
    public Dictionary<string, string> LangPortuguese { get { return m_langPortuguese; } }
    public Dictionary<string, string> LangTurkish { get { return m_langTurkish; } }
    public Dictionary<string, string> LangRussian { get { return m_langRussian; } }
    public Dictionary<string, string> LangFrench { get { return m_langFrench; } }
    public Dictionary<string, ConfigLootBox> LootBoxes { get { return m_lootBoxes; } }
    public Dictionary<string, ConfigMission> Missions { get { return m_missions; } }
    public List<ConfigNodeSlot> NodeSlots { get { return m_nodeSlots; } }
    public List<ConfigPlayerLevel> PlayerLevels { get { return m_playerLevels; } }
    public List<ConfigProduction> Productions { get { return m_productions; } }
    public Dictionary<string, ConfigRecipe> Recipes { get { return m_recipes; } }
    public Dictionary<string, ConfigStoreProduct> StoreProducts { get { return m_storeProducts; } }
    public Dictionary<string, ConfigTask> Tasks { get { return m_tasks; } }
    public List<ConfigTimeCost> TimeCosts { get { return m_timeCosts; } }
    public Dictionary<string, ConfigVehicle> Vehicles { get { return m_vehicles; } }
    public Dictionary<string, ConfigWeapon> Weapons { get { return m_weapons; } }
    public Dictionary<string, ConfigZone> Zones { get { return m_zones; } }
    public Dictionary<string, string> Language { get { return m_language; } set { m_language = value; } }

    /// <summary>
    /// Resolved through ConfigManager on every access. ReadLocalConfigThread goes through Inst, so
    /// the worker fills the instance the manager holds at that moment.
    /// </summary>
    public static ConfigData Inst { get { return ConfigManager.Instance.ConfigData; } }

#region async config

    /// <summary>
    /// Returns right after starting the worker; the caller must poll ReadLocalConfigDone before
    /// relying on the cached sheets.
    /// </summary>
    public void ReadLocalConfig()
    {
        m_persistentDataPath = Application.persistentDataPath;

        // putting the data path into a field and then executing File.Exists() on a background thread,
        // because the game was hanging up presumably related to OSX path.
        // http://answers.unity3d.com/questions/321791/unity-crash-when-i-try-to-use-applicationdatapath.html

        m_thread = new Thread(ReadLocalConfigThread);
        // From here on the worker writes into the tables while the main thread keeps running.
        m_thread.Start();
    }

    /// <summary>
    /// Joins the bundle version and build number; for example, version "1.2" and build 45 give
    /// "1.2(45)".
    /// </summary>
    public string CachedConfigVersion()
    {
        return CurrentBundleVersion.Version + "(" + BuildNumber.Number + ")";
    }

    /// <summary>
    /// Becomes true only after the worker has gone through every sheet. If ApplyConfig throws
    /// inside the worker, the thread ends before the flag is set and this stays false.
    /// </summary>
    public bool ReadLocalConfigDone() 
    { 
        bool result = false;
        lock (m_threadLock)
        {
            result = m_threadFinished;
        }
        return result;
    }

    /// <summary>
    /// For each sheet, the worker requires four things: the sheet is not NumSheets, its settings
    /// hash slot is non-empty, it passes the language filter and its file exists. reread is passed
    /// as true so the cached-sheet early return in ApplyConfig cannot skip it.
    /// </summary>
    void ReadLocalConfigThread()
    {
        foreach (ConfigSheet cs in Enum.GetValues(typeof(ConfigSheet)))
        {
            // Example: with the settings language "German", LangGerman passes and LangEnglish is
            // skipped; a sheet whose hash entry is null or "" is never loaded from disk, even if
            // its file exists.
            if (cs != ConfigSheet.NumSheets && !string.IsNullOrEmpty(StateManager.Instance.Settings.ConfigSheetHash[(int)cs]) 
                && LanguageSheetFilter(cs.ToString()) && ConfigData.Inst.ConfigFileExists(cs.ToString()))
            {
                ConfigData.Inst.ApplyConfig(null, cs, ConfigData.Mode.Read, true);
                // Recorded only after ApplyConfig has returned, so a sheet whose load threw is not
                // marked as cached.
                m_cachedSheets.Add(cs);
            }
        }
        // The flag is set under the same lock ReadLocalConfigDone takes, which lets the polling
        // thread observe it.
        lock (m_threadLock)
        {
            m_threadFinished = true;
        }
    }

    /// <summary>
    /// Removes the four-character "Lang" prefix and compares the rest with the settings language
    /// using an exact, case-sensitive match. "LangFrench" passes only when the language is
    /// "French"; names without the prefix always pass.
    /// </summary>
    public static bool LanguageSheetFilter(string sheetName)
    {
        if (sheetName.StartsWith("Lang"))
        {
            return StateManager.Instance.Settings.Language.Equals(sheetName.Remove(0, 4));
        }
        return true;
    }

    /// <summary>
    /// GameConstants is cached as JSON and every other sheet as .cfg, matching the files
    /// ApplyConfig reads and writes. For example, "Items" checks "&lt;path&gt;/ItemsConfig.cfg".
    /// </summary>
    public bool ConfigFileExists(string sheet)
    {
       
        if (sheet.Equals(ConfigSheet.GameConstants.ToString()))
        {
            return System.IO.File.Exists(m_persistentDataPath + "/" + sheet+"Config.json");
        }else
        {
            return System.IO.File.Exists(m_persistentDataPath + "/" + sheet+"Config.cfg");
        }
    }

    /// <summary>
    /// jsonArray is used only in Write mode, and for GameConstants, where Read mode replaces it
    /// with the file contents. reread=true forces a Read even for sheets the worker already cached.
    /// </summary>
    public void ApplyConfig(JSONArray jsonArray, ConfigSheet sheet, Mode mode, bool reread)
    {
        // Skips only non-forced Reads of sheets the worker already loaded; Writes always go
        // through, so fresh data replaces cached data.
        if (!reread && mode == Mode.Read && m_cachedSheets.Contains(sheet))
        {
            return;
        }

        // For Items this gives "<path>/ItemsConfig.json" and "<path>/ItemsConfig.cfg"; only
        // GameConstants uses the .json name, and every other sheet uses the .cfg name.
        string jsonFilename = m_persistentDataPath + "/"+sheet.ToString() + "Config.json";
        string cfgFilename = jsonFilename.Replace(".json",".cfg");

        // Holds whatever either branch produced; after the switch, Write mode serializes this same
        // object, so each case must leave the list in it.
        object obj = null;
        switch (sheet)
        {
        case ConfigSheet.Abilities:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigAbility>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigAbility>), typeof(ConfigAbility));
            }
            // AddConfigObjects clears the table before it touches the list, so if obj is not the
            // expected list type the as-cast yields null and the table is left empty when
            // objs.Count throws.
            AddConfigObjects(m_abilities, (obj as List<ConfigAbility>));
            break;
        case ConfigSheet.Achievements:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigAchievement>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigAchievement>), typeof(ConfigAchievement));
            }
            AddConfigObjects(m_achievements, (obj as List<ConfigAchievement>));
            break;
        case ConfigSheet.ActionCosts:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigActionCost>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigActionCost>), typeof(ConfigActionCost));
            }
            AddConfigObjects(m_actionCosts, (obj as List<ConfigActionCost>));
            break;
        case ConfigSheet.CombatMaps:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigCombatMap>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigCombatMap>), typeof(ConfigCombatMap));
            }
            AddConfigObjects(m_combatMaps, (obj as List<ConfigCombatMap>));
            break;
        case ConfigSheet.CombatTestSetup:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigCombatTestSetup>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigCombatTestSetup>), typeof(ConfigCombatTestSetup));
            }
            // Assigned directly, so a null result leaves m_combatTestSetup null and the
            // faction-filtered properties would then throw on FindAll.
            m_combatTestSetup = (obj as List<ConfigCombatTestSetup>);
            break;
        case ConfigSheet.DevicePerfs:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigDevicePerf>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigDevicePerf>), typeof(ConfigDevicePerf));
            }
            AddConfigObjects(m_devicePerfs, (obj as List<ConfigDevicePerf>));
            break;
        case ConfigSheet.Drivers:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigDriver>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigDriver>), typeof(ConfigDriver));
            }
            AddConfigObjects(m_drivers, (obj as List<ConfigDriver>));
            break;
        case ConfigSheet.Enemies:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigEnemy>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigEnemy>), typeof(ConfigEnemy));
            }
            AddConfigObjects(m_enemies, (obj as List<ConfigEnemy>));
            break;
        // Unlike the other sheets, constants are read from and written to the .json file. A new
        // ConfigConsts is created on every apply, so references to the old Consts keep the earlier
        // values.
        case ConfigSheet.GameConstants:
            // old config had no key-value pairs for GameConstants, deserialize via json
            if ( mode == Mode.Read )
            {
                // OpenRead throws if the file is missing; the worker checks ConfigFileExists
                // first, but any other caller using Read mode must make sure the file exists.
                Stream filestream = File.OpenRead(jsonFilename);
                StreamReader reader = new StreamReader(filestream);
                jsonArray = JSONArray.Parse(reader.ReadToEnd());
                filestream.Close();
            }

            m_consts = new ConfigConsts();
            obj = m_consts;
            // With a null array (only possible in Write mode), m_consts stays a freshly
            // constructed ConfigConsts with its default values, and that is what is written.
            if ( jsonArray != null )
            {
                bool result = m_consts.SetupFromJson(jsonArray as JSONValue);
                DebugUtils.Assert(result, "can't parse constants");
            }
            
            // Writes the parsed ConfigConsts back out through SimpleObjectStream rather than
            // copying the incoming JSON text, so the file reflects only what SetupFromJson took
            // in.
            if (mode == Mode.Write)
            {
                Stream filestream = File.Create(jsonFilename);
                StreamWriter writer = new StreamWriter(filestream);
                writer.AutoFlush = true;
                SimpleObjectStream.WriteObject(obj, typeof(ConfigConsts), writer);
                filestream.Flush();
                filestream.Close();
            }
            break;
        case ConfigSheet.Items:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigItem>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigItem>), typeof(ConfigItem));
            }
            AddConfigObjects(m_items, (obj as List<ConfigItem>));
            break;
        case ConfigSheet.LangEnglish:
            ApplyLanguageConfig(jsonArray, mode, cfgFilename, ref obj, ref m_langEnglish);
            break;
        case ConfigSheet.LangGerman:
            ApplyLanguageConfig(jsonArray, mode, cfgFilename, ref obj, ref m_langGerman);
            break;
        case ConfigSheet.LangItalian:
            ApplyLanguageConfig(jsonArray, mode, cfgFilename, ref obj, ref m_langItalian);
            break;
        case ConfigSheet.LangSpanish:
            ApplyLanguageConfig(jsonArray, mode, cfgFilename, ref obj, ref m_langSpanish);
            break;
        case ConfigSheet.LangPortuguese:
            ApplyLanguageConfig(jsonArray, mode, cfgFilename, ref obj, ref m_langPortuguese);
            break;
        case ConfigSheet.LangTurkish:
            ApplyLanguageConfig(jsonArray, mode, cfgFilename, ref obj, ref m_langTurkish);
            break;
        case ConfigSheet.LangRussian:
            ApplyLanguageConfig(jsonArray, mode, cfgFilename, ref obj, ref m_langRussian);
            break;
        case ConfigSheet.LangFrench:
            ApplyLanguageConfig(jsonArray, mode, cfgFilename, ref obj, ref m_langFrench);
            break;
        case ConfigSheet.LootBoxes:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigLootBox>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigLootBox>), typeof(ConfigLootBox));
            }
            AddConfigObjects(m_lootBoxes, (obj as List<ConfigLootBox>));
            break;
        case ConfigSheet.Missions:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigMission>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigMission>), typeof(ConfigMission));
            }
            AddConfigObjects(m_missions, (obj as List<ConfigMission>));
            break;
        case ConfigSheet.NodeSlots:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigNodeSlot>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigNodeSlot>), typeof(ConfigNodeSlot));
            }
            // Like the other list sheets, this replaces the list outright, so rows added earlier
            // through Add are dropped.
            m_nodeSlots = (obj as List<ConfigNodeSlot>);
            break;
        case ConfigSheet.PlayerLevels:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigPlayerLevel>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigPlayerLevel>), typeof(ConfigPlayerLevel));
            }
            m_playerLevels = (obj as List<ConfigPlayerLevel>);
            break;
        case ConfigSheet.Production:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigProduction>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigProduction>), typeof(ConfigProduction));
            }
            m_productions = (obj as List<ConfigProduction>);
            break;
        case ConfigSheet.Recipes:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigRecipe>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigRecipe>), typeof(ConfigRecipe));
            }
            AddConfigObjects(m_recipes, (obj as List<ConfigRecipe>));
            break;
        case ConfigSheet.StoreProducts:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigStoreProduct>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigStoreProduct>), typeof(ConfigStoreProduct));
            }
            AddConfigObjects(m_storeProducts, (obj as List<ConfigStoreProduct>));
            break;
        case ConfigSheet.Tasks:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigTask>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigTask>), typeof(ConfigTask));
            }
            AddConfigObjects(m_tasks, (obj as List<ConfigTask>));
            break;
        case ConfigSheet.TimeCosts:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigTimeCost>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigTimeCost>), typeof(ConfigTimeCost));
            }
            m_timeCosts = (obj as List<ConfigTimeCost>);
            break;
        case ConfigSheet.Vehicles:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigVehicle>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigVehicle>), typeof(ConfigVehicle));
            }
            AddConfigObjects(m_vehicles, (obj as List<ConfigVehicle>));
            break;
        case ConfigSheet.Weapons:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigWeapon>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigWeapon>), typeof(ConfigWeapon));
            }
            AddConfigObjects(m_weapons, (obj as List<ConfigWeapon>));
            break;
        case ConfigSheet.Zones:
            if (mode == Mode.Write)
            {
                SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigZone>), jsonArray);
            }else
            {
                obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigZone>), typeof(ConfigZone));
            }
            AddConfigObjects(m_zones, (obj as List<ConfigZone>));
            break;
        // Any ConfigSheet value without a case lands here, including NumSheets, and obj stays
        // null.
        default:
            DebugUtils.Assert(false, "unhandled config type: " + sheet);
            break;
        }      

        // GameConstants is excluded because its case has already written the .json file itself;
        // every other sheet writes whatever ended up in obj to its .cfg path.
        if (mode == Mode.Write && sheet != ConfigSheet.GameConstants)
        {
            ConfigCache.SerializeList(cfgFilename, obj);
        }

    }

    /// <summary>
    /// Builds a new key-to-string table, stores it in the caller's field through ref, and also
    /// makes it the active Language, so the language sheet applied last becomes current.
    /// Dictionary.Add throws ArgumentException on a repeated key, unlike the ID tables, where the
    /// later entry overwrites.
    /// </summary>
    void ApplyLanguageConfig(JSONArray jsonArray, Mode mode, string cfgFilename, ref object obj, ref Dictionary<string, string> language)
    {
        if ( mode == Mode.Write )
        {
            SimpleObjectStream.ReadList(ref obj, typeof(List<ConfigKeyString>), jsonArray);
        }else
        {
            obj = ConfigCache.DeserializeList(cfgFilename, typeof(List<ConfigKeyString>), typeof(ConfigKeyString));
        }
        // A new instance rather than Clear, so code still holding the previous dictionary keeps
        // the old strings.
        language = new Dictionary<string, string>();
        List<ConfigKeyString> keyStrings = (obj as List<ConfigKeyString>);
        for (int i = 0; i < keyStrings.Count; ++i)
        {
            ConfigKeyString cks = keyStrings[i];
            language.Add(cks.Key, cks.TheString);
        }
        
        // Applying any language sheet, in either mode, switches the active table to it.
        m_language = language;
    }
#endregion

    /// <summary>
    /// Upserts a single entry: a second object with the same ID replaces the first. Development
    /// builds report the duplicate first, and the Created check lets this run before a
    /// GameApplication exists.
    /// </summary>
    void AddConfigObject<T>(Dictionary<string, T> dict, T obj) where T : ConfigIfc 
    {
        if ( SingletonMonoPersistent<GameApplication>.Created 
            && SingletonMonoPersistent<GameApplication>.Instance.DevelopmentBuild()
            && dict.ContainsKey(obj.ID) )
        {
            DebugUtils.DevAssert(false, typeof(T).ToString() + " duplicate item: " + obj.ID);
        }
        // Note: releaseBuild - disregard duplicate IDs
        dict[obj.ID] = obj;
    }

    /// <summary>
    /// Clears first so IDs missing from the new list disappear. With duplicates the last one wins:
    /// the list [A(ID "x"), B(ID "x")] leaves "x" mapped to B in both branches; the development
    /// branch only adds the report.
    /// </summary>
    void AddConfigObjects<T>(Dictionary<string, T> dict, List<T> objs) where T : ConfigIfc 
    {
        dict.Clear();

        if ( SingletonMonoPersistent<GameApplication>.Instance.DevelopmentBuild() )
        {
            for ( int i = 0; i < objs.Count; ++i )
            {
                if ( dict.ContainsKey(objs[i].ID) )
                {
                    DebugUtils.DevAssert(false, typeof(T).ToString() + " duplicate item: " + objs[i].ID);
                }
                // Note: releaseBuild - disregard duplicate IDs
                dict[objs[i].ID] = objs[i];
            }
        }else // release non-dev build
        {
            for ( int i = 0; i < objs.Count; ++i )
            {
                dict[objs[i].ID] = objs[i];
            }
        }
    }
    
    /// <summary>
    /// Routes an object by its runtime type: keyed tables upsert by ID, while list tables append
    /// without any duplicate check. Types with no branch here, such as ConfigAchievement and
    /// ConfigKeyString, and null (which fails every is test) fall through to the warning.
    /// </summary>
    public void Add(object obj)
    {
        if (obj is ConfigAbility)
        {
            AddConfigObject(m_abilities, (obj as ConfigAbility));
        }
        else if (obj is ConfigActionCost)
        {
            AddConfigObject(m_actionCosts, (obj as ConfigActionCost));
        }
        else if (obj is ConfigCombatMap)
        {
            AddConfigObject(m_combatMaps, (obj as ConfigCombatMap));
        }
        else if (obj is ConfigCombatTestSetup)
        {
            m_combatTestSetup.Add(obj as ConfigCombatTestSetup);
        }
        else if (obj is ConfigDevicePerf)
        {
            AddConfigObject(m_devicePerfs, (obj as ConfigDevicePerf));
        }
        else if (obj is ConfigDriver)
        {
            AddConfigObject(m_drivers, (obj as ConfigDriver));
        }
        else if (obj is ConfigEnemy)
        {
            AddConfigObject(m_enemies, (obj as ConfigEnemy));
        }
        else if (obj is ConfigItem)
        {
            AddConfigObject(m_items, (obj as ConfigItem));
        }
        else if (obj is ConfigLootBox)
        {
            AddConfigObject(m_lootBoxes, (obj as ConfigLootBox));
        }
        else if (obj is ConfigNodeSlot)
        {
            m_nodeSlots.Add(obj as ConfigNodeSlot);
        }
        else if (obj is ConfigMission)
        {
            AddConfigObject(m_missions, (obj as ConfigMission));
        }
        else if (obj is ConfigPlayerLevel)
        {
            m_playerLevels.Add(obj as ConfigPlayerLevel);
        }
        else if (obj is ConfigProduction)
        {
            m_productions.Add(obj as ConfigProduction);
        }
        else if (obj is ConfigRecipe)
        {
            AddConfigObject(m_recipes, (obj as ConfigRecipe));
        }
        else if (obj is ConfigStoreProduct)
        {
            AddConfigObject(m_storeProducts, (obj as ConfigStoreProduct));
        }
        else if (obj is ConfigTask)
        {
            AddConfigObject(m_tasks, (obj as ConfigTask));
        }
        else if (obj is ConfigTimeCost)
        {
            m_timeCosts.Add(obj as ConfigTimeCost);
        }
        else if (obj is ConfigVehicle)
        {
            AddConfigObject(m_vehicles, (obj as ConfigVehicle));
        }
        else if (obj is ConfigWeapon)
        {
            AddConfigObject(m_weapons, (obj as ConfigWeapon));
        }
        else if (obj is ConfigZone)
        {
            AddConfigObject(m_zones, (obj as ConfigZone));
        }
        else
        {
            Debug.LogWarning("unknown config type "+ (obj == null?"null":obj.GetType().ToString()));
        }
    }

    /// <summary>
    /// A lookup miss or a stored null gives the first entry in the dictionary's enumeration order,
    /// which Dictionary does not define; only an empty table returns default. For example, with
    /// {"a": A}, Get(dict, "zzz") returns A, so callers cannot tell a miss from a hit. Use the
    /// IsA/Has checks when that matters. A null id makes TryGetValue throw.
    /// </summary>
    public T Get<T>(Dictionary<string, T> dict, string id) where T : ConfigIfc
    {
        T config = default(T);
        dict.TryGetValue(id, out config);

        // Don't crash when an item/driver isn't found, e.g. when the user clicks on an item
        // whose id starts with mission. The config is null in this case and will not be used,
        // just make sure that when config is accessed we always check if it is null
        if (config == null) 
        {
            DebugUtils.Assert(dict.Count > 0, typeof(T).ToString() + " config hashtable is empty");
            DebugUtils.DevAssert(false, "not one(0) config " + typeof(T).ToString() + " for: " + id);
            // if none, give first default
            foreach (var kvp in dict)
            {
                return kvp.Value;
            }

            return default(T);
        }

        return config;
    }

    public ConfigVehicle GetVehicle(string vehicleID)
    {
        return Get(m_vehicles, vehicleID);
    }

    /// <summary>
    /// Plain membership test with no fallback and no assert, to be used before GetVehicle when a
    /// missing ID has to be detected.
    /// </summary>
    public bool IsAVehicle(string vehicleID)
    {
        return m_vehicles.ContainsKey(vehicleID);
    }

    public ConfigWeapon GetWeapon(string weaponID)
    {
        return Get(m_weapons, weaponID);
    }

    public bool IsAWeapon(string weaponID)
    {
        return m_weapons.ContainsKey(weaponID);
    }

    public ConfigAbility GetAbility(string abilityID)
    {
        return Get(m_abilities, abilityID);
    }

    public bool IsAnAbility(string abilityID)
    {
        return m_abilities.ContainsKey(abilityID);
    }

    public ConfigCombatMap GetCombatMap(string mapID)
    {
        return Get(m_combatMaps, mapID);
    }

    public ConfigDriver FindDriver(string driverID)
    {
        return m_drivers.Find(d => d.ID == driverID);
    }

    public ConfigDriver GetDriver(string driverID)
    {
        return Get(m_drivers, driverID);
    }

    /// <summary>
    /// perf is null only when the fallback in GetDevicePerf also finds nothing, which means the
    /// table is empty; the level then comes from the constants sheet.
    /// </summary>
    public int GetDevicePerfLevel(string deviceModel)
    {
        ConfigDevicePerf perf = GetDevicePerf(deviceModel);
        if ( perf == null ) {
            return Consts.DefaultPerfLevel;
        }
        return perf.PerfLevel;
    }

    /// <summary>
    /// An unknown model logs a warning and is looked up under a fixed fallback key; if that key is
    /// also missing, Get returns its own first-entry fallback.
    /// </summary>
    public ConfigDevicePerf GetDevicePerf(string deviceModel)
    {
        if ( m_devicePerfs.ContainsKey(deviceModel) )
            return Get(m_devicePerfs, deviceModel);
        
        Debug.LogWarning("Device config not found: "+deviceModel);
        return Get(m_devicePerfs, "iPhone5,1");
    }

    public ConfigItem GetItem(string itemID)
    {
        return Get(m_items, itemID);
    }

    public bool HasItem(string id)
    {
        return m_items.ContainsKey(id);
    }

    /// <summary>
    /// Matches both ID and level and expects exactly one row; reportErrors=false silences only that
    /// count report. For example, with rows (farm,1) and (farm,2), ("farm",2) returns the second;
    /// ("farm",3) returns m_productions[0] whatever its ID, and an empty list throws at that index.
    /// </summary>
    public ConfigProduction GetProduction(string id, int level, bool reportErrors = true)
    {
        DebugUtils.Assert(m_productions.Count > 0, "ConfigProduction list is empty");

        List<ConfigProduction> results = m_productions.FindAll(elem => (elem.ID == id) && (elem.Level == level));
        if ( results.Count != 1 && reportErrors )
        {
            DebugUtils.DevAssert(false, "not one(" + results.Count + ") ConfigProduction for: " + id);
        }
        if ( results.Count > 0 )
        {
            return results[0];
        }

        // be forgiving, return first
        return m_productions[0];
    }

    /// <summary>
    /// Returns the first row in list order whose ProducedResource equals res, even when several
    /// rows match; only zero matches is reported.
    /// </summary>
    public ConfigProduction GetAnyProductionForResource(string res)
    {
        DebugUtils.Assert(m_productions.Count > 0, "m_productions list is empty");

        List<ConfigProduction> results = m_productions.FindAll(elem => (elem.ProducedResource == res));
        if (results.Count <= 0)
        {
            DebugUtils.DevAssert(false, "zero config production for resource: " + res);
        }
        if (results.Count > 0)
        {
            return results[0];
        }

        // be forgiving, return first
        return m_productions[0];
    }

    /// <summary>
    /// The count mismatch is reported only for IDs containing "trade". "trade_port" with two slots
    /// is reported, while "farm" with no slot silently gets m_nodeSlots[0]; in both cases a first
    /// match wins when there is one.
    /// </summary>
    public ConfigNodeSlot GetNodeSlotForProduction(string productionId)
    {
        DebugUtils.Assert(m_nodeSlots.Count > 0, "m_nodeSlots list is empty");

        List<ConfigNodeSlot> results = m_nodeSlots.FindAll(ns => (ns.ProductionID == productionId));

        if ((results.Count != 1) && productionId.IndexOf("trade") != -1)
        {
            DebugUtils.DevAssert(false, "not one(" + results.Count + ") config m_nodeSlots for: " + productionId);
        }
        if ( results.Count > 0 )
        {
            return results[0];
        }

        // be forgiving, return first
        return m_nodeSlots[0];
    }

    public ConfigMission GetMission(string id)
    {
        return Get(m_missions, id);
    }

    public ConfigTask GetTask(string id)
    {
        return Get(m_tasks, id);
    }
    
    public ConfigLootBox GetLootBox(string id)
    {
        return Get(m_lootBoxes, id);
    }
    
    public ConfigEnemy GetEnemy(string id)
    {
        return Get(m_enemies, id);
    }

    public ConfigRecipe GetRecipe(string id)
    {
        return Get(m_recipes, id);
    }

    public ConfigAchievement GetAchievement(string id)
    {
        return Get(m_achievements, id);
    }

    public ConfigActionCost GetActionCost(string id)
    {
        return Get(m_actionCosts, id);
    }

    /// <summary>
    /// Expects the list sorted so that index level-1 holds that level. The clamp keeps out-of-range
    /// input from throwing when the list has rows: with 10 rows, level 15 reads index 9 and level 0
    /// reads index 0, and both DevAsserts then fire because the levels do not match.
    /// </summary>
    public ConfigPlayerLevel GetPlayerLevel(int level)
    {
        DebugUtils.DevAssert(m_playerLevels.Count > (level - 1) && level > 0, " player level array broken (1)");
        int index = Mathf.Clamp(level-1, 0, m_playerLevels.Count - 1);

        ConfigPlayerLevel result = m_playerLevels[index];

        DebugUtils.DevAssert(result.Level == (level), " player level array broken (2)");

        return result;
    }

    public ConfigZone GetZone(string id)
    {
        return Get(m_zones, id);
    }

    public ConfigStoreProduct GetStoreProduct(string id)
    {
        return Get(m_storeProducts, id);
    }
}
