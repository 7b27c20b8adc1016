/*
 * Asks the server for the asset bundle list that matches the current bundle version, then hands
 * the returned array to the application's AssetBundleManager. DoIt only builds and enqueues the
 * command. OnRequest stores the sequence id and writes the request fields. OnResponse takes the
 * reply apart.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class GameGetAssetBundlesCommand : GameCommand
{
    GameGetAssetBundlesCommand() {}

    /// <summary>
    /// The suffix is added to the requested version only in Nightly build mode. For example, with
    /// build number 120, version "5" is requested as "5_n120".
    /// </summary>
    public static string NightlySuffix
    {
        get
        {
            return "_n" + BuildNumber.Number;
        }
    }

    public static bool DoIt()
    {
        GameGetAssetBundlesCommand cmd = new GameGetAssetBundlesCommand();
        if (!cmd.Verify())
            return false;

        if (false == GameCommandQueue.Instance.Enqueue(cmd))
            return false;

        return true;
    }

    public override bool OnRequest(int seqId)
    {      
        string suffix = string.Empty;
        if (SingletonMonoPersistent<GameApplication>.Instance.BuildMode == BuildMode.Nightly)
        {
            suffix = NightlySuffix;
        }
        
        m_seq = seqId;
        // The request fields are written without enclosing braces, as in the other commands.
        m_cmdString = @"""cmd"": ""getAssetBundles"",""version"": """ + CurrentBundleVersion.Version + suffix + @"""";

        if (!Verify()) return false;
        return true;
    }

    public override bool OnResponse(JSONObject jobj)
    {
        // A reply with no cmdResponse, or one for a different command, is accepted and nothing
        // changes. The only failure is a getAssetBundles reply that lacks assetBundles.
        if (jobj.ContainsKey("cmdResponse"))
        {
            if (jobj.GetString("cmdResponse") == "getAssetBundles")
            {
                if (jobj.ContainsKey("assetBundles"))
                {
                    SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.SetAssetBundles(jobj.GetArray("assetBundles"));
                }
                else
                {
                    DebugUtils.Assert(false, "getAssetBundles response doesn't parse");
                    return false;
                }
            }
        }
        return true;
    }

    bool Verify()
    {
        return true;
    }
}
