/*
 * A drive state that steers the vehicle toward a point 70% of the way to a target unit. It ends
 * when the weapon is within the allowed aim angle, the target is killed, the vehicle is more than
 * 10 units (XZ) from its origin, or 5 seconds have passed; pending orders end it at once.
 */
using UnityEngine;

public class DSFacePlayer : SBState 
{
	protected CAIDrive	        m_drive;
	protected Vector3            m_origin;
	protected CombatUnit         m_targetUnit;
	protected float              m_endTime;

	public DSFacePlayer(CAIDrive drive, Vector3 origin, CombatUnit targetUnit)
	{
		m_drive = drive;
		m_origin = origin;
		m_targetUnit = targetUnit;
	}

	public override void Push()
	{
		base.Push();
		SetDriveTarget();
		m_drive.DrvState = CAIDrive.DriveState.NoPath;
		m_endTime = Time.time + 5f;
		m_drive.SetFacePlayerSpeed();
	}

	public override void Tick()
	{
		base.Tick();
	
		if (m_drive.HasOrders) {
			m_drive.MaybeStop();
			m_drive.SM.Pop();
			m_drive.TargetHQAttacker = null;
			return;
		}

		SetDriveTarget();

		if (Extensions.XZDistance((m_drive.Vehicle.transform.position), m_origin) > 10.0f 
			|| m_targetUnit.UnState == CombatUnit.UnitState.Killed
			|| m_drive.AngleToWeaponTarget() <= m_drive.MaxWeaponTargetAngle
			|| Time.time > m_endTime)
		{
			m_drive.DrvState = CAIDrive.DriveState.Stop;
			m_drive.ResetFacePlayerSpeed();
			m_drive.SM.Pop();
		}
	}

	private void SetDriveTarget()
	{
		// This moves from the vehicle toward the target by a factor of 0.7. For example, a vehicle
		// at (0,0,0) and a target at (10,0,0) give (7,0,0).
		m_drive.DrvTarget = m_drive.Vehicle.transform.position - (m_drive.Vehicle.transform.position - m_targetUnit.transform.position) * .7f;
	}
}
