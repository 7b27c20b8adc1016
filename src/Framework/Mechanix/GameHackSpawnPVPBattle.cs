/// <summary>
/// Queues a debug request to start a PVP battle against a player id, sent as rivalUid; Verify is
/// checked in DoIt and again in OnRequest, where false stops the request.
/// </summary>
public class GameHackSpawnPVPBattle : GameCommand
{
	private string m_playerID;

	private GameHackSpawnPVPBattle(string playerID)
	{
		m_playerID = playerID;
	}
	
	public static bool DoIt(string playerID)
	{
		GameHackSpawnPVPBattle cmd = new GameHackSpawnPVPBattle(playerID);
		if (!Verify())
			return false;

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"hackSpawnPVPBattle\"," +
				"\"rivalUid\": \"" + m_playerID + "\"";
		if (!Verify())
			return false;

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}

	public static bool Verify()
	{
		return true;
	}
}
