/*
 * Opens the treasure at the convoy's current node. DoIt queues the command, then grants the
 * contents of that point's loot box locally and logs analytics. The request carries only the
 * command name. The inventory UI is notified even when a lookup fails. In that case DoIt returns
 * false, but the command stays queued.
 */
using UnityEngine;
using UnityEngine.UI;
using Boomlagoon.JSON;

public class GameCollectTreasure : GameCommand
{
	private GameCollectTreasure()
	{
	}

	static public bool DoIt()
	{
		GameCollectTreasure cmd = new GameCollectTreasure();

		if (!Verify()) { return false; }
		if (!GameCommandQueue.Instance.Enqueue(cmd)) { return false; }

		bool success = false;

		StatePOI poi = StatePointsOfInterest.Inst.FindByNode( StateConvoy.Inst.CurrentNode );
		DebugUtils.DevAssert( poi != null, "statePOI null");
		if( poi != null )
		{
			ConfigLootBox configLootBox = ConfigData.Inst.GetLootBox( poi.LootBoxId );
			DebugUtils.DevAssert( configLootBox != null, "configLootBox null");
			if( configLootBox != null )
			{
				// Item slots with an empty ID are skipped, so a loot box may grant fewer than
				// three items.
				if (!string.IsNullOrEmpty( configLootBox.ItemID_1)) { StateData.Inst.AddItem( configLootBox.ItemID_1, configLootBox.ItemAmount_1); }
				if (!string.IsNullOrEmpty( configLootBox.ItemID_2)) { StateData.Inst.AddItem( configLootBox.ItemID_2, configLootBox.ItemAmount_2); }
				if (!string.IsNullOrEmpty( configLootBox.ItemID_3)) { StateData.Inst.AddItem( configLootBox.ItemID_3, configLootBox.ItemAmount_3); }
				AnalyticsHub.LogCollectTreasure( StateConvoy.Inst.CurrentNode, poi.LootBoxId );
				success = true;
			}

		}

        UIMapEvents.NotifyUpdateInventory();

		return success;
	}

	override public bool OnRequest(int seqId)
	{
		m_seq = seqId;

		if (!Verify()) { return false; }

		m_cmdString = "\"cmd\": \"collectTreasure\"";
		return true;
	}

	override public bool OnResponse(JSONObject jobj)
	{
		return true;
	}

	public static bool Verify()
	{
		return true;
	}
}
