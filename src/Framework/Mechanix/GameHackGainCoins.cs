/// <summary>
/// Queues a debug coin grant and adds the same amount to the local wallet at once, without waiting
/// for the server; the reply is ignored.
/// </summary>
public class GameHackGainCoins : GameCommand
{
	private int m_amount;

	private GameHackGainCoins(int amount)
	{
		m_amount = amount;
	}
	
	public static bool DoIt(int amount)
	{
		GameHackGainCoins cmd = new GameHackGainCoins(amount);

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		// Runs only after a successful enqueue, so a refused command leaves coins unchanged.
		StateWallet.Inst.Coins += amount;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;
		m_cmdString = "\"cmd\": \"hackGainCoins\"," +
				"\"amount\": " + m_amount;

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}
}
