/*
 * Idle drive state. Each Tick either dequeues one order and pushes the matching drive state, or,
 * with a live weapon target, may turn to face that target. Once the target is gone, it may drive
 * back to the spot where it first turned.
 */
using UnityEngine;
using System.Collections.Generic;

public class DSIdle: SBState
{
    CAIDrive m_drive;
    bool m_fpOriginAvailable;
    Vector3 m_fpOrigin;

    public DSIdle(CAIDrive drive)
    {
        m_drive = drive;
        m_fpOriginAvailable = false;
    }

    public override void Tick()
    {
        base.Tick();

        // Handles one order per Tick. Parameters are cast by position, so an order whose Param
        // types do not match its OrderId throws InvalidCastException here.
        AIOrder order = m_drive.DequeueOrder();
        if (order != null)
        {
            // Any order cancels the pending return to the face-player origin.
            m_fpOriginAvailable = false;

            switch (order.OrderId)
            {
                case AIOrder.Order.AttackClosest:
                    m_drive.SM.PushSingle(new DSAttackClosest(m_drive, (bool)order.Param0, (bool)order.Param1, (float)order.Param2));
                    break;

                case AIOrder.Order.FollowPath:
                    m_drive.SM.PushSingle(new DSFollowPath(m_drive, (List<CAIMain.Marker>)order.Param0, true));
                    break;

                case AIOrder.Order.TraversePath:
                    m_drive.SM.PushSingle(new DSFollowPath(m_drive, (List<CAIMain.Marker>)order.Param0, false));
                    break;

                case AIOrder.Order.ReturnToSpawnPoint:
                    // Even group numbers route via WP1s and odd ones via WP2s. The same rule
                    // applies to the return trip below.
                    Vector3 viaPoint = CAIUtils.GetViaPoint(m_drive, m_drive.ParentGroup.Main.AIManager.Enemy, m_drive.SpawnPoint, (m_drive.ParentGroup.GroupNum & 1) == 0 ? m_drive.ParentGroup.Main.WP1s : m_drive.ParentGroup.Main.WP2s);
                    m_drive.SM.PushSingle(new DSGoTo(m_drive, m_drive.SpawnPoint, viaPoint, true, 0f, false));
                    break;

                case AIOrder.Order.KeepDistance:
                    m_drive.SM.PushSingle(new DSKeepDistance(m_drive));
                    break;

                case AIOrder.Order.GoTo:
                    m_drive.SM.PushSingle(new DSGoTo(m_drive, (CAIMain.Marker)order.Param0, (bool)order.Param1, (float)order.Param2, true));
                    break;

                case AIOrder.Order.GoToVia:
                    m_drive.SM.PushSingle(new DSGoTo(m_drive, (CAIMain.Marker)order.Param0, (Vector3)order.Param1, (bool)order.Param2, (float)order.Param3, true));
                    break;

                case AIOrder.Order.AttackUnit:
                    m_drive.SM.PushSingle(new DSAttackUnit(m_drive, (CombatUnit)order.Param0));
                    break;
            }
        }
        else if (m_drive.Vehicle.WeaponTarget != null && m_drive.Vehicle.WeaponTarget.UnState == CombatUnit.UnitState.Alive)
        {
            int random = UnityEngine.Random.Range(0, 3);       // 1/3 chance to check angle
            // Turns only when the angle also exceeds the drive's random threshold of 20 to 40
            // degrees.
            if (random == 0)
            {
                if (m_drive.AngleToWeaponTarget() > m_drive.MaxWeaponTargetAngle)
                {
                    // Only the first turn records an origin, and later turns keep it, so the
                    // return goes to the place where facing began.
                    if (m_fpOriginAvailable == false)
                    {
                        m_fpOriginAvailable = true;
                        m_fpOrigin = m_drive.Vehicle.transform.position;
                    }
                    m_drive.SM.PushSingle(new DSFacePlayer(m_drive, m_drive.Vehicle.transform.position, m_drive.Vehicle.WeaponTarget));
                }
            }
        }
        else if (m_fpOriginAvailable)
        {
            // Return to m_fpOrigin
            int random = UnityEngine.Random.Range(0, 16);       // 1/16 chance of returning
            if (random == 0)
            {
                if (m_drive.Vehicle.transform.position.XZDistance(m_fpOrigin) > 10f)    // Use 10f to avoid "twisting" around point
                {
                    // The origin is cleared before DSGoTo is pushed, so each recorded origin
                    // drives at most one return.
                    m_fpOriginAvailable = false;
                    Vector3 viaPoint = CAIUtils.GetViaPoint(m_drive, m_drive.ParentGroup.Main.AIManager.Enemy, m_fpOrigin, (m_drive.ParentGroup.GroupNum & 1) == 0 ? m_drive.ParentGroup.Main.WP1s : m_drive.ParentGroup.Main.WP2s);
                    m_drive.SM.PushSingle(new DSGoTo(m_drive, m_fpOrigin, viaPoint, true, 0f, false));
                }
            }
        }
    }
}
