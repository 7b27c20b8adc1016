/*
 * Batches queued game commands into HTTP requests and routes the replies back. DoIt methods call
 * Enqueue. Update, when the client is idle, serialises queued commands into one request and moves
 * each one to the in-flight list. OnCommandResponse pops in-flight commands in order as their
 * results arrive and applies player state deltas. While nothing is queued it also sends periodic
 * refresh commands, and a client error or failure reloads the connection-reset scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;

public class GameCommandQueue
{
	/// <summary>
	/// When this is off, Update returns at once and queued commands are not sent.
	/// </summary>
	public static TweakableBool sm_twEnableCommands = new TweakableBool("Server.Enable Commands", true);
	public static TweakableBool sm_twLogResponse = new TweakableBool("Server.Log Respsonse", true);

	private List<GameCommand>	m_commandsEnqueued = new List<GameCommand>();
	private List<GameCommand>	m_commandsInFlight = new List<GameCommand>();
	/// <summary>
	/// Reset does not clear this. IncSeq makes the first number 1, which is why the response
	/// handler treats a seq of 1 or more as a command reply.
	/// </summary>
	private int					m_currentSeq;

	private static GameCommandQueue m_instance;
	private const int HeartBeatTime = 120;
	DateTime m_hearBeatTime = DateTime.UtcNow;

	private GameCommandQueue()
	{
	}

	public bool Empty { get{ return m_commandsEnqueued.Count < 1 && m_commandsInFlight.Count < 1; } }

	public int CurrentSeq { get { return m_currentSeq; } }

	public int IncSeq
	{
		get
		{
			m_currentSeq += 1;
			return m_currentSeq;
		}
	}

	public static GameCommandQueue Instance
	{
		get
		{
			if( m_instance == null )
				m_instance = new GameCommandQueue( );
			
			return m_instance;
		}
	}

	public void Reset()
	{
		m_commandsEnqueued.Clear();
		m_commandsInFlight.Clear();
		m_hearBeatTime = System.DateTime.UtcNow;
	}

	public void Update()
	{
		if( !sm_twEnableCommands.Value )
		{
			return;
		}

		if( SingletonMonoPersistent<GameHTTPClient>.Instance.SetupState < SetupState.SetupGame )
		{
			return;
		}

		switch( SingletonMonoPersistent<GameHTTPClient>.Instance.ClientState )
		{
			case ClientState.Idle:
				if( m_commandsEnqueued.Count > 0 )
				{
					string requestString = "{ " +
						"\"session\": \"" + SingletonMonoPersistent<GameHTTPClient>.Instance.CurrentSession + "\"," +
						"\"cmds\": [" ;
					
					while( true )
					{
						// Each command moves to in-flight before OnRequest runs. Any command that
						// OnRequest enqueues therefore lands in a later batch.
						GameCommand command = m_commandsEnqueued.PopFront();
						
						m_commandsInFlight.Add( command);

						if( !command.OnRequest( IncSeq ) )
						{
							DebugUtils.Assert( false, "OnRequest failed: " + command.ToString() );
						}

						requestString += "{ \"seq\": " + command.SeqId + ", "+ command.CmdString  + "}";

						// write it now!
						if( command.RequiresState )
							break;

						if( m_commandsEnqueued.Count <= 0 )
							break;

						// With the check just above, this keeps a state-requiring command alone:
						// it ends the batch it is in, and it starts a new batch when it is next.
						if( m_commandsEnqueued[0].RequiresState )
							break;
						
						// The 5120-character cap is checked after appending, so a batch can go
						// over it by one command's fragment.
						if( requestString.Length >= 5120 )
							break;
						
						requestString += ',';
					}
					
					requestString += "] }";

					SingletonMonoPersistent<GameHTTPClient>.Instance.SendCommands(requestString);
					
				}
				else if( SingletonMonoPersistent<GameHTTPClient>.Instance.SetupState >= SetupState.Done && m_hearBeatTime.AddSeconds( HeartBeatTime) < DateTime.UtcNow)
				{
					// Heartbeat: with nothing queued and setup done, these five refresh commands
					// are queued. Example: a beat at time T means the next one comes at the first
					// idle Update after T plus 120 seconds.
					GameGetMessagesCommand.DoIt();
					GameGetWeatherCommand.DoIt();
					GameGetFullMarketInfoCommand.DoIt();
					GameGetBattleResultsCommand.DoIt();
					GameGetLeaderboardCommand.DoIt();
					m_hearBeatTime = System.DateTime.UtcNow;
				}
				break;

			case ClientState.Error:
				// Error and Failed both reload the reset scene; Pending waits.
				Application.LoadLevel( Scenes.ResetConnection.ToString() );
				break;

			case ClientState.Failed:
				Application.LoadLevel( Scenes.ResetConnection.ToString() );
				break;
			
			case ClientState.Pending:
				break;
		}
	}

	public bool OnCommandResponse( string response)
	{
		// Returns false and skips the remaining entries in three cases: the body has no cmdResults
		// array, any entry has err, or a reply's seq differs from the oldest in-flight command.
		JSONObject responseObj = JSONObject.Parse( response);
		JSONArray cmdResults = responseObj != null ? responseObj.GetArray( "cmdResults") : null;
		if( cmdResults == null ) { return false; }
		
		foreach( JSONValue jv in cmdResults )
		{
			JSONObject jsonCommandResponse = jv.Obj;
			if (jsonCommandResponse == null) { continue; }
	
			int seqId = -1;

			// if we don't have any sequence ID, it wasn't a command. So assume global (from server), not a response.
			if( jsonCommandResponse.ContainsKey( "seq" )) { seqId = (int) jsonCommandResponse.GetNumber( "seq"); }

			// just fail and reset the client on any error
			if( jsonCommandResponse.ContainsKey( "err"))
			{
				UIMapEvents.NotifyClientMessage( LS.TryLocalize( "FAILED: " + response));
				return false;
			}

			if( seqId >= 1)
			{
				// Replies must arrive in send order: the oldest in-flight command is popped, and
				// its seq must match the reply.
				GameCommand command = m_commandsInFlight.PopFront();
				
				if (seqId != command.SeqId) { return false; }
				if ( !command.OnResponse( jsonCommandResponse)) 
				{ 
					DebugUtils.Assert( false, "OnResponse failed: " + command.ToString() );
					return false; 
				}
				
				// to make things fast and sync to the server ASAP, let's save settings immediately	
				StateManager.Instance.SaveSettings();
				
				// save memento as well
				StateManager.Instance.RequestSaveMemento();
				
				// and lazy-check achievements	
				StateManager.Instance.RequestCompleteAchievements();
			}

			// apply any state updates
			if( jsonCommandResponse.ContainsKey( "playerStateDelta"))
			{
				// Deltas are applied for server-initiated entries too. For a command reply, the
				// delta is applied after OnResponse has run.
				JSONObject jsonApplyObj = jsonCommandResponse.GetObject( "playerStateDelta" );
				StateManager.Instance.ApplyJsonDelta( jsonApplyObj );
			}
		}

		return true;
	}

	public bool CurrentCommandIsWaitingForState()
	{
		// True only when exactly one command is queued and that command requires state.
		if( m_commandsEnqueued.Count != 1) { return false; }

		return m_commandsEnqueued[0].RequiresState;
	}

	public bool AnyCommandIsWaitingForState()
	{
		for( int i = 0; i < m_commandsEnqueued.Count; ++i )
		{
			GameCommand command = m_commandsEnqueued[i];
			if( command.RequiresState)
			{
				return true;
			}
		}

		return false;
	}

	public bool HasCommands()
	{
		// this is a little different, since even though it's not enqueued, it's in a different flight
		return m_commandsEnqueued.Count > 0 || m_commandsInFlight.Count > 0;
	}

	public GameCommand CommandInFlight()
	{
		if( m_commandsInFlight.Count <= 0 ) { return null; }
		return m_commandsInFlight[ 0];
	}

	public bool HasBlockingCommand()
	{
		// this is a little different, since even though it's not enqueued, it's in a different flight
		for( int i = 0; i < m_commandsEnqueued.Count; ++i )
		{
			GameCommand command = m_commandsEnqueued[i];
			if( command.IsBlocking)
			{
				return true;
			}
		}

		for( int i = 0; i < m_commandsInFlight.Count; ++i )
		{
			GameCommand command = m_commandsInFlight[i];
			if( command.IsBlocking)
			{
				return true;
			}
		}
		
		return false;
	}

	public bool Enqueue( GameCommand cmd)
	{		
		// While a state-requiring command is queued, every new command is refused, and most DoIt
		// methods then skip their local prediction.
		if( AnyCommandIsWaitingForState())
		{
			Debug.ULogWarningChannel( "ClientServer", "shouldn't be able to add while waiting for state");
			return false;
		}
		
		m_commandsEnqueued.Add( cmd);
		return true;
	}
}
