/******************************************************************************

Design goals: handle JSON request, batching and results, in a way that we can verify.

******************************************************************************/
using UnityEngine;
using Boomlagoon.JSON;

public abstract class GameCommand
{
	/// <summary>
	/// Stays -1 until OnRequest stores a number from GameCommandQueue, whose numbers start at 1.
	/// </summary>
	protected int m_seq = -1;
	/// <summary>
	/// A JSON member list without braces; the queue wraps it with the seq member.
	/// </summary>
	protected string m_cmdString = string.Empty;

	protected GameCommand() { }

	public int SeqId { get { return m_seq; } }
	public virtual bool IsBlocking { get { return false; } }
	/// <summary>
	/// When true, the queue sends this command alone and refuses new commands while it is queued.
	/// </summary>
	public virtual bool RequiresState { get { return false;  } }
	public string CmdString { get { return m_cmdString; } }

	abstract public bool OnRequest(int seqId);
	abstract public bool OnResponse(JSONObject jobj);

	override public string ToString()
	{
		return base.ToString() + " " + m_seq + " " + m_cmdString;
	}
}
