/*
 * Keeps the local config sheets in step with the server, compared by hash. OnRequest sends the
 * stored hash of each sheet the language filter allows. OnResponse keeps the reply in the static
 * m_configJsons and sets ConfigsPending. Later, ParseConfigs writes the sheets that changed and
 * their new hashes, then calls LoadingDone. StartReadingConfigs and ParseConfigs set and clear the
 * ReadingConfigs flag around this work.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class GameGetGameConfigCommand : GameCommand
{
    GameGetGameConfigCommand() {}
    /// <summary>
    /// OnResponse sets this on one instance, and the static ParseConfigs reads it. ParseConfigs
    /// asserts that it was set first.
    /// </summary>
    static JSONObject m_configJsons = null;


    public static bool DoIt()
    {
        GameGetGameConfigCommand cmd = new GameGetGameConfigCommand();

        if (false == GameCommandQueue.Instance.Enqueue(cmd))
            return false;

        return true;
    }

    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        m_cmdString = @"""cmd"": ""getGameConfig"", ""filter"": [";
        string separator = string.Empty;
        // Walks sheet indices 0 to 29 and takes each name from the ConfigSheet enum.
        // ConfigSheetHash uses the same index.
        for (int i = 0; i < 30; ++i)
        {
            string name = ((ConfigData.ConfigSheet)i).ToString();
            if (!ConfigData.LanguageSheetFilter(name))
            {
                continue;
            }
            string hash = StateManager.Instance.Settings.ConfigSheetHash[i];
            // A sheet whose local file is missing is sent with an empty hash, even if a hash is
            // stored for it.
            if (!ConfigData.Inst.ConfigFileExists(name))
            {
                hash = null;
            }
            // separator is empty for the first sheet kept and a comma after that, so the list
            // never starts with a comma.
            m_cmdString += separator + @" { ""name"": """ + name + @""", ""hash"": """ + (hash == null ? string.Empty : hash) + @""" }";
            separator = @",";
        }
        m_cmdString += @"]";
        return true;
    }


    public override bool OnResponse(JSONObject jobj)
    {
        AnalyticsHub.LogBeginProfile(AnalyticsHub.ProfileEnum.GetConfigs);
        if (jobj.ContainsKey("cmdResponse"))
        {
            // A reply for another command, or one without configs, returns false before
            // LogEndProfile is reached.
            if (jobj.GetString("cmdResponse") != "getGameConfig")
            {
                return false;
            }
            if (false == jobj.ContainsKey("configs"))
            {
                return false;
            }
            m_configJsons = jobj;    

            // tell configs download finished
            SingletonMonoPersistent<GameApplication>.Instance.ConfigsPending = true;
        }
        else
        {
            // If no change in config version, we still need to tell config manager loading is DONE
            ConfigManager.Instance.LoadingDone();
        }
        AnalyticsHub.LogEndProfile(AnalyticsHub.ProfileEnum.GetConfigs);
        return true;
    }

    public static void StartReadingConfigs()
    {
        // If ReadingConfigs is still set, an earlier ParseConfigs never finished. In that case, or
        // when the cached config version is empty or differs from ConfigData's, the settings are
        // reset before the flag is set and saved again.
        if (StateManager.Instance.Settings.ReadingConfigs ||
            string.IsNullOrEmpty(StateManager.Instance.Settings.CachedConfigVersion) ||
            !StateManager.Instance.Settings.CachedConfigVersion.Equals(ConfigData.Inst.CachedConfigVersion()))
        {
            StateManager.Instance.Settings.ResetSettings();
        }
        StateManager.Instance.Settings.ReadingConfigs = true;
        StateManager.Instance.SaveSettings();
    }

    public static void ParseConfigs()
    {
        JSONObject jobj = m_configJsons;
        DebugUtils.Assert(jobj != null, "jobj");

        JSONArray jarrConfigs = jobj.GetArray("configs");
        foreach (JSONValue jval in jarrConfigs)
        {
            string name = jval.Obj.GetString("name");

            string hash = jval.Obj.GetString("hash");
            DebugUtils.Assert(!string.IsNullOrEmpty(hash), "config for " + name + " not retrieved");

            JSONArray childJarr = null;
            if (jval.Obj.ContainsKey("config"))
            {
                childJarr = jval.Obj.GetArray("config");
            }

            ConfigData.ConfigSheet sheet = Utilities.EnumParse<ConfigData.ConfigSheet>(name);

            // A sheet is rewritten only when its hash changed or its file is missing. A reply
            // without a config array passes null to ApplyConfig. The new hash is stored only after
            // ApplyConfig returns.
            if (StateManager.Instance.Settings.ConfigSheetHash[(int)sheet] != hash ||
                !ConfigData.Inst.ConfigFileExists(sheet.ToString()))
            {
                ConfigData.Inst.ApplyConfig(childJarr, sheet, ConfigData.Mode.Write, false);
                
                StateManager.Instance.Settings.ConfigSheetHash[(int)sheet] = hash;
            }
        }
        StateManager.Instance.Settings.CachedConfigVersion = ConfigData.Inst.CachedConfigVersion();
        //Once all configs are parsed
        StateManager.Instance.Settings.ReadingConfigs = false;
        StateManager.Instance.SaveSettings();
        ConfigManager.Instance.LoadingDone();
    }
}
