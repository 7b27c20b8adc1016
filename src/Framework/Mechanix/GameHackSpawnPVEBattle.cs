/// <summary>
/// Queues a debug request to spawn a PVE battle at a node; Verify runs both before enqueueing and
/// when the request is built, and returns true here.
/// </summary>
public class GameHackSpawnPVEBattle : GameCommand
{
	private string m_nodeId;

	private GameHackSpawnPVEBattle(string nodeId)
	{
		m_nodeId = nodeId;
	}
	
	public static bool DoIt(string nodeId)
	{
		GameHackSpawnPVEBattle cmd = new GameHackSpawnPVEBattle(nodeId);
		// The command object is created before the check, so a failed check simply discards it.
		if (!Verify())
			return false;

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"hackSpawnPVEBattle\"," +
				"\"nodeId\": \"" + m_nodeId + "\"";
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
