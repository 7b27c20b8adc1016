/*
 * Drive state that chases one CombatUnit, stored on the drive as TargetHQAttacker. On a timer, it
 * picks a position behind or close to the target and sets DrvState to NoPath, so that
 * CAIDrive.FixedUpdate requests a path there. It pops itself when an order is waiting or when the
 * target is killed, and in the second case it enqueues a LostEnemyContact report.
 */
using UnityEngine;

public class DSAttackUnit: SBState
{
    float m_nextRepathTime;
    float m_forceCheckTime;
    CAIDrive m_drive;

    public DSAttackUnit(CAIDrive drive, CombatUnit target)
    {
        m_drive = drive;

        m_drive.TargetHQAttacker = target;
    }

    public override void Push()
    {
        base.Push();
        // float.MinValue makes the first Tick after Push pick a target position at once.
        m_nextRepathTime = float.MinValue;
        m_forceCheckTime = float.MinValue;
    }

    public override void Tick()
    {
        base.Tick();

        if (m_drive.HasOrders)
        {
            m_drive.TargetHQAttacker = null;
            m_drive.MaybeStop();
            // HasOrders only counts the queue, so the order stays queued for DSIdle to dequeue.
            m_drive.SM.Pop();
            return;
        }

        DebugUtils.DevAssert(m_drive.TargetHQAttacker != null, "TargetHQAttacker is null");

        if (m_drive.TargetHQAttacker != null)
        {
            if (m_drive.TargetHQAttacker.UnState == CombatUnit.UnitState.Killed)
            {
                m_drive.TargetHQAttacker = null;
                m_drive.MaybeStop();

                m_drive.EnqueueReport(new AIReport(m_drive, AIReport.Report.LostEnemyContact));
                m_drive.SM.Pop();
            }
            else
            {
                // Force update while target Vehicle is moving
                bool forceUpdate = m_drive.TargetHQAttacker != null && m_drive.TargetHQAttacker.Type == UnitType.Vehicle && Mathf.Abs(((CombatVehicle)m_drive.TargetHQAttacker).CarPhysics.CurrentSpeed) > 1f;

                // This reads as: the force-check time has passed, or else the target is moving or
                // the repath timer has passed and the drive has a path or is stopped. While a path
                // search is pending, only the MaxPathSearchTime timer can restart it.
                if (Time.time > m_forceCheckTime || (forceUpdate || Time.time > m_nextRepathTime) && (m_drive.HasValidPath || m_drive.DrvState == CAIDrive.DriveState.Stopped))
                {
                    if (m_drive.BehindAttackMode)
                    {
                        m_drive.DrvTarget = CAIUtils.GetBehindPosition(m_drive, m_drive.TargetHQAttacker);
                    }
                    else
                    {
                        m_drive.DrvTarget = CAIUtils.GetCloseEnoughPosition(m_drive, m_drive.TargetHQAttacker, 0.8f);
                    }

                    m_drive.DrvState = CAIDrive.DriveState.NoPath;
                    m_nextRepathTime = Time.time + CAIUtils.GetAggressiveRandomDelay(m_drive.ParentGroup.Main.AILevel, 1f, 4f);
                    // In the unlikely event we dont get a path in 10s, start over.
                    m_forceCheckTime = Time.time + CAIDrive.MaxPathSearchTime;
                }
            }
        }
    }
}
