/*
 * Starts a battle at the convoy's current node through a blocking server command. OnRequest builds
 * the request. When the current node and its first enemy point of interest are found, it also
 * stores that battle id in the state memento and saves the HackBattleStarted setting. OnResponse
 * finds the point of interest named by "battlePoiUid", builds an enemy garage and a CombatMapSetup
 * for GameApplication. It then finishes the battle at once when sm_twCombatWin is set, or
 * otherwise loads combat unless m_hackBail is set.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class GameStartBattleCommand : GameCommand
{
    private string m_uid;
    /// <summary>
    /// When true, OnResponse still builds the map setup but does not load combat.
    /// </summary>
    private bool m_hackBail = false;

    private GameStartBattleCommand(string uid, bool hackBail)
    {
        m_uid = uid;
        m_hackBail = hackBail;
    }

    public override bool IsBlocking
    {
        get { return true; }
    }

    public static bool DoIt(string uid, bool hackBail = false)
    {
        GameStartBattleCommand command = new GameStartBattleCommand(uid, hackBail);

        if (!command.Verify())
        {
            return false;
        }
        
        if (!GameCommandQueue.Instance.Enqueue(command))
        {
            return false;
        }

        return true;
    }

    public override bool OnRequest(int seqId)
    {
        m_seq = seqId;
        // The fragment is set before the checks below, so it is already filled in even when
        // OnRequest returns false.
        m_cmdString = "\"cmd\": \"startBattleByUid\"" +
            ",\"battleUid\": \"" + m_uid + "\"";

        if (!Verify())
        {
            return false;
        }

        // server is willing to start battle
        StatePOI sPOI = StatePointsOfInterest.Inst.FindFirstEnemy(StateConvoy.Inst.CurrentNode);
        DebugUtils.DevAssert(sPOI != null, "didn't find statepoi 3");
        if (sPOI == null)
        {
            return false;
        }

        ConfigNode currentNode = ConfigMap.Inst.GetNode(StateConvoy.Inst.CurrentNode);
        DebugUtils.DevAssert(currentNode != null, "current node is null");

        if (currentNode == null)
        {
            return false;
        }

        // state for memento
        StateManager.Instance.Memento.BattleId = sPOI.BattleID;

        // The setting is saved while the request is built, before any reply arrives, and
        // OnResponse never clears it.
        StateManager.Instance.Settings.HackBattleStarted = true;
        StateManager.Instance.SaveSettings();

        return true;
    }

    public override bool OnResponse(JSONObject jobj)
    {
        if (jobj.ContainsKey("cmdResponse"))
        {
            // A reply without "cmdResponse" skips all of this and still returns true; only a
            // different command name counts as a failure.
            if (jobj.GetString("cmdResponse") != "startBattleByUid")
            {
                // failed to start battle
                return false;
            }

            ConfigNode currentNode = ConfigMap.Inst.GetNode(StateConvoy.Inst.CurrentNode);
            DebugUtils.DevAssert(currentNode != null, "current node is null");

            if (currentNode == null)
            {
                return false;
            }

            string battlePoiUID;
            if (!jobj.ContainsKey("battlePoiUid"))
            {
                return false;
            }

            battlePoiUID = jobj.GetString("battlePoiUid");
            StatePOI sPOI = StatePointsOfInterest.Inst.FindByUID(battlePoiUID);
            DebugUtils.DevAssert(sPOI != null, "didn't find statepoi 4");
            if (sPOI == null)
            {
                return false;
            }

            // With a Convoy the enemy comes from that convoy and the battle type is Rival. Without
            // one, the enemy is read from EnemyGroups and the point's own BattleType is used.
            if (sPOI.Convoy != null)
            {
                // this is a normal rival, ignore enemyGroups
                // setup combat
                ConfigCombatMap combatMap = ConfigManager.Instance.ConfigData.GetCombatMap(sPOI.CombatMapID);

                StateGarage enemyGarage = new StateGarage();
                enemyGarage.InitDriverVehicleSetup(sPOI.Convoy);

                // we need to group the vehicles to calculate the group names
                CAIGrouper.GroupVehicles(enemyGarage.GetActiveVehicles());

                CombatMapSetup mapSetup = new CombatMapSetup();
                mapSetup.Init(combatMap, enemyGarage, sPOI.BattleID, sPOI.Name, sPOI, BattleType.Rival);

                SingletonMonoPersistent<GameApplication>.Instance.MapSetup = mapSetup;

            }
            else
            {
                // this is a hack that comes from HackForBattle, we have to get the enemyCrew from enemyGroups
                ConfigCombatMap combatMap = ConfigManager.Instance.ConfigData.GetCombatMap(sPOI.CombatMapID);

                StateGarage enemyGarage = new StateGarage();
                // Each backslash-quote pair in the stored EnemyGroups text is turned into a plain
                // quote before it is parsed.
                enemyGarage.InitEnemyFromJson(sPOI.EnemyGroups.Replace("\\\"", "\""), true);

                CombatMapSetup mapSetup = new CombatMapSetup();
                // Without a rival convoy the fleet is named after the localized combat map name.
                string fleetName = LS.Get(combatMap.Name);
                mapSetup.Init(combatMap, enemyGarage, sPOI.BattleID, fleetName, sPOI, sPOI.BattleType);

                SingletonMonoPersistent<GameApplication>.Instance.MapSetup = mapSetup;
            }


            if (GameApplication.sm_twCombatWin.Value)
            {
                CombatMain.CombatResult combatResult = new CombatMain.CombatResult();
                // The immediate finish reports zero enemy vehicles, no retreat, an empty list and
                // zero for both numeric arguments.
                combatResult.numEnemyVehicles = 0;
                combatResult.retreat = false;
                GameFinishBattleCommand.DoIt(combatResult, new List<string>(), 0, 0);
            }
            else
            {
                // proceed to combat 
                if (m_hackBail == false)
                {
                    // LevelToLoad is set to Combat, while the scene actually loaded here is
                    // AppStart.
                    LeanTween.cancelAll(false);
                    GameApplication.LevelToLoad = Scenes.Combat;
                    Application.LoadLevel(Scenes.AppStart.ToString());
                    UIShowHide.AuxChangeLayout("Combat", true);
                    UIShowHide.ClearHistory();
                }
            }
        }

        return true;
    }

    private bool Verify()
    {
        return true;
    }
}
