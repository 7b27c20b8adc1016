/*
 * Decides whether this player runs in developer mode. It checks the reply's magic value as a
 * BCrypt hash of the player's UID joined with a key that is rebuilt locally, and writes the result
 * to GameApplication.IsDeveloper.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Text;

public class GameGetDeveloperMagicCommand : GameCommand
{
    GameGetDeveloperMagicCommand() {}

    public static bool DoIt()
    {
        GameGetDeveloperMagicCommand cmd = new GameGetDeveloperMagicCommand();

        if (false == GameCommandQueue.Instance.Enqueue(cmd))
            return false;

        return true;
    }

    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        m_cmdString = @"""cmd"": ""getDeveloperMagic""";
        return true;
    }

    public override bool OnResponse(JSONObject jobj)
    {
       const uint baseMsg = 307434119;

        // baseMsg is subtracted from each uint, and its four bytes go into innerArray in the order
        // the assignments below give. The bytes are then read as ASCII to form the key that is
        // appended to the UID.
        uint[] encodedMessage = { 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u };
        byte[] innerArray = new byte[encodedMessage.Length * 4];
        for(int i = 0; i < encodedMessage.Length; i++)
        {
            uint val = encodedMessage[i] - baseMsg;
            innerArray[i * 4 + 0] = (byte)((val >> 0) & 0xFF);
            innerArray[i * 4 + 1] = (byte)((val >> 8) & 0xFF);
            innerArray[i * 4 + 2] = (byte)((val >> 24) & 0xFF);
            innerArray[i * 4 + 3] = (byte)((val >> 16) & 0xFF);
        }   
        string underKey = Encoding.ASCII.GetString(innerArray);
        // If magic is absent, or the HTTP client that supplies PlayerUID hasn't been created,
        // IsDeveloper keeps its current value.
        if (jobj.ContainsKey("magic") && SingletonMonoPersistent<GameHTTPClient>.Created)
        {
            string magic = jobj.GetString("magic");
            SingletonMonoPersistent<GameApplication>.Instance.IsDeveloper = BCrypt.Net.BCrypt.Verify(SingletonMonoPersistent<GameHTTPClient>.Instance.PlayerUID + underKey, magic);
        }
        return true;
    }
}
