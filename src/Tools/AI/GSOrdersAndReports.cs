/*
 * The group's base state: it turns group orders into per-drive orders and reacts to the reports
 * drives send back. Each tick it takes at most one group order, clears old reports and the idle
 * list, and passes the order out to the living drives. Then it reads one report per drive and
 * answers it according to the current order. Drives that finish a defend or patrol move wait in a
 * list. With a 1 in m_movementFactor chance per tick, the first of them is sent through a via
 * point to another free marker.
 */
using UnityEngine;
using System.Collections.Generic;

public class GSOrdersAndReports : SBState
{
    protected CAIGroup                     m_group;
    protected AIOrder                      m_currentOrder;
    protected List<CAIMain.Marker>         m_markers;
    protected List<CAIDrive>               m_drivesWaitingOrders;
    /// <summary>
    /// This is set to 32 times the main's AIMovementFactor by defend and patrol orders; a factor of
    /// 0.5 gives 16, a 1/16 chance per tick. Before that it is 0, and Random.Range(0, 0) returns 0,
    /// so the roll always passes.
    /// </summary>
    protected int                          m_movementFactor;
    
    public GSOrdersAndReports(CAIGroup group)
    {
        m_group = group;
        m_drivesWaitingOrders = new List<CAIDrive>();
    }

    public override void Tick() 
    {
        base.Tick();
        int i;

        AIOrder o = m_group.DequeueOrder();
        if (o != null) {
            // Only living drives receive new orders, but the report loop below reads reports from
            // all drives.
            List<CAIDrive> drives = m_group.Drives.FindAll(drv => drv.Vehicle.UnState == CombatUnit.UnitState.Alive);
            
            // Reports and waiting drives from the previous order are dropped, so they are not
            // handled under the new order.
            PurgeReports();
            m_drivesWaitingOrders.Clear();

            switch (o.OrderId) {
            	case AIOrder.Order.Wait:
                	m_group.SM.Push(new CAIWaitState(m_group.SM, (float)o.Param0));
            	break;
                case AIOrder.Order.Unhide:
                    foreach (CAIDrive drv in drives) {
                        drv.Vehicle.SpawnState = CombatUnit.UnitSpawnState.Visible;
                        drv.Vehicle.MainCollider.enabled = true;
                    }
                break;
                case AIOrder.Order.TraversePath:
                case AIOrder.Order.Attack:
                    List<CAIMain.Marker> markers = (List<CAIMain.Marker>) o.Param0;
                    if (markers != null && markers.Count > 0) {
                        List<CAIDrive> l = m_group.Drives;
                        // The group's full drive list is re-sorted by distance to the first marker
                        // and stored back; the alive list above keeps its old order.
                        CAIUtils.OrderDrivesByDistanceToTarget(ref l, markers[0].position);
                        m_group.Drives = l;
                        
                        // Caps every drive at the slowest drive's maximum speed so that the group
                        // moves together.
                        SetGroupSpeed(false);
                        
                        // A group Attack becomes FollowPath for each drive; TraversePath stays
                        // TraversePath.
                        AIOrder.Order ao = (o.OrderId == AIOrder.Order.Attack) ? AIOrder.Order.FollowPath : AIOrder.Order.TraversePath;
                        
                        foreach (CAIDrive drv in drives) {
                            drv.EnqueueOrder(new AIOrder(m_group, ao, markers));
                        }
                    }
                break;
            	case AIOrder.Order.AggressiveAttack:
            		foreach (CAIDrive drv in drives) {
						drv.EnqueueOrder(new AIOrder(m_group, AIOrder.Order.AttackClosest, false, false, 0.0f));
            		}
            	break;
            	case AIOrder.Order.HitAndRun:
            		foreach (CAIDrive drv in drives) {
						// This is the same AttackClosest order as AggressiveAttack, but with the
						// first flag set and HitAndRunReportDelay.
						drv.EnqueueOrder(new AIOrder(m_group, AIOrder.Order.AttackClosest, true, false, CAIGroup.HitAndRunReportDelay));
            		}
            	break;
            	case AIOrder.Order.Bombard:
            		foreach (CAIDrive drv in drives) {
						drv.EnqueueOrder(new AIOrder(m_group, AIOrder.Order.KeepDistance));
            		}
            	break;
                case AIOrder.Order.DefendLocations:
                    m_markers = (List<CAIMain.Marker>) o.Param0;
                    if (m_markers != null) {
                        // The random start index spreads drives over the markers. Each drive gets
                        // at most one marker, up to the smaller of the two counts, and each move
                        // starts after a random delay.
                        int idx = Random.Range(0, m_markers.Count);
                        for (i=0;i<drives.Count && i<m_markers.Count;i++) {
                            CAIMain.Marker m = CAIUtils.GetNextFreeMarkerFromList(m_markers, idx, drives[i]);
                            if (m != null) {
                                Vector3 vp = CAIUtils.GetViaPoint(drives[i], m_group.Main.AIManager.Enemy, m.position, ((m_group.GroupNum & 1) == 0) ? m_group.Main.WP1s : m_group.Main.WP2s);
                                drives[i].EnqueueOrder(new AIOrder(m_group, AIOrder.Order.GoToVia, m, vp, false, CAIUtils.GetAggressiveRandomDelay(m_group.Main.AILevel, 0.5f, 4.0f)));
                            }
                        }
                        
                        // Drives beyond the marker count go straight to the waiting list; with an
                        // empty marker list, every living drive waits.
                        for (i=m_markers.Count;i<drives.Count;i++) {
                            m_drivesWaitingOrders.Add(drives[i]);
                        }
                        
                        m_movementFactor = (int) (32.0f * m_group.Main.AIMovementFactor);
                    }
                break;
                case AIOrder.Order.PatrolLocations:
                    // Patrol uses the same setup as Defend; only its report handling differs.
                    goto case AIOrder.Order.DefendLocations;
                case AIOrder.Order.MoveToLocations:
                    // This matches the Defend setup but adds no waiting drives and leaves the
                    // movement factor unchanged; its reports are ignored below.
                    m_markers = (List<CAIMain.Marker>) o.Param0;
                    if (m_markers != null) {
                        int idx = Random.Range(0, m_markers.Count);
                        for (i=0;i<drives.Count && i<m_markers.Count;i++) {
                            CAIMain.Marker m = CAIUtils.GetNextFreeMarkerFromList(m_markers, idx, drives[i]);
                            if (m != null) {
                                Vector3 vp = CAIUtils.GetViaPoint(drives[i], m_group.Main.AIManager.Enemy, m.position, ((m_group.GroupNum & 1) == 0) ? m_group.Main.WP1s : m_group.Main.WP2s);
                                drives[i].EnqueueOrder(new AIOrder(m_group, AIOrder.Order.GoToVia, m, vp, false, CAIUtils.GetAggressiveRandomDelay(m_group.Main.AILevel, 0.5f, 4.0f)));
                            }
                        }
                    }
                break;
                case AIOrder.Order.AttackUnit:
                    // Param0 is the drive that receives the order, and Param1 is passed on with
                    // it.
                    CAIDrive targetDrive = (CAIDrive) o.Param0;
                    if (targetDrive != null) {
                        targetDrive.EnqueueOrder(new AIOrder(m_group, AIOrder.Order.AttackUnit, o.Param1));
                    }
                break;
            }
            // The order is stored even if its case did nothing; it decides how later reports are
            // handled.
            m_currentOrder = o;
        }
        
        foreach (CAIDrive drv in m_group.Drives) {
            // Each drive gives up at most one report per tick.
            AIReport r =  drv.DequeueReport();
            if (r != null && m_currentOrder != null) {
                switch (m_currentOrder.OrderId) {
                    case AIOrder.Order.Attack:
                        // Each Busy or EnemyContact report restores speeds and schedules another
                        // round of staggered AttackClosest orders for all living drives.
                        if (r.ReportId == AIReport.Report.Busy || r.ReportId == AIReport.Report.EnemyContact) {
                            SetGroupSpeed(true);
                            AllAttackClosest();
                        }

	                    if (r.ReportId == AIReport.Report.LostEnemyContact) {
	                        drv.EnqueueOrder(new AIOrder(m_group, AIOrder.Order.AttackClosest, true, false, 0.0f));
	                    }                        
                    break;

                    case AIOrder.Order.AttackUnit:
	                    if (r.ReportId == AIReport.Report.LostEnemyContact) {
	                        drv.EnqueueOrder(new AIOrder(m_group, AIOrder.Order.AttackClosest, true, false, 0.0f));
	                    }
                    break;

                	case AIOrder.Order.HitAndRun:
	                    // HitAndRun loops: any contact or loss of contact sends the drive back to
	                    // its spawn point, and reaching the goto target sends it to attack again.
	                    if (r.ReportId == AIReport.Report.EnemyContact || r.ReportId == AIReport.Report.LostEnemyContact) {
	                        drv.EnqueueOrder(new AIOrder(m_group, AIOrder.Order.ReturnToSpawnPoint, true));
	                    }
	                    
	                    if (r.ReportId == AIReport.Report.GotoTargetReached) {
	                        drv.EnqueueOrder(new AIOrder(m_group, AIOrder.Order.AttackClosest, true, false, CAIGroup.HitAndRunReportDelay));
	                    }
                    break;

                	case AIOrder.Order.DefendLocations:
	                    if (r.ReportId == AIReport.Report.EnemyContact) {
	                        // The second flag set here is the one that later makes the drive
	                        // report LostEnemyContact.
	                        drv.EnqueueOrder(new AIOrder(m_group, AIOrder.Order.AttackClosest, false, true, 0.0f));
	                    }
	                    
	                    if (r.ReportId == AIReport.Report.GotoTargetReached) {
	                        m_drivesWaitingOrders.Add(drv);
	                    }	                
					break;

                    case AIOrder.Order.PatrolLocations:
	                    if (r.ReportId == AIReport.Report.GotoTargetReached) {
	                        m_drivesWaitingOrders.Add(drv);
	                    }
                        if (r.ReportId == AIReport.Report.EnemyContact) {
                            drv.EnqueueOrder(new AIOrder(m_group, AIOrder.Order.AttackClosest, false, true, 0.0f));
                        }
	                    // In a patrol, lost contact puts the drive back in the waiting list, so it
	                    // later moves to another marker.
	                    if (r.ReportId == AIReport.Report.LostEnemyContact) {
	                        m_drivesWaitingOrders.Add(drv);
	                    }
                    break;
                    case AIOrder.Order.MoveToLocations:
                    break;
                }
            }
        }
        
        CAIMain.Marker idleMarker;
        // Only the first waiting drive is tried. It stays at the head of the list until a free
        // marker is found.
        if (m_drivesWaitingOrders.Count > 0 && Random.Range(0, m_movementFactor) == 0 &&
            CAIUtils.GetNextFreeMarker(m_drivesWaitingOrders[0], m_group.Main.AIManager.Enemy, m_markers, out idleMarker)) 
        {
            Vector3 vp = CAIUtils.GetViaPoint(m_drivesWaitingOrders[0], m_group.Main.AIManager.Enemy, idleMarker.position, ((m_group.GroupNum & 1) == 0) ? m_group.Main.WP1s : m_group.Main.WP2s);
            m_drivesWaitingOrders[0].EnqueueOrder(new AIOrder(m_group, AIOrder.Order.GoToVia, idleMarker, vp, false, 0.0f));
            m_drivesWaitingOrders.RemoveAt(0);
        }
    }

    protected void PurgeReports()
    {
        foreach (CAIDrive drv in m_group.Drives) {
            drv.PurgeReports();
        }
    }
    
    protected void AllAttackClosest()
    {
        // One CAIEnqueOrderDelayed state is pushed onto the group state machine for each living
        // drive, each with its own random delay between the bounds 1 and 6.
        foreach (CAIDrive drv in m_group.Drives.FindAll(drv2 => drv2.Vehicle.UnState == CombatUnit.UnitState.Alive)) {
            m_group.SM.Push(new CAIEnqueOrderDelayed(m_group.SM, 
                                                     CAIUtils.GetAggressiveRandomDelay(m_group.Main.AILevel, 1.0f, 6.0f),
                                                     drv,
                                                     new AIOrder(m_group, AIOrder.Order.AttackClosest, false, false, 0.0f)));
        }
    }
    
    protected void SetGroupSpeed(bool restoreOriginal) 
    {
        if (restoreOriginal) {
            foreach (CAIDrive drv in m_group.Drives) {
                drv.RestoreMaxSpeed();
            }
        } else {
            // This finds the lowest maximum speed among all drives; for 12, 9 and 15, every drive
            // is set to 9.
            float ms = float.MaxValue;
            foreach (CAIDrive drv in m_group.Drives) {
                if (drv.GetMaxSpeed() < ms) {
                    ms = drv.GetMaxSpeed();
                }
            }
            foreach (CAIDrive drv in m_group.Drives) {
                drv.SetMaxSpeed(ms);
            }
        }
    }
}
