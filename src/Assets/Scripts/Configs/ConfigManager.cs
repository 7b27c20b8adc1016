/*
 * Loads game configuration from two sources. ConfigManager is a lazily created singleton that
 * holds the config data and the street map, and it can read the map from a bundled binary resource
 * or from JSON. SpreadsheetConnector runs one coroutine per spreadsheet tab, and each coroutine
 * downloads its tab as JSON and writes it into ConfigManager's data. Reflection fills constants,
 * and dictionaries hold the language strings. A shared static counter tracks how many tabs are
 * still pending. When the last tab succeeds, the counter fires ConfigManager.LoadingDone, which
 * marks the data loaded and runs platform setup.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Boomlagoon.JSON;
using LitJson;

public class ConfigManager
{
    /// <summary>
    /// Resources.Load takes this name without an extension, so the asset must sit in a Resources
    /// folder as a TextAsset under exactly this name.
    /// </summary>
    public static readonly string StreetMapFileName = "StreetMap";

    ConfigData		m_configData = new ConfigData();
    ConfigMap		m_configMap = new ConfigMap();

    /// <summary>
    /// Only LoadingDone sets this to true. A new instance from HardReset starts as false again.
    /// </summary>
    bool			m_isLoaded;

    public ConfigData			ConfigData { get { return m_configData; } }
    public ConfigMap			ConfigMap { get { return m_configMap; } }
    public bool					IsLoaded { get { return m_isLoaded; } }

    private static ConfigManager sm_instance;

    /// <summary>
    /// Lets callers test for the singleton without creating it as a side effect, unlike Instance.
    /// </summary>
    public static bool Created { get { return sm_instance != null; } }

    public static ConfigManager Instance
    {
        get
        {
            // The instance is created on first access, so code that reads Instance before any load
            // gets empty ConfigData and ConfigMap objects.
            if (sm_instance == null)
            {
                sm_instance = new ConfigManager();
            }
            return sm_instance;
        }
    }

    //-----------------------------------------------
    private ConfigManager()
    {
    }

    //-----------------------------------------------
    public static void HardReset()
    {
        // Replaces the instance with fresh ConfigData and ConfigMap objects and sets IsLoaded back
        // to false. Code still holding references to the old objects keeps seeing the old data.
        sm_instance = new ConfigManager();
    }

    //-----------------------------------------------
    public void LoadLocalMap()
    {
        // The `as` cast gives null if the asset is missing or is not a TextAsset, and the assert
        // reports that case.
        var mapRes = Resources.Load(StreetMapFileName) as TextAsset;
        DebugUtils.Assert(mapRes != null, "couldn't load node file");

        MemoryStream stream = new MemoryStream(mapRes.bytes);

        // Deserialises into the existing m_configMap object rather than creating a new one, so
        // ConfigMap references handed out earlier stay valid.
        bool ok = ObjectStream.Read(m_configMap, stream);

        DebugUtils.Assert(ok, "couldn't load save game");
    }

    //-----------------------------------------------
    public void LoadingDone()
    {
        // The Android performance setup runs only when that hub already exists. The store hub, by
        // contrast, is created on demand through Instance.
        if (SingletonMono<AndroidHub>.Created)
        {
            SingletonMono<AndroidHub>.Instance.InitAndroidPerf();
        }

        SingletonMonoPersistent<StoreHub>.Instance.Init();

        // The flag is set after the store init, so a throw from StoreHub.Init leaves IsLoaded
        // false.
        m_isLoaded = true;

        if (SingletonMonoPersistent<GameApplication>.Instance.IsiPadPro)
        {
            // The 2 is an index into the project's Quality Settings list. It is applied only on
            // iPad Pro.
            QualitySettings.SetQualityLevel(2);
        }
    }

    //-----------------------------------------------
    public void LoadMapJson(JSONObject jsonObj)
    {
        // Alternative to LoadLocalMap that reads the same m_configMap from an already parsed JSON
        // object.
        bool ok = ObjectStream.ReadJson(m_configMap, jsonObj);
        DebugUtils.Assert(ok, "couldn't load from json");
    }
}

[ExecuteInEditMode]
public partial class SpreadsheetConnector : SingletonMono<SpreadsheetConnector>
{
    static readonly string WebServiceURL = "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";
    public static string SheetID = "YOUR_SHEET_ID";
    static readonly string Password = "YOUR_PASSWORD";

    /// <summary>
    /// Download timeout in seconds, measured per sheet from the moment its request starts.
    /// </summary>
    const int WaitTime = 60;

    public enum SheetLoadState
    {
        Error,
        Idle,
        Loading
    }

    string m_currentStatus;
    /// <summary>
    /// Number of sheets still expected to succeed, or -1 when no load is pending. It is static and
    /// shared by every sheet coroutine.
    /// </summary>
    public static int m_loadCount = -1;
    /// <summary>
    /// Shared by all sheet coroutines. Any one of them can set Error, and LoadCombatSheets refuses
    /// to start unless this is Idle.
    /// </summary>
    public static SheetLoadState m_loadingState = SheetLoadState.Idle;

    /// <summary>
    /// Holds the rows of the sheet being parsed. Assignment and ParseData run in the same frame
    /// with no yield between them, so concurrent coroutines do not interleave on it.
    /// </summary>
    static JsonData[] m_ssObjects;

    protected void Start()
    {
        // Clears an Error state left by an earlier load when this component starts.
        m_loadingState = SheetLoadState.Idle;
    }

    protected void Update()
    {}	

    //-------------------------------------------------------------------
    public delegate void LoadingDoneCallback();

    /// <summary>
    /// A single static slot, overwritten by each LoadCombatSheets call and invoked by
    /// FinishedSuccess once the count reaches zero.
    /// </summary>
    public static LoadingDoneCallback loadingDoneCallback;

    // call this in-game to load all combat sheets
    public void LoadCombatSheets()
    {
        // A load is skipped unless the state is Idle. For example, after a connection error the
        // state stays Error until Start or FinishedWithErrors resets it.
        if (m_loadingState != SheetLoadState.Idle)
            return;

        // also load local map here
        ConfigManager.Instance.LoadLocalMap();

        // The local map is read synchronously before any download starts, and the callback is set
        // before the coroutines that can invoke it.
        loadingDoneCallback = ConfigManager.Instance.LoadingDone;

        // The count must equal the number of coroutines started below: 12 for the combat scene and
        // 34 otherwise.
        m_loadCount = (GameApplication.LevelToLoad == Scenes.Combat) ? 12 : 34;
        if (GameApplication.LevelToLoad == Scenes.Combat)
        {
            for (int sheetIndex = 0; sheetIndex < 12; ++sheetIndex)
            {
                // The loop turns each index into a sheet name through the enum's ToString. Each
                // sheet waits as many seconds as its index, so sheet 0 starts at once and sheet 11
                // starts after 11 seconds.
                StartCoroutine(GetSheetData(((ConfigData.ConfigSheetCombat)sheetIndex).ToString(), (float)sheetIndex));
            }
        }
        else
        {
            for (int sheetIndex = 0; sheetIndex < 34; ++sheetIndex)
            {
                StartCoroutine(GetSheetData(((ConfigData.ConfigSheetAll)sheetIndex).ToString(), (float)sheetIndex));
            }
        }

    }

    //-------------------------------------------------------------------
    static string CreateConnectionString(string sheetName)
    {
        // Builds the request as the service URL plus ssid, sheet, pass and action query
        // parameters. The values are appended as they are, without escaping.
        return WebServiceURL + "?ssid=" + SheetID + "&sheet=" + sheetName + "&pass=" + Password + "&action=GetData";
    }

    //-------------------------------------------------------------------
    static void LogWarning(string warning)
    {
    }

    public static void FinishedWithErrors()
    {
        // Resets the state to Idle without touching m_loadCount or firing the callback.
        m_loadingState = SheetLoadState.Idle;
    }

    public static void FinishedSuccess()
    {
        // Each successful sheet decrements the count. With 12 combat sheets, the twelfth success
        // brings it to 0, resets the state and count to Idle and -1, and calls
        // loadingDoneCallback. A sheet that exits early on an error never decrements.
        m_loadCount--;
        if (m_loadCount <= 0)
        {
            m_loadingState = SheetLoadState.Idle;
            m_loadCount = -1;
            loadingDoneCallback();
        }
    }

    //-------------------------------------------------------------------
    public static IEnumerator GetSheetData(string sheetName, float waitTime)
    {
        // The stagger delay uses realtimeSinceStartup, so it runs the same when Time.timeScale is
        // zero.
        float waitEndTime = Time.realtimeSinceStartup + waitTime;
        while (Time.realtimeSinceStartup < waitEndTime)
        {
            yield return null;
        }

        // Create connection string with given sheet name
        string connectionString = CreateConnectionString(sheetName);

        // Use WWW class to execute download
        WWW www = new WWW(connectionString);

        // check for timing out connection
        float elapsedTime = 0.0f;
        while (!www.isDone)
        {
            // Unlike the stagger delay, the timeout adds up deltaTime, so it follows the game
            // clock. It ends once 60 seconds have added up while the request is still not done.
            elapsedTime += Time.deltaTime;

            if (elapsedTime >= WaitTime)
            {
                m_loadingState = SheetLoadState.Error;
                break;
            }
            yield return null;
        }
        // This covers both a timed-out request, which is still not done after the break, and a
        // finished request that reports an error.
        if (!www.isDone || !string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Connection error after" + elapsedTime.ToString() + "seconds: " + www.error);
            m_loadingState = SheetLoadState.Error;
            yield break;
        }

        string response = www.text;
        // The service reports a bad password as a JSON string body, which is matched exactly here,
        // quotes included.
        if (response == "\"Incorrect Password.\"")
        {
            Debug.LogError("Connection error: Incorrect Password.");
            m_loadingState = SheetLoadState.Error;
            yield break;
        }
        try
        {
            // The response must be a top-level JSON array of row objects. ParseData and the
            // parsers below index each row by its column header, such as "Constant" or "Key".
            m_ssObjects = JsonMapper.ToObject<JsonData[]>(response);
        }
        catch
        {
            Debug.LogError("Data error: could not parse retrieved data as json. [Sheet: [ " + sheetName + " ]");
            m_loadingState = SheetLoadState.Error;
            yield break;
        }

        ParseData(m_ssObjects, sheetName);

        // This reads the shared state. An Error set by another sheet's coroutine therefore routes
        // this sheet to FinishedWithErrors, which resets the state to Idle without decrementing
        // the count.
        if (m_loadingState == SheetLoadState.Error)
        {
            FinishedWithErrors();
        }
        else
        {
            FinishedSuccess();
        }
    }

    //-------------------------------------------------------------------
    static void ParseData(JsonData[] data, string sheetName)
    {
        // Combat sheet names come from ConfigSheetCombat but are parsed as ConfigSheetAll, so
        // every combat name must also exist there. Enum.Parse throws ArgumentException for a name
        // it does not know.
        var tabType = (ConfigData.ConfigSheetAll)System.Enum.Parse(typeof(ConfigData.ConfigSheetAll), sheetName);
        switch (tabType)
        {
            case ConfigData.ConfigSheetAll.Abilities:
                {
                    Parse<ConfigAbility>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Achievements:
                {
                    Parse<ConfigAchievement>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.ActionCosts:
                {
                    Parse<ConfigActionCost>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Battles:
                {
                    // Battles and GameConstants have their own handlers instead of the generic
                    // Parse<T>.
                    ParseBattles(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Drivers:
                {
                    Parse<ConfigDriver>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.GameConstants:
                {
                    ParseConstants(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.CombatMaps:
                {
                    Parse<ConfigCombatMap>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.CombatTestSetup:
                {
                    Parse<ConfigCombatTestSetup>(data);
                    break;
                }

            case ConfigData.ConfigSheetAll.DevicePerfs:
                {
                    Parse<ConfigDevicePerf>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Enemies:
                {
                    Parse<ConfigEnemy>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Items:
                {
                    Parse<ConfigItem>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.LangEnglish:
                {
                    // Each language tab fills its own dictionary from ConfigData, selected by the
                    // tab type.
                    var lang = ConfigManager.Instance.ConfigData.LangEnglish;
                    ParseLanguage(data, tabType.ToString(), ref lang);
                    break;
                }

            case ConfigData.ConfigSheetAll.LangGerman:
                {
                    var lang = ConfigManager.Instance.ConfigData.LangGerman;
                    ParseLanguage(data, tabType.ToString(), ref lang);
                    break;
                }

            case ConfigData.ConfigSheetAll.LangItalian:
                {
                    var lang = ConfigManager.Instance.ConfigData.LangItalian;
                    ParseLanguage(data, tabType.ToString(), ref lang);
                    break;
                }

            case ConfigData.ConfigSheetAll.LangSpanish:
                {
                    var lang = ConfigManager.Instance.ConfigData.LangSpanish;
                    ParseLanguage(data, tabType.ToString(), ref lang);
                    break;
                }

            case ConfigData.ConfigSheetAll.LangPortuguese:
                {
                    var lang = ConfigManager.Instance.ConfigData.LangPortuguese;
                    ParseLanguage(data, tabType.ToString(), ref lang);
                    break;
                }

            case ConfigData.ConfigSheetAll.LangTurkish:
                {
                    var lang = ConfigManager.Instance.ConfigData.LangTurkish;
                    ParseLanguage(data, tabType.ToString(), ref lang);
                    break;
                }

            case ConfigData.ConfigSheetAll.LangRussian:
                {
                    var lang = ConfigManager.Instance.ConfigData.LangRussian;
                    ParseLanguage(data, tabType.ToString(), ref lang);
                    break;
                }

            case ConfigData.ConfigSheetAll.LangFrench:
                {
                    var lang = ConfigManager.Instance.ConfigData.LangFrench;
                    ParseLanguage(data, tabType.ToString(), ref lang);
                    break;
                }

            case ConfigData.ConfigSheetAll.LootBoxes:
                {
                    Parse<ConfigLootBox>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Missions:
                {
                    Parse<ConfigMission>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.NodeSlots:
                {
                    Parse<ConfigNodeSlot>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.PlayerLevels:
                {
                    Parse<ConfigPlayerLevel>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Production:
                {
                    Parse<ConfigProduction>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.StoreProducts:
                {
                    Parse<ConfigStoreProduct>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Tasks:
                {
                    Parse<ConfigTask>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Recipes:
                {
                    Parse<ConfigRecipe>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.TimeCosts:
                {
                    Parse<ConfigTimeCost>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Vehicles:
                {
                    Parse<ConfigVehicle>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Weapons:
                {
                    Parse<ConfigWeapon>(data);
                    break;
                }
            case ConfigData.ConfigSheetAll.Zones:
                {
                    Parse<ConfigZone>(data);
                    break;
                }
            default:
                {
                    // Only reachable for ConfigSheetAll values that have no case above.
                    Debug.LogWarning("unknown sheet type " + tabType);
                    break;
                }
        }
    }

    //-------------------------------------------------------------------
    static string ToFieldName(string field)
    {
        try
        {
            // Turns a sheet name into the field naming used by the config classes, for example
            // "MaxHealth" becomes "m_maxHealth".
            return "m_" + field.Substring(0, 1).ToLower() + field.Substring(1);
        }
        catch (System.ArgumentOutOfRangeException)
        {
            // An empty cell makes Substring(0, 1) throw ArgumentOutOfRangeException. The returned
            // placeholder name then goes to the GetField lookup in ParseConstants.
            Debug.LogWarning("null cell in sheet for field name");
            return "Cant_Parse_Field_Probably_Null_Element_In_Sheet";
        }
    }

    //-------------------------------------------------------------------
    // writes the spredsheet values into ConfigConsts
    static void ParseConstants(JsonData[] data)
    {
        // Fields are found on the runtime type of the Consts object and written back into that
        // same object.
        var consts = ConfigManager.Instance.ConfigData.Consts;
        var type = consts.GetType();
        for (int i = 0; i < data.Length; ++i)
        {
            // Each row gives the constant's name in its "Constant" column and the text to assign
            // in its "Value" column.
            string fieldString = data[i]["Constant"].ToString();
            fieldString = ToFieldName(fieldString);

            // The lookup also matches non-public fields and ignores case, so "m_MaxHealth" would
            // find the field m_maxHealth too.
            var fieldInfo = type.GetField(fieldString, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance);

            if (fieldInfo != null)
            {
                AssignValue(fieldInfo, consts, data[i]["Value"].ToString());
            }
            else
            {
                LogWarning("Parsing spreadsheet: in class - can't find field: " + fieldString);
            }

        }
    }

    //-------------------------------------------------------------------
    static void AssignValue(System.Reflection.FieldInfo fieldInfo, object obj, string value)
    {
        object finalValue = null;
        if (fieldInfo.FieldType.IsEnum)
        {
            // Enum.Parse is called without ignoreCase here, so the sheet text must match an enum
            // member name exactly, or be a number.
            finalValue = System.Enum.Parse(fieldInfo.FieldType, value);
        }
        else if (fieldInfo.FieldType == typeof(bool))
        {
            finalValue = bool.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.String))
        {
            finalValue = value.ToString();
        }
        else if (fieldInfo.FieldType == typeof(System.Single))
        {
            // The Parse calls use the current culture, so decimal separators follow the device
            // setting, and malformed text throws a FormatException.
            finalValue = float.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.Int32))
        {
            finalValue = int.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.UInt32))
        {
            finalValue = uint.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.Int64))
        {
            finalValue = System.Int64.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.Int16))
        {
            finalValue = System.Int16.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.Byte))
        {
            finalValue = System.Byte.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.SByte))
        {
            finalValue = System.SByte.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.Char))
        {
            finalValue = System.Char.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.Decimal))
        {
            finalValue = System.Decimal.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.Double))
        {
            finalValue = System.Double.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.UInt64))
        {
            finalValue = System.UInt64.Parse(value);
        }
        else if (fieldInfo.FieldType == typeof(System.UInt16))
        {
            finalValue = System.UInt16.Parse(value);
        }
        // The type chain above leaves finalValue null for any field type it does not list, and
        // this assert reports that.
        DebugUtils.Assert(finalValue != null, "Value of unknown type");
        fieldInfo.SetValue(obj, finalValue);
    }

    //-------------------------------------------------------------------
    static void ParseLanguage(JsonData[] data, string languageName, ref Dictionary<string, string> language)
    {
        // After filling the dictionary, the method also stores it in ConfigData.Language, so that
        // property ends up holding whichever language tab was parsed last.
        var configData = ConfigManager.Instance.ConfigData;

        // Instead of reflection just add the values manually, since the keyname is insufficiently automatable.
        for (int i = 0; i < data.Length; i++)
        {
            // Each row supplies its lookup key in the "Key" column and its text in the "String"
            // column.
            string key = data[i]["Key"].ToString();
            string valueEnglish = data[i]["String"].ToString();

            // The assert reports a repeated key. Dictionary.Add on the next line also throws
            // ArgumentException for that key.
            if (language.ContainsKey(key))
            {
                DebugUtils.Assert(false, "Duplicate localization key: " + key);
            }

            language.Add(key, valueEnglish);
        }

        // Finally store the map in
        configData.Language = language;
    }

    //-------------------------------------------------------------------
    static void ParseBattles(JsonData[] data)
    {
    }
}
