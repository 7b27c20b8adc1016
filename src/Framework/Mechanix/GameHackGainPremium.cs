/// <summary>
/// Queues a debug premium-currency grant and raises the local premium balance by the same amount
/// straight after a successful enqueue; every reply is accepted.
/// </summary>
public class GameHackGainPremium : GameCommand
{
	private int m_amount;

	private GameHackGainPremium(int amount)
	{
		m_amount = amount;
	}
	
	public static bool DoIt(int amount)
	{
		GameHackGainPremium cmd = new GameHackGainPremium(amount);

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		StateWallet.Inst.Premium += amount;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"hackGainPremium\"," +
				"\"amount\": " + m_amount;

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}
}
