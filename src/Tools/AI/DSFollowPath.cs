/*
 * A drive state that follows a list of markers in order. It moves to the next marker once within
 * 10 units (XZ) and reports TargetReached with the marker count after the last one. With
 * checkNewOrders it yields to new orders and halts to report EnemyContact. It keeps formation
 * behind the drive in front: it closes part of the gap when more than 15 units away and stops
 * otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class DSFollowPath : SBState
{
    protected CAIDrive                     m_drive;
    protected List<CAIMain.Marker>         m_markers;
    protected int                          m_currentMarker;
    protected bool						   m_checkNewOrders;
    
    public DSFollowPath(CAIDrive drive, List<CAIMain.Marker> markers, bool checkNewOrders)
    {
        m_drive = drive;
        m_markers = markers;
        m_checkNewOrders = checkNewOrders;
    }
    
    public override void Push() 
    {
        base.Push();
        // Each push starts again from the first marker. The list must not be empty, or the index
        // at 348 throws.
        m_currentMarker = 0;
    }
    
    public override void Tick() 
    {
        base.Tick();
        
        if (m_checkNewOrders && m_drive.HasOrders) {
            m_drive.MaybeStop();
            m_drive.SM.Pop();
            return;
        }
        
        // There is no pop here, so while an enemy is within 60 units or a recent attacker is set,
        // the drive reports and stops again on every tick.
        if (m_checkNewOrders && (m_drive.Vehicle.ClosestEnemyDistance < 60.0f || m_drive.Vehicle.RecentAttacker != null)) {
            m_drive.EnqueueReport(new AIReport(m_drive, AIReport.Report.EnemyContact));
            m_drive.MaybeStop();
            return;
        }		

        float dist = Extensions.XZDistance(m_drive.Vehicle.transform.position, m_markers[m_currentMarker].position);
        if (dist < 10.0f) {
			m_drive.AIManager.LogEvent(2, "MOVETO:Reached #" + m_currentMarker + " [" + m_drive.Name + "]");
            m_currentMarker++;
            if (m_currentMarker == m_markers.Count) {
                m_drive.EnqueueReport(new AIReport(m_drive, AIReport.Report.TargetReached, m_currentMarker));
                m_drive.SM.Pop();
                m_drive.MaybeStop();
                return;
            }
        }
        
        CAIDrive driveInFront = CAIUtils.GetDriveInFront(m_drive, m_drive.ParentGroup.Drives);
        if (driveInFront == null) {
            m_drive.DrvTarget = m_markers[m_currentMarker].position;
            // A drive that is already WaitingForPath keeps that state; any other state becomes
            // NoPath.
            if (m_drive.DrvState != CAIDrive.DriveState.WaitingForPath) {
                m_drive.DrvState = CAIDrive.DriveState.NoPath;
            }
        } else {
            float distToDrive = Extensions.XZDistance(m_drive.Vehicle.transform.position, driveInFront.Vehicle.transform.position);
            if (distToDrive > 15) {
                // The new target is 30 to 60 percent of the way to the leader. For example, a
                // 20-unit gap with 0.5 gives a point 10 units ahead.
                Vector3 t = (driveInFront.Vehicle.transform.position - m_drive.Vehicle.transform.position) * Random.Range(0.3f, 0.6f);
                Vector3 nt = m_drive.Vehicle.transform.position + t;
                m_drive.DrvTarget = nt;
                if (m_drive.DrvState != CAIDrive.DriveState.WaitingForPath) {
                    m_drive.DrvState = CAIDrive.DriveState.NoPath;
                }
            } else {
                m_drive.DrvState = CAIDrive.DriveState.Stop;
            }
        }
    }
}
