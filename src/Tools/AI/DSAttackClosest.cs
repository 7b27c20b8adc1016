/*
 * An AI state that drives a vehicle toward its closest living enemy, either to a close-enough
 * point or, in behind-attack mode, to a point behind that enemy, and re-plans on timers. Each Tick
 * first checks whether pending orders let the state end, then refreshes the enemy and the behind
 * position. It may then enqueue an enemy-contact or lost-contact report and pop itself from the
 * drive's state machine. Push resets the timers so that the first Tick always repaths.
 */
using UnityEngine;

public class DSAttackClosest : SBState
{
    protected CAIDrive    m_drive;
    protected float       m_nextRepathTime;
    protected float       m_forceCheckTime;
    protected bool        m_reportEnemyContact;
    protected bool		  m_reportLostEnemyContact;
    protected bool        m_hadEnemyContact;
    protected float 	  m_reportDelay;
    protected float       m_firstContactTime;
    protected Vector3     m_behindPos;
    protected CombatUnit  m_currentEnemy;
    
    public DSAttackClosest(CAIDrive drive, bool reportEnemyContact, bool reportLostEnemyContact, float reportDelay)
    {
        m_drive = drive;
        m_reportEnemyContact = reportEnemyContact;
        m_reportLostEnemyContact = reportLostEnemyContact;
        m_reportDelay = reportDelay;
        // float.MinValue means no contact has been seen yet, and Tick tests for this with < 0.
        m_firstContactTime = float.MinValue;
        m_currentEnemy = m_drive.Vehicle.ClosestEnemy;
    }

    public override void Push() 
    {
        base.Push();
        m_nextRepathTime = float.MinValue;
        m_forceCheckTime = float.MinValue;
        m_hadEnemyContact = false;
    }
    
    public override void Tick() 
    {
        base.Tick();
        
        // With orders pending, the state ends at once unless it is in behind-attack mode, where it
        // ends only after stopping within 5 units (XZ) of the behind position.
        if (m_drive.HasOrders) {
            if (!m_drive.BehindAttackMode ||
                (m_drive.DrvState == CAIDrive.DriveState.Stop && Extensions.XZDistance(m_drive.Vehicle.transform.position, m_behindPos) < 5.0f)) {
                m_drive.MaybeStop();
                m_drive.SM.Pop();
                return;
            }
        }
        
        if (m_currentEnemy == null || m_currentEnemy.UnState == CombatUnit.UnitState.Killed) {
            m_currentEnemy = m_drive.Vehicle.ClosestEnemy;
        }
        
        if (m_currentEnemy != null && m_drive.BehindAttackMode) {
            m_behindPos = CAIUtils.GetBehindPosition(m_drive, m_currentEnemy);
        }
        
        if (m_reportEnemyContact && 
            ((m_drive.Vehicle.WeaponTarget != null && m_drive.Vehicle.WeaponTarget.UnState == CombatUnit.UnitState.Alive) ||
            (m_drive.Vehicle.RecentAttacker != null && m_drive.Vehicle.RecentAttacker.UnState == CombatUnit.UnitState.Alive)))
        {
        	// The first qualifying Tick only records the contact time and returns. For example,
        	// with contact at 12s and a delay of 3, the report goes out after 15s, and only once
        	// the same stop condition as above holds.
        	if (m_firstContactTime < 0 || Time.time > m_firstContactTime + m_reportDelay) {
	        	if (m_firstContactTime < 0) {
	        		m_firstContactTime = Time.time;
	        		return;
	        	} else if (!m_drive.BehindAttackMode ||
		            (m_drive.DrvState == CAIDrive.DriveState.Stop && Extensions.XZDistance(m_drive.Vehicle.transform.position, m_behindPos) < 5.0f)) {
		            m_drive.MaybeStop();
		            // Cleared so that this instance sends the contact report only once.
		            m_reportEnemyContact = false;
		            m_drive.EnqueueReport(new AIReport(m_drive, AIReport.Report.EnemyContact));
		            m_drive.SM.Pop();
		            return;
	        	}
	        }
        }
        
        if (m_drive.Vehicle.WeaponTarget != null && m_drive.Vehicle.WeaponTarget.UnState == CombatUnit.UnitState.Alive) {
            m_hadEnemyContact = true;
        }
        
        // Lost contact counts only after a live weapon target has been seen since the last Push,
        // which resets m_hadEnemyContact.
        if (m_reportLostEnemyContact && m_hadEnemyContact && m_drive.Vehicle.WeaponTarget == null) {
            m_drive.MaybeStop();
            m_reportLostEnemyContact = false;
            m_drive.EnqueueReport(new AIReport(m_drive, AIReport.Report.LostEnemyContact));
            m_drive.SM.Pop();
            return;
        }

		// A Vehicle-typed enemy moving faster than 1 bypasses the random repath timer below.
		bool auxIsMoving = m_currentEnemy != null && m_currentEnemy.Type == UnitType.Vehicle && Mathf.Abs(((CombatVehicle)m_currentEnemy).CarPhysics.CurrentSpeed) > 1.0f;

        // Repath when the 10-second forced check expires, or when the enemy moves or the random
        // delay passes while the drive has a valid path or is stopped.
        if (Time.time > m_forceCheckTime || ((auxIsMoving || Time.time > m_nextRepathTime) && (m_drive.HasValidPath || m_drive.DrvState == CAIDrive.DriveState.Stop))) {
            if (m_currentEnemy != null) {
                // The behind position is set first and is overwritten outside behind-attack mode
                // by a close-enough point computed with 0.8.
                m_drive.DrvTarget = m_behindPos;

                if (!m_drive.BehindAttackMode) {
                    m_drive.DrvTarget = CAIUtils.GetCloseEnoughPosition(m_drive, m_currentEnemy, 0.8f);
                }

                m_drive.DrvState = CAIDrive.DriveState.NoPath;
            } else {
                m_drive.MaybeStop();
            }
            m_nextRepathTime = Time.time + CAIUtils.GetAggressiveRandomDelay(m_drive.ParentGroup.Main.AILevel, 1.0f, 4.0f);
            m_forceCheckTime = Time.time + 10.0f;
        }
    }
}
