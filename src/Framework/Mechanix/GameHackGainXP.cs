/// <summary>
/// Queues a debug XP grant; once the queue accepts it, local XP rises by the amount right away, and
/// the server reply is accepted unchecked.
/// </summary>
public class GameHackGainXP : GameCommand
{
	private int m_amount;

	private GameHackGainXP(int amount)
	{
		m_amount = amount;
	}
	
	public static bool DoIt(int amount)
	{
		GameHackGainXP cmd = new GameHackGainXP(amount);

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		StateData.Inst.XP += amount;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"hackGainXp\"," +
				"\"amount\": " + m_amount;

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}
}
