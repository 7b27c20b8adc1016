using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues a request that marks messages seen by UID and drops those messages from the local message
/// list once the queue has accepted it; the server reply is not inspected.
/// </summary>
public class GameMarkMessagesSeen : GameCommand
{
	private List<string> m_UIDs;

	private GameMarkMessagesSeen(List<string> uids)
	{
		m_UIDs = uids;
	}
	
	public static bool DoIt(List<string> uids)
	{
		GameMarkMessagesSeen cmd = new GameMarkMessagesSeen(uids);
		if (!Verify())
			return false;

		if (!GameCommandQueue.Instance.Enqueue(cmd))
			return false;

		// Walks backwards so RemoveAt does not shift unvisited entries; for uids [a, c] and
		// entries [a, b, c], indices 2 and 0 are removed, leaving [b].
		for (int ii = StateManager.Instance.Messages.Entries.Count-1; ii >= 0; ii--)
		{
			StateMessage msg = StateManager.Instance.Messages.Entries[ii];
			// Find returns null when no uid matches, so a message whose UID is empty never counts
			// as listed.
			if (!String.IsNullOrEmpty(uids.Find(m => m == msg.UID)))
			{
				StateManager.Instance.Messages.Entries.RemoveAt(ii);
			}
		}

		return true;
	}

	public override bool OnRequest(int seqId)
	{
		m_seq = seqId;

		m_cmdString =
			"\"cmd\": \"markMessagesSeen\"," + 
			"\"messageUids\": " + Utilities.StringsToJSONArray(m_UIDs);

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
