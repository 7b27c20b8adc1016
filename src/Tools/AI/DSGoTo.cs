/*
 * A drive state that moves to a point, optionally going first through a via point. It starts after
 * a delay and reports GotoTargetReached once within 7 units (XZ) of the final target. It steps
 * through four stages: set via, go via, set final, go final. Constructors given a via point start
 * at SetViaTarget, the others at SetFinalTarget. With useWPs the final point snaps to the closest
 * waypoint from one of two sets, chosen by group number parity. Marker variants clear the marker's
 * user on Pop.
 */
using UnityEngine;

public class DSGoTo : SBState
{
	public enum GoToState
	{
		SetViaTarget = 0,
		GoToViaTarget,
		SetFinalTarget,
		GoToFinalTarget,
	}
	
    protected CAIDrive         m_drive;
    protected Vector3          m_to;
	protected bool             m_useWPs;
	protected float            m_delay;
	protected float			   m_timeToStart;
	protected bool			   m_reportEnemyContact;
	protected CAIMain.Marker   m_myMarker;
	protected Vector3          m_viaPoint;
	protected GoToState        m_state;
    
	public DSGoTo(CAIDrive drive, Vector3 to, bool useWPs, float delay, bool reportEnemyContact)
	{
		m_drive = drive;
		m_to = to;
        m_useWPs = useWPs;
        m_delay = delay;
        m_reportEnemyContact = reportEnemyContact;
		m_myMarker = null;
		m_viaPoint = Vector3.zero;
		m_state = GoToState.SetFinalTarget;
	}

	public DSGoTo(CAIDrive drive, Vector3 to, Vector3 viaPoint, bool useWPs, float delay, bool reportEnemyContact) :
	              this(drive, to, useWPs, delay, reportEnemyContact)
	{
		m_viaPoint = viaPoint;
		m_state = GoToState.SetViaTarget;
	}
    
	public DSGoTo(CAIDrive drive, CAIMain.Marker marker, bool useWPs, float delay, bool reportEnemyContact) :
	              this(drive, marker.position, useWPs, delay, reportEnemyContact)
	{
		m_myMarker = marker;
	}
	
	public DSGoTo(CAIDrive drive, CAIMain.Marker marker, Vector3 viaPoint, bool useWPs, float delay, bool reportEnemyContact) :
	              this(drive, marker.position, useWPs, delay, reportEnemyContact)
	{
		m_myMarker = marker;
		m_viaPoint = viaPoint;
		m_state = GoToState.SetViaTarget;
	}
	
	public override void Push() 
	{
		base.Push();
		// The delay counts from the push and applies to the first leg, whether that is the via
		// point or the final target.
		m_timeToStart = Time.time + m_delay;
	}
	
	public override void Pop() 
	{
		// This clears the marker's user field when the state leaves the stack.
		if (m_myMarker != null) {
			m_myMarker.user = null;
			m_myMarker = null;
		}
	}
	
	public override void Tick() 
	{
		base.Tick();
		
		if (m_drive.HasOrders) {
			m_drive.MaybeStop();
			m_drive.SM.Pop();
			return;
		}
		
		// The contact report ends the move at once and is sent only once.
		if (m_reportEnemyContact && 
            ((m_drive.Vehicle.WeaponTarget != null && m_drive.Vehicle.WeaponTarget.UnState == CombatUnit.UnitState.Alive) ||
            (m_drive.Vehicle.RecentAttacker != null && m_drive.Vehicle.RecentAttacker.UnState == CombatUnit.UnitState.Alive)))
        {
            m_drive.MaybeStop();
            m_reportEnemyContact = false;
            m_drive.EnqueueReport(new AIReport(m_drive, AIReport.Report.EnemyContact));
            m_drive.SM.Pop();
            return;
        }
        
        switch (m_state) 
        {
        	case GoToState.SetViaTarget:
	        	if (Time.time >= m_timeToStart) {
			        m_drive.DrvTarget = m_viaPoint;
			        m_drive.DrvState = CAIDrive.DriveState.NoPath;
			        m_state = GoToState.GoToViaTarget;
			    }
        	break;
        	case GoToState.GoToViaTarget:
        		if (Extensions.XZDistance(m_drive.Vehicle.transform.position, m_viaPoint) < 7.0f) {
		        	// MinValue lets the final leg start with no second delay, and the goto sets
		        	// the final target in the same tick.
		        	m_timeToStart = float.MinValue;
		        	m_state = GoToState.SetFinalTarget;
		        	goto case GoToState.SetFinalTarget;
        		}
        	break;
        	case GoToState.SetFinalTarget:
		        if (Time.time >= m_timeToStart) {
                    if (m_useWPs) {
                        // Even group numbers use WP1s and odd ones use WP2s; for example, GroupNum
                        // 3 & 1 = 1 selects WP2s.
                        m_to = (m_drive.ParentGroup.GroupNum & 1) == 0 ? m_drive.ParentGroup.Main.WP1s.GetClosestPoint(m_to, m_drive, null) :
                                                            m_drive.ParentGroup.Main.WP2s.GetClosestPoint(m_to, m_drive, null);
                    }
			        m_drive.DrvTarget = m_to;
			        m_drive.DrvState = CAIDrive.DriveState.NoPath;
			        m_state = GoToState.GoToFinalTarget;
			    }
        	break;
        	case GoToState.GoToFinalTarget:
		        // m_to may be the snapped waypoint rather than the requested point.
		        if (Extensions.XZDistance(m_drive.Vehicle.transform.position, m_to) < 7.0f) {
		            m_drive.DrvState = CAIDrive.DriveState.Stop;
		            m_drive.EnqueueReport(new AIReport(m_drive, AIReport.Report.GotoTargetReached));
		            m_drive.SM.Pop();
		            return;
		        }
        	break;
        }
	}
}
