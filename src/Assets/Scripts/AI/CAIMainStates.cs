/*
 * Three states on CAIMain's state machine carry out the side's high-level plan. MSMakePlans runs
 * on a single tick: it replaces itself with MSIdle, builds the waypoint grid if needed, moves
 * markers off costly path cells, and gives groups their first orders for the map's strategy. Those
 * orders come first from passes by group type, then from catch-all passes for groups still without
 * HasInitialOrders. With the Defend strategy it also inserts a wait and an MSDefendUpdate, which
 * later picks one follow-up plan for the remaining groups. MSIdle stays on and periodically sends
 * a free drive against a unit listed in EnemyHQAttackers.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

////////////////////////////////////////////////////////////////////			
// periodically check weather the player's HQ is under attack
public class MSIdle : SBState
{
	private CAIMain m_main;
	/// <summary>
	/// Set at construction, so the first check waits one full interval.
	/// </summary>
	private float m_lastHQACheckTime;
	
	public MSIdle(CAIMain main)
	{
		m_main = main;
		m_lastHQACheckTime = Time.time;
	}
	
	public override void Tick()
	{
		base.Tick();
		
		if (Time.time - m_lastHQACheckTime > ConfigManager.Instance.ConfigData.Consts.AIProtectHQInterval)
		{
			if (CombatUnitManager.Instance.EnemyHQAttackers.Count > 0 && m_main.Drives.Count > 0)
			{
				// if more people are attacking the HQ than the defenders: protect
				if (CombatUnitManager.Instance.EnemyHQAttackers.Count + 1 > m_main.Drives.FindAll(x => x.TargetHQAttacker != null).Count)
				{
					// A random attacker serves as the fallback. The loop below replaces it with
					// the first attacker that no drive is targeting yet.
					CombatUnitManager.HQAttacker hqa = CombatUnitManager.Instance.EnemyHQAttackers[UnityEngine.Random.Range(0, CombatUnitManager.Instance.EnemyHQAttackers.Count)];
					
					foreach (CombatUnitManager.HQAttacker hqa1 in CombatUnitManager.Instance.EnemyHQAttackers)
					{
						if (m_main.Drives.Find(x => { return x.TargetHQAttacker == hqa1.attacker; }) == null)
						{
							hqa = hqa1;
							break;
						}
					}
					
					// Only drives without an HQ attacker target are candidates. When all of them
					// are busy the result is null and no order is given.
					CAIDrive drive = CAIUtils.GetClosestDrive(hqa.attacker, m_main.Drives.FindAll(x => { return x.TargetHQAttacker == null; }));

					if (drive != null)
						drive.ParentGroup.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.AttackUnit, drive, hqa.attacker));
				}
			}
			
			// The timestamp resets even when no order was sent, so checks stay one interval apart.
			m_lastHQACheckTime = Time.time;
		}
	}
	
}	// class Idle


////////////////////////////////////////////////////////////////////
// select and sequence a pre-defined set of actions from the toolset
public class MSMakePlans : SBState
{
	private CAIMain m_main;
	
	public MSMakePlans(CAIMain main)
	{
		m_main = main;
	}
	
	/// <summary>
	/// Runs only once, because it pops itself on its first tick.
	/// </summary>
	public override void Tick()
	{
		base.Tick();
		
		m_main.SM.Pop();
		m_main.SM.Push(new MSIdle(m_main)); // queue this before anything else (default to idle)
		
		// The grid is built only when missing, so a later planning pass reuses it.
		if (m_main.WP1s == null)
			m_main.CreateWPs();
		DebugUtils.DevAssert(m_main.WP1s.Count > 0, "no WP1s");
		DebugUtils.DevAssert(m_main.WP2s.Count > 0, "no WP2s");
		
		// obtain a new waypoint in a path cell which is free of forbidden areas, so it won't affect the relative distances
		foreach (string key in m_main.MarkerDic.Keys)
		{
			List<CAIMain.Marker> markerList;
			m_main.MarkerDic.TryGetValue(key, out markerList);
			
			if (markerList != null)
			{
				foreach (CAIMain.Marker t in markerList)
				{
					if (t.transform != null && t.type != CAIMain.MarkerType.SP)
					{
						// Markers on path cells costing more than 100 move to the nearest WP1
						// point. Those points were built excluding such cells. SP markers and
						// markers without a transform keep their positions.
						if (SingletonMono<PathGrid>.Instance.GetGridCost(SingletonMono<PathGrid>.Instance.Vector3ToGrid(t.position), 0.0f, null, 0, true) > 100.0f)
						{
							// newt refers to the same Marker as t, so both the transform and the
							// stored position get the new point.
							CAIMain.Marker newt = t;
							Vector3 nwp = m_main.WP1s.GetClosestPoint(t.position, null, null);
							t.transform.position = nwp;
							newt.position = nwp;
						}
					}
				}
			}
		}
		
		switch (m_main.MapSetup.m_aiStrategy)
		{
		case AIStrategy.Ambush:
			Ambush();
			
			break;
			
		case AIStrategy.Attack:
			Attack();
			
			break;
			
		case AIStrategy.Defend:
		{
			// clear after I'm popped
			m_main.SM.ClearCounter();
			
			// Defend returns the groups that lacked orders before its catch-all pass.
			// MSDefendUpdate later gives them their follow-up plan.
			List<CAIGroup> otherGroups = Defend();
			
			// only add new tasks after the following builder events, otherwise the lingering events might trigger at an inappropriate time
			int counter = m_main.SM.GetCounter();
			m_main.SM.Insert(counter, new MSDefendUpdate(m_main, otherGroups));
			m_main.SM.Insert(counter, new CAIWaitState(m_main.SM, CAIUtils.GetAggressiveRandomDelay(m_main.AILevel, 30.0f, 60.0f)));
		}
		
		break;
		case AIStrategy.Patrol:
			Patrol();
			
			break;
			
		case AIStrategy.General:
			General();
			
			break;
		}
	}
	
	/// <summary>
	/// Typed passes run first, and the catch-all aggressive pass then takes every group they left
	/// without orders.
	/// </summary>
	protected void Ambush()
	{
		CUxGroupsIdle();
		
		GroupCmd(CAIMain.GroupType.ART, AIOrder.Order.Bombard);
		
		GroupCmd(CAIMain.GroupType.HAR, AIOrder.Order.HitAndRun);
		
		GroupCmd(CAIMain.GroupType.SHR, AIOrder.Order.HitAndRun);
		
		GroupCmd(CAIMain.GroupType.ATT, AIOrder.Order.Attack);
		
		GroupCmd(CAIMain.GroupType.SAT, AIOrder.Order.Attack);
		
		AllGroupsCmdAggressiveAttack();
	}
	
	protected void Attack()
	{
		CUxGroupsIdle();
		
		GroupCmd(CAIMain.GroupType.ART, AIOrder.Order.Bombard);
		
		GroupCmd(CAIMain.GroupType.AGR, AIOrder.Order.AggressiveAttack);
		
		GroupCmd(CAIMain.GroupType.SAG, AIOrder.Order.AggressiveAttack);
		
		GroupCmd(CAIMain.GroupType.HAR, AIOrder.Order.HitAndRun);
		
		GroupCmd(CAIMain.GroupType.SHR, AIOrder.Order.HitAndRun);
		
		GroupCmd(CAIMain.GroupType.ATT, AIOrder.Order.Attack);
		
		GroupCmd(CAIMain.GroupType.SAT, AIOrder.Order.Attack);
		
		AllGroupsCmdAttack();
	}
	
	/// <summary>
	/// PAT groups patrol, and every other group without orders defends the DL_0 markers and is
	/// returned.
	/// </summary>
	protected List<CAIGroup> Defend()
	{
		CUxGroupsIdle();
		
		GroupCmd(CAIMain.GroupType.PAT, AIOrder.Order.PatrolLocations);
		
		return AllGroupsCmdDefend();
	}
	
	protected void Patrol()
	{
		CUxGroupsIdle();
		
		AllGroupsCmdPatrol();
	}
	
	/// <summary>
	/// Any group not taken by a typed pass, such as a camp or bunker group, falls to
	/// AllGroupsCmdAttack.
	/// </summary>
	protected void General()
	{
		CUxGroupsIdle();
		
		GroupCmd(CAIMain.GroupType.ART, AIOrder.Order.Bombard);
		
		GroupCmd(CAIMain.GroupType.HAR, AIOrder.Order.HitAndRun);
		
		GroupCmd(CAIMain.GroupType.SHR, AIOrder.Order.HitAndRun);
		
		GroupCmd(CAIMain.GroupType.ATT, AIOrder.Order.Attack);
		
		GroupCmd(CAIMain.GroupType.SAT, AIOrder.Order.Attack);
		
		GroupCmd(CAIMain.GroupType.OTH, AIOrder.Order.AggressiveAttack);
		
		GroupCmd(CAIMain.GroupType.DEF, AIOrder.Order.DefendLocations);
		
		GroupCmd(CAIMain.GroupType.SDF, AIOrder.Order.DefendLocations);
		
		GroupCmd(CAIMain.GroupType.PAT, AIOrder.Order.PatrolLocations);
		
		GroupCmd(CAIMain.GroupType.AGR, AIOrder.Order.AggressiveAttack);
		
		GroupCmd(CAIMain.GroupType.SAG, AIOrder.Order.AggressiveAttack);
		
		AllGroupsCmdAttack();
	}
	
	
	/// <summary>
	/// Gives every free group of groupType its delays followed by the given order, and repeats
	/// until no free group of that type is left.
	/// </summary>
	protected void GroupCmd(CAIMain.GroupType groupType, AIOrder.Order order)
	{
		// Removing each handled group from this copy keeps it from being returned again, so the
		// loop ends even when no order was enqueued. m_main.Groups itself stays untouched.
		List<CAIGroup> groups = new List<CAIGroup>(m_main.Groups);
		
		CAIGroup gp;
		do
		{
			gp = CAIUtils.GetFreeCAIGroupOfType(groups, groupType);
			
			if (gp != null)
			{
				groups.Remove(gp);
				
				// Delays are queued before the order so the group waits, or spawns, before acting
				// on it.
				SetGroupDelays(gp, groupType);
				switch (order)
				{
				case AIOrder.Order.Attack:
					// When there is no AP-to-FP path, no order is given and HasInitialOrders stays
					// false, so a later catch-all pass still handles the group.
					List<CAIMain.Marker> attackumarkers = CAIUtils.ClosestMarkerPath(gp, CAIMain.MarkerType.AP, CAIMain.MarkerType.FP, m_main.MarkerDic);
					
					if (attackumarkers != null)
					{
						gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.Attack, attackumarkers));
						
						gp.HasInitialOrders = true;
					}
					break;
				case AIOrder.Order.DefendLocations:
					List<CAIMain.Marker> defenduloc;
					// Only the DL_0 list is used, and the same holds for PL_0 below.
					m_main.MarkerDic.TryGetValue(CAIMain.Marker.MarkerID(CAIMain.MarkerType.DL, 0), out defenduloc);
					
					if (defenduloc != null)
					{
						gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.DefendLocations, defenduloc));
						
						gp.HasInitialOrders = true;
					}
					break;
				case AIOrder.Order.PatrolLocations:
					List<CAIMain.Marker> ploc;
					m_main.MarkerDic.TryGetValue(CAIMain.Marker.MarkerID(CAIMain.MarkerType.PL, 0), out ploc);
					if (ploc != null)
					{
						gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.PatrolLocations, ploc));
						
						gp.HasInitialOrders = true;
					}
					break;
				default:
					gp.EnqueueOrder(new AIOrder(m_main, order));
					
					gp.HasInitialOrders = true;
					break;
				}
			}
		}
		while (gp != null);
	}
	
	protected void CUxGroupsIdle()
	{
		GroupIdle(CAIMain.GroupType.CU0);
		GroupIdle(CAIMain.GroupType.CU1);
		GroupIdle(CAIMain.GroupType.CU2);
	}
	
	/// <summary>
	/// Only delays are queued and the group is marked as having orders, so the catch-all passes
	/// leave CUx groups without a command.
	/// </summary>
	protected void GroupIdle(CAIMain.GroupType groupType)
	{
		CAIGroup gp;
		do
		{
			gp = CAIUtils.GetFreeCAIGroupOfType(m_main.Groups, groupType);
			
			if (gp != null)
			{
				SetGroupDelays(gp, gp.GroupType);
				
				gp.HasInitialOrders = true;
			}
		}
		while (gp != null);
	}
	
	/// <summary>
	/// When PL_0 is missing, the groups get neither delays nor orders.
	/// </summary>
	protected void AllGroupsCmdPatrol()
	{
		List<CAIGroup> groupsCmd = m_main.Groups.FindAll(gp => { return !gp.HasInitialOrders; });
		
		foreach (CAIGroup gp in groupsCmd)
		{
			List<CAIMain.Marker> ploc;
			m_main.MarkerDic.TryGetValue(CAIMain.Marker.MarkerID(CAIMain.MarkerType.PL, 0), out ploc);
			if (ploc != null)
			{
				SetGroupDelays(gp, gp.GroupType);
				
				gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.PatrolLocations, ploc));
				
				gp.HasInitialOrders = true;
			}
		}
	}
	
	/// <summary>
	/// The returned list also holds groups that got nothing because DL_0 was missing.
	/// </summary>
	protected List<CAIGroup> AllGroupsCmdDefend()
	{
		List<CAIGroup> otherGroups = m_main.Groups.FindAll(gp => { return !gp.HasInitialOrders; });
		
		foreach (CAIGroup gp in otherGroups)
		{
			List<CAIMain.Marker> defendumarkers;
			m_main.MarkerDic.TryGetValue(CAIMain.Marker.MarkerID(CAIMain.MarkerType.DL, 0), out defendumarkers);
			
			if (defendumarkers != null)
			{
				SetGroupDelays(gp, gp.GroupType);
				
				gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.DefendLocations, defendumarkers));
				
				gp.HasInitialOrders = true;
			}
		}
		
		return otherGroups;
	}
	
	/// <summary>
	/// The aggressive fallback means every group here ends up with an order, with or without an
	/// attack path.
	/// </summary>
	protected void AllGroupsCmdAttack()
	{
		List<CAIGroup> otherGroups = m_main.Groups.FindAll(gp => { return !gp.HasInitialOrders; });
		
		foreach (CAIGroup gp in otherGroups)
		{
			List<CAIMain.Marker> attackumarkers = CAIUtils.ClosestMarkerPath(gp, CAIMain.MarkerType.AP, CAIMain.MarkerType.FP, m_main.MarkerDic);
			
			SetGroupDelays(gp, gp.GroupType);
			
			if (attackumarkers != null)
			{
				gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.Attack, attackumarkers));
			}
			else
			{
				gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.AggressiveAttack));
			}
			
			gp.HasInitialOrders = true;
		}
	}

	protected void AllGroupsCmdAggressiveAttack()
	{
		List<CAIGroup> otherGroups = m_main.Groups.FindAll(gp => { return !gp.HasInitialOrders; });
		
		foreach (CAIGroup gp in otherGroups)
		{
			SetGroupDelays(gp, gp.GroupType);
			
			gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.AggressiveAttack));
			
			gp.HasInitialOrders = true;
		}
	}
	
	/// <summary>
	/// With a spawn delay, the group waits that long, unhides and walks the SP marker path, and its
	/// normal delay is dropped. For example, a spawn delay of 10 and a delay of 5 give Wait 10,
	/// Unhide and TraversePath, with no 5-second wait. Otherwise a positive delay becomes a single
	/// Wait order.
	/// </summary>
	protected void SetGroupDelays(CAIGroup group, CAIMain.GroupType groupType) {
		float delay = CAIUtils.GetAIGroupDelay(m_main.AIGroupCommands, groupType, group.GroupIdx, m_main.AILevel);
		float spawnDelay = CAIUtils.GetAIGroupSpawnDelay(m_main.AIGroupCommands, groupType, group.GroupIdx);
		
		if (spawnDelay > 0.0f)
		{
			List<CAIMain.Marker> bunkermarkers = CAIUtils.ClosestMarkerPath(group, CAIMain.MarkerType.SP, m_main.MarkerDic);

			group.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.Wait, spawnDelay));
			group.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.Unhide));
			group.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.TraversePath, bunkermarkers));
			// Registers the group's current position and the time at which it will appear.
			CombatUnitManager.Instance.RegisterEnemySpawner(group.GetGroupPosition(), Time.time + spawnDelay);
			delay = 0.0f;
		}

		if (delay > 0.0f)
		{
			group.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.Wait, delay));
		}
	}
	
}	// class MSMakePlans


////////////////////////////////////////////////////////////////////
// after defending, decide on how to handle units that are available
public class MSDefendUpdate : SBState
{
	private CAIMain m_main;
	private List<CAIGroup> m_otherGroups;
	
	public MSDefendUpdate(CAIMain main, List<CAIGroup> otherGroups)
	{
		m_main = main;
		m_otherGroups = otherGroups;
	}
	
	public override void Tick()
	{
		base.Tick();
		
		// One-shot: this state removes itself before choosing a plan.
		m_main.SM.Pop();
		
		List<CAIMain.Marker> markerList;
		
		// The integer Range excludes its upper bound, so each of the three plans gets a case.
		switch (UnityEngine.Random.Range(0, 3)) // varied defense plans
		{
		case 0:
			m_main.MarkerDic.TryGetValue(CAIMain.Marker.MarkerID(CAIMain.MarkerType.DS, 0), out markerList);
			
			if (markerList != null && markerList.Count > 0)
			{
				foreach (CAIGroup gp in m_otherGroups)
				{
					float delS = CAIUtils.GetAggressiveRandomDelay(m_main.AILevel, 1.0f, 5.0f);
					gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.Wait, delS));
					gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.MoveToLocations, markerList));
				}
			}
			else
				goto case 1;
			
			break;
		case 1:
			foreach (CAIGroup gp in m_otherGroups)
			{
				float delA = CAIUtils.GetAggressiveRandomDelay(m_main.AILevel, 1.0f, 5.0f);

				gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.Wait, delA));
				
				// Attacks follow the closest FP marker path, or fall back to an aggressive attack
				// when there is none.
				List<CAIMain.Marker> attackumarkers = CAIUtils.ClosestMarkerPath(gp, CAIMain.MarkerType.FP, m_main.MarkerDic);
				
				
				if (attackumarkers != null)
				{
					gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.Attack, attackumarkers));
				}
				else
				{
					gp.EnqueueOrder(new AIOrder(m_main, AIOrder.Order.AggressiveAttack));
				}
			}
			
			break;
		case 2:	// let them stay
			break;
		}
	}
}	// class MSDefendUpdate
