using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Queues a request marking battle results as seen by their UIDs, sent as a JSON array; local state
/// is not touched and any reply succeeds.
/// </summary>
public class GameMarkBattleResultsSeen : GameCommand
{
	private List<string> m_UIDs;

	private GameMarkBattleResultsSeen(List<string> uids)
	{
		m_UIDs = uids;
	}
	
	public static bool DoIt(List<string> uids)
	{
		GameMarkBattleResultsSeen cmd = new GameMarkBattleResultsSeen(uids);
		if (!Verify())
			return false;

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;

		// The list is the caller's own instance, read when the request is built rather than in
		// DoIt, so changes made to it after DoIt are sent too.
		m_cmdString =
			"\"cmd\": \"markBattleResultsSeen\"," + 
			"\"battleResultUids\": " + Utilities.StringsToJSONArray(m_UIDs);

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
