/*
 * Reports the end of a battle. DoIt clears the saved battle-started flag and queues the command.
 * It logs the result for the first enemy point at the convoy's node, and on a win that completed a
 * mission task it keeps that mission and task in the memento. The command is blocking. OnRequest
 * sends the outcome and a JSON array of destroyed vehicle UIDs.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameFinishBattleCommand : GameCommand
{
	private CombatMain.CombatResult m_result;
	private List<string> m_destroyedVehicles;

	private GameFinishBattleCommand(CombatMain.CombatResult result, List<string> destroyedVehicles)
	{
		m_result = result;
		m_destroyedVehicles = destroyedVehicles;
	}

	public override bool IsBlocking { get { return true; } }

	static public bool DoIt(CombatMain.CombatResult result, List<string> destroyedVehicles, int pauseCounter, int routeInPauseModeCounter)
	{
		// The flag is cleared and saved before verification and enqueue, so it stays cleared even
		// when DoIt returns false.
		StateManager.Instance.Settings.HackBattleStarted = false;
		StateManager.Instance.SaveSettings();

		GameFinishBattleCommand cmd = new GameFinishBattleCommand(result, destroyedVehicles);

		if (!cmd.Verify()) { return false; }

		if (!GameCommandQueue.Instance.Enqueue(cmd)) { return false; }

		StatePOI statePOI = StatePointsOfInterest.Inst.FindFirstEnemy(StateConvoy.Inst.CurrentNode);
		// Example: 0 enemy vehicles left without a retreat is a win; 0 left after a retreat, or 2
		// left, is a loss.
		bool won = result.numEnemyVehicles <= 0 && !result.retreat;
		if (statePOI != null)
		{
			AnalyticsHub.LogBattleResult( result.map, result.battleType, statePOI.BattleID, statePOI.LootBoxId, won, result.stars, result.duration, pauseCounter, routeInPauseModeCounter );

			string missionID = null;
			int taskIndex = 0;
			StateData.Inst.WasTaskCompleted(statePOI.BattleID, out missionID, out taskIndex);
			if (won && !string.IsNullOrEmpty(missionID))
			{
				// keep them around for celebration at end
				StateManager.Instance.Memento.TaskCompletedForMission = missionID;
				StateManager.Instance.Memento.TaskCompletedIndex = taskIndex;
			}

		}

		return true;
	}

	override public bool OnRequest(int seqId)
	{
		string result;
		// bail takes precedence and is sent even when the win condition holds.
		if (m_result.bail)
		{
			result = "bail";
		}
		else
		{
			result = (m_result.numEnemyVehicles <= 0 && !m_result.retreat) ? "won" : "lost";
		}

		m_seq = seqId;
		m_cmdString = "\"cmd\": \"finishBattle\"" +
			",\"result\": \"" + result + "\"" +
			",\"destroyedVehicleUids\": " + Utilities.StringsToJSONArray(m_destroyedVehicles);
		return true;
	}

	override public bool OnResponse(Boomlagoon.JSON.JSONObject jsonObj)
	{
		return true;
	}

	private bool Verify()
	{
		return true;
	}
}
