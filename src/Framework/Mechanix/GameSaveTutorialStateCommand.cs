using UnityEngine;

/// <summary>
/// Queues a request that saves the tutorial state; the state is read from StateData when the
/// request is built, so it sends the value current at that moment, not at DoIt time.
/// </summary>
public class GameSaveTutorialStateCommand : GameCommand 
{
	private GameSaveTutorialStateCommand()
	{
	}
	
	public static bool DoIt()
	{
		GameSaveTutorialStateCommand cmd = new GameSaveTutorialStateCommand();

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;

		m_cmdString = "\"cmd\": \"saveTutorialState\"," + 
						"\"state\": \"" + StateData.Inst.TutorialState + "\"";

		return true;
	}

	public override bool OnResponse(Boomlagoon.JSON.JSONObject jobj)
	{
		return true;
	}
}
