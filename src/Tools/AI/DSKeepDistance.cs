/*
 * A drive state that keeps moving the drive to a close-enough position (factor 0.8) relative to
 * the closest enemy. It rechecks on a random timer and at least every 10 seconds, and pops when
 * new orders arrive.
 */
using UnityEngine;

public class DSKeepDistance : SBState
{
    protected CAIDrive    m_drive;
    protected float       m_nextCheckTime;
    protected float       m_forceCheckTime;
    
    public DSKeepDistance(CAIDrive drive)
    {
        m_drive = drive;
    }
        
    public override void Push() 
    {
        base.Push();
        m_nextCheckTime = float.MinValue;
        m_forceCheckTime = float.MinValue;
    }
    
    public override void Tick() 
    {
        base.Tick();
        if (m_drive.HasOrders) {
            m_drive.MaybeStop();
            m_drive.SM.Pop();
            return;
        }
        
        CombatUnit closestEnemy = m_drive.Vehicle.ClosestEnemy;
        bool tooClose = false;
        
        if (closestEnemy != null) {
            // "Too close" means within the enemy's own AttackRange on the XZ plane.
            tooClose = (Extensions.XZDistance(closestEnemy.transform.position, m_drive.transform.position) < closestEnemy.AttackRange);
        }
        // Being too close lets a timed recheck run even when the drive has no valid path and is
        // not stopped.
        if (Time.time > m_forceCheckTime || ((Time.time > m_nextCheckTime) && (tooClose || m_drive.HasValidPath || m_drive.DrvState == CAIDrive.DriveState.Stop))) {
            if (closestEnemy != null) {
                m_drive.DrvTarget = CAIUtils.GetCloseEnoughPosition(m_drive, closestEnemy, 0.8f);
                m_drive.DrvState = CAIDrive.DriveState.NoPath;
            }
            m_nextCheckTime = Time.time + CAIUtils.GetAggressiveRandomDelay(m_drive.ParentGroup.Main.AILevel, 1.0f, 4.0f);
            m_forceCheckTime = Time.time + 10.0f;
        }        
    }
}
