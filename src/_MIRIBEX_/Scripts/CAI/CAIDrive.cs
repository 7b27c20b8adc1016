/*
 * Drives one CombatVehicle for an AI group. An SBStateMachine of drive states, ticked from
 * ProcessAI, decides where to go by setting DrvTarget and DrvState. FixedUpdate turns that state
 * into path requests through CAIUtils: NoPath moves to a waiting state, then to Driving, and to
 * Stopped within 5 units of the target. FixedUpdate also decides, on a cooldown shared with the
 * group's Main, whether the vehicle uses its AI ability. The vehicle's top speed is capped at the
 * lower of a desired speed and a face-player speed. Once the vehicle is killed, the state machine
 * is deleted and FixedUpdate does nothing further.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CAIDrive: AIUnit
{
    /// <summary>
    /// Stop is a request set from outside. FixedUpdate turns it into Stopped after clearing the
    /// path, and Stopped is the resting state.
    /// </summary>
    public enum DriveState
    {
        Invalid = -1,
        Stopped,
        NoPath,
        WaitingForReversePath,
        WaitingForPath,
        Driving,
        Stop,
    }

    /// <summary>
    /// Seconds DSAttackUnit waits before it forces a fresh target position and path request, even
    /// if the earlier search has not finished.
    /// </summary>
    public const float MaxPathSearchTime = 10f;

    DriveState m_driveState = DriveState.Invalid;
    CombatVehicle m_vehicle;
    CAIGroup m_parentGroup;
    SBStateMachine m_sm;

    Vector3 m_spawnPoint;
    Vector3 m_driveTarget;

    /// <summary>
    /// True after a path request succeeds. It is cleared on NoPath, on arrival and on Stop.
    /// </summary>
    bool m_hasValidPath;
    /// <summary>
    /// Together with m_facePlayerSpeed, this is one of two independent caps. Each speed setter
    /// below writes CarPhysics.MaxSpeed as the smaller of the two.
    /// </summary>
    float m_desiredSpeed;
    float m_facePlayerSpeed;

    ///<summary>Angle from forward at which the AI stops to look at the Player</summary>
    float m_maxWeaponTargetAngle;

    ///<summary>While driving, AI switches to AttackUnit to attack this unit</summary>
    CombatUnit m_targetHQAttacker;

    ///<summary>AI program attacks behind the target.</summary>
    bool m_behindAttackMode;

    public CombatVehicle Vehicle
    {
        get { return m_vehicle; }
    }

    public CAIGroup ParentGroup
    {
        get { return m_parentGroup; }
    }

    public SBStateMachine SM
    {
        get { return m_sm; }
    }

    public Vector3 SpawnPoint
    {
        get { return m_spawnPoint; }
    }

    /// <summary>
    /// The point at which we are driving to/driving from.
    /// </summary>
    public Vector3 DrvTarget
    {
        get { return m_driveTarget; }
        set { m_driveTarget = value; }
    }

    /// <summary>
    /// The drive state.
    /// </summary>
    public DriveState DrvState
    {
        get { return m_driveState; }
        set { m_driveState = value; }
    }

    public bool HasValidPath
    {
        get { return m_hasValidPath; }
    }

    public bool DrvTargetReached
    {
        // Needs both the Stopped state and an XZ distance under 5. A drive is also Stopped before
        // it ever moves, so the distance check keeps it from counting a far target as reached.
        get { return m_driveState == DriveState.Stopped && Vehicle.transform.position.XZDistance(m_driveTarget) < 5f; }
    }

    public float MaxWeaponTargetAngle
    {
        get { return m_maxWeaponTargetAngle; }
    }

    public CombatUnit TargetHQAttacker
    {
        get { return m_targetHQAttacker; }
        set { m_targetHQAttacker = value; }
    }

    public bool BehindAttackMode
    {
        get { return m_behindAttackMode; }
    }

    /// <summary>
    /// Inits the instance.
    /// </summary>
    /// <param name="aiManager"></param>
    /// <param name="parentGroup"></param>
    /// <param name="name"></param>
    /// <param name="vehicle"></param>
    public void Init(AIManager aiManager, CAIGroup parentGroup, string name, CombatVehicle vehicle)
    {
        // Passing this drive as parentObject makes ParentObject return the CAIDrive itself.
        base.Init(aiManager, parentGroup, name, this);
        m_parentGroup = parentGroup;
        m_vehicle = vehicle;
        // Records the vehicle's position at Init. DSIdle drives back here for ReturnToSpawnPoint
        // orders.
        m_spawnPoint = Vehicle.transform.position;
        m_driveState = DriveState.Stopped;

        m_desiredSpeed = Vehicle.CarPhysics.MaxSpeed;
        // float.MaxValue means no face-player cap, so MaxSpeed follows m_desiredSpeed alone until
        // SetFacePlayerSpeed runs.
        m_facePlayerSpeed = float.MaxValue;
        // Gives each drive a random threshold between 20 and 40 degrees. DSIdle compares
        // AngleToWeaponTarget against it before pushing DSFacePlayer.
        m_maxWeaponTargetAngle = UnityEngine.Random.Range(20f, 40f);

        DebugUtils.DevAssert(Vehicle.CarPhysics != null, "CarPhysics");
        parentGroup.Main.Drives.Add(this);

        m_sm = new SBStateMachine();

        // Armored and Artillery vehicles skip this, so their behind-attack mode stays false.
        if (m_vehicle.ConfigVehicle.Class != VehicleClass.Armored && m_vehicle.ConfigVehicle.Class != VehicleClass.Artillery)
        {
            m_behindAttackMode = CAIUtils.GetBehindAttackMode(m_parentGroup.Main.AILevel);
        }

        // DSIdle is the first state pushed. It is the one that reads queued orders and pushes the
        // other drive states.
        m_sm.Push(new DSIdle(this));
    }

    /// <summary>
    /// Call regularly to process AI.
    /// </summary>
    public override void ProcessAI()
    {
        // Death is checked on every tick. On death the target is cleared and the state machine is
        // deleted once. Setting m_sm to null makes FixedUpdate return early from then on.
        if (m_vehicle.UnState != CombatUnit.UnitState.Killed)
        {
            base.ProcessAI();
            m_sm.Tick();
        }
        else
        {
            TargetHQAttacker = null;
            if (m_sm != null)
            {
                m_sm.Delete();
                m_sm = null;
            }
        }
    }

    protected void FixedUpdate()
	{
        if (m_sm == null)
        {
            return;
        }

        // The path lifecycle runs as follows. NoPath asks for a path, and GetPath picks a waiting
        // state. A waiting state polls CAIUtils until a result exists. Driving checks for arrival
        // on each physics step.
        switch (m_driveState)
        {
            case DriveState.Stopped:
                {
                    break;
                }

            case DriveState.NoPath:
                {
                    m_hasValidPath = false;

                    GetPath();
                }
                break;

            case DriveState.WaitingForPath:
                {
                    bool pathFailed;
                    // While VehiclePathAvailable returns false, the state is kept and polled again
                    // on the next FixedUpdate. pathFailed is only acted on once it returns true.
                    if (CAIUtils.VehiclePathAvailable(this, out pathFailed))
                    {
                        if (pathFailed)
                        {
                            // A failed forward path is requested again for the same target and the
                            // state stays WaitingForPath. This repeats until a search succeeds or
                            // a drive state changes the target.
                            CAIUtils.SetVehiclePath(this, m_driveTarget, ParentGroup.Main.WP1s, false);
                        }
                        else
                        {
                            m_hasValidPath = true;
                            m_driveState = DriveState.Driving;
                        }
                    }
                }
                break;

            case DriveState.WaitingForReversePath:
                {
                    bool pathFailed;

                    if (CAIUtils.VehiclePathAvailable(this, out pathFailed))
                    {
                        if (pathFailed)
                        {
                            // A failed reverse search falls back to a forward request for the same
                            // target.
                            CAIUtils.SetVehiclePath(this, m_driveTarget, ParentGroup.Main.WP1s, false);
                            m_driveState = DriveState.WaitingForPath;
                        }
                        else
                        {
                            m_hasValidPath = true;
                            m_driveState = DriveState.Driving;
                        }
                    }
                }
                break;

            case DriveState.Driving:
                {
                    // The arrival radius is 5 units on the XZ plane, the same radius
                    // DrvTargetReached uses.
                    if (Vehicle.transform.position.XZDistance(m_driveTarget) < 5f)
                    {
                        CAIUtils.ClearVehiclePath(this);
                        m_driveState = DriveState.Stopped;
                        m_hasValidPath = false;
                    }
                    else
                    {
                        // While the target is still more than 5 units away, a new path is
                        // requested on each Driving step. That moves the state back to a waiting
                        // state, and m_hasValidPath keeps the true value from the last success. A
                        // reverse path can be chosen again whenever the vehicle is under attack.
                        GetPath();
                    }
               }
               break;

            case DriveState.Stop:
                {
                    CAIUtils.ClearVehiclePath(this);
                    m_driveState = DriveState.Stopped;
                    m_hasValidPath = false;
                }
                break;
        }

        // Runs on every physics step while the state machine exists, whatever the drive state.
        Consumable();
    }

    void GetPath()
    {
        // Reversing needs all three conditions: the config switch, the vehicle under attack, and
        // the route reporting the target reachable in reverse. Otherwise a forward path is
        // requested.
        if (ConfigConsts.Inst.AllowAIReversing && m_vehicle.UnderAttack && m_vehicle.Route.TargetReachableByReversing(m_driveTarget))
        {
            CAIUtils.SetVehiclePath(this, m_driveTarget, ParentGroup.Main.WP1s, true);
            m_driveState = DriveState.WaitingForReversePath;
        }
        else
        {
            CAIUtils.SetVehiclePath(this, m_driveTarget, ParentGroup.Main.WP1s, false);
            m_driveState = DriveState.WaitingForPath;
        }
    }

    public void SetMaxSpeed(float speed)
    {
        m_desiredSpeed = speed;
        // Example: a desired speed of 30 with a face-player cap of 8 gives MaxSpeed 8. With the
        // cap still at float.MaxValue, MaxSpeed is 30.
        Vehicle.CarPhysics.MaxSpeed = Mathf.Min(m_desiredSpeed, m_facePlayerSpeed);
    }

    public void SetFacePlayerSpeed()
    {
        // The cap is 20% of the original top speed, never below 5. An original speed of 40 gives
        // 8, while 20 gives 4, which is raised to 5.
        m_facePlayerSpeed = Mathf.Max(5f, Vehicle.CarPhysics.OriginalMaxSpeed * 0.2f);
        Vehicle.CarPhysics.MaxSpeed = Mathf.Min(m_desiredSpeed, m_facePlayerSpeed);
    }

    public void ResetFacePlayerSpeed()
    {
        // Sets the cap to the original top speed, not to float.MaxValue. It therefore limits a
        // desired speed only if that was set above OriginalMaxSpeed.
        m_facePlayerSpeed = Vehicle.CarPhysics.OriginalMaxSpeed;
        Vehicle.CarPhysics.MaxSpeed = Mathf.Min(m_desiredSpeed, m_facePlayerSpeed);
    }

    public void RestoreMaxSpeed()
    {
        m_desiredSpeed = Vehicle.CarPhysics.OriginalMaxSpeed;
        Vehicle.CarPhysics.MaxSpeed = Mathf.Min(m_desiredSpeed, m_facePlayerSpeed);
    }

    /// <summary>
    /// Returns the original top speed, not the currently capped MaxSpeed.
    /// </summary>
    public float GetMaxSpeed()
    {
        return Vehicle.CarPhysics.OriginalMaxSpeed;
    }

    public float AngleToWeaponTarget()
    {
        if (Vehicle.WeaponTarget == null)
        {
            return 0f;
        }

        Vector3 vec = Vehicle.WeaponTarget.transform.position - Vehicle.transform.position;
        // Vector3.Angle gives an unsigned angle from 0 to 180 degrees. It includes the height
        // difference, because vec is not flattened.
        float angle = Vector3.Angle(Vehicle.transform.forward, vec);

        return angle;
    }

    public void MaybeStop()
    {
    }

    void Consumable()
    {
        // The chance grows linearly with AILevel. For example, an EnemyConsumableChance of 0.5 at
        // AILevel 60 gives 0.3, which is compared with a uniform roll between 0 and 1.
        float chance = ConfigManager.Instance.ConfigData.Consts.EnemyConsumableChance * m_parentGroup.Main.AILevel / 100f;

        // To pass, all of these must hold: an ability is configured, the cooldown shared on
        // Main.NextConsumableTime has passed, charges remain, the vehicle is visible, and the roll
        // succeeds. Once passed, a new cooldown is started at the end even if the chosen ability
        // does not fire.
        if (m_vehicle.ConfigAbility != null && Time.time > m_parentGroup.Main.NextConsumableTime && m_vehicle.NumAIAbilitiesAvail > 0 &&
            m_vehicle.SpawnState == CombatUnit.UnitSpawnState.Visible && UnityEngine.Random.Range(0f, 1f) <= chance)
        {
            int closeCount = 0;     // enemies in AOE
            int totalCount = 0;     // total enemies on map
            m_vehicle.PrepareAIAbility();

            switch (m_vehicle.ConfigAbility.Type)
            {
                case AbilityType.Molotov:
                case AbilityType.GasCanister:
                case AbilityType.ScatterMines:
                case AbilityType.AirStrike:
                case AbilityType.AirStrikeMolotov:
                case AbilityType.RPG:
                {
                    // Aims at the first unit GetValidAbilityTargets returns. An empty list spends
                    // no charge but still restarts the cooldown.
                    List<CombatUnit> list = m_vehicle.GetValidAbilityTargets();
                    if (list.Count > 0)
                    {
                        if (m_vehicle.ConfigAbility.Type == AbilityType.AirStrike || m_vehicle.ConfigAbility.Type == AbilityType.AirStrikeMolotov)
                        {
                            SingletonMono<CombatUnitManager>.Instance.Talk(m_vehicle, CombatUnitManager.TalkMessage.Incoming);
                        }
                        m_vehicle.MapTargetClick(list[0].transform.position);
                        m_vehicle.NumAIAbilitiesAvail--;
                    }
                }
                break;

                case AbilityType.Drone:
                {
                    // Launches the drone 15 units above the vehicle with no further condition, so
                    // a charge is spent every time this type passes the gate.
                    m_vehicle.LaunchDrone(m_vehicle.ConfigAbility.Thing, m_vehicle.transform.position + new Vector3(0f, 15f, 0f), true);
                    m_vehicle.NumAIAbilitiesAvail--;
                    m_vehicle.EnableAbility();
                    SingletonMono<CombatUnitManager>.Instance.Talk(m_vehicle, CombatUnitManager.TalkMessage.Drone);
                }
                break;

                case AbilityType.ExplosiveDrone:
                {
                    if (m_vehicle.LaunchExplosiveDrone())
                    {
                        SingletonMono<CombatUnitManager>.Instance.Talk(m_vehicle, CombatUnitManager.TalkMessage.ExplosiveDrone);
                        m_vehicle.NumAIAbilitiesAvail--;
                        m_vehicle.EnableAbility();
                    }
                }
                break;

                case AbilityType.Turret:
                {
                    if (m_vehicle.WeaponTarget != null)
                    {
                        // Places the turret at a random offset of up to AbilityRadius from the
                        // vehicle, built from insideUnitSphere passed through x0z. This happens
                        // only while the vehicle has a weapon target.
                        m_vehicle.MapTargetClick(m_vehicle.transform.position + (UnityEngine.Random.insideUnitSphere * m_vehicle.AbilityRadius).x0z());
                        m_vehicle.NumAIAbilitiesAvail--;
                    }
                }
                break;

                case AbilityType.ArtilleryStrike:
                {
                    // Picks the farthest alive, fog-visible friendly unit that is still inside
                    // AbilityRadius. Because maxDist starts at float.MinValue, the first match
                    // wins, and any farther match replaces it. For example, with units at 10 and
                    // 25 inside a radius of 30, the unit at 25 is struck.
                    float maxDist = float.MinValue;
                    CombatUnit workingUnit = null;

                    for (int i = 0; i < SingletonMono<CombatUnitManager>.Instance.FriendlyUnits.Count; i++)
                    {
                        CombatUnit unit = SingletonMono<CombatUnitManager>.Instance.FriendlyUnits[i];
                        float dist = m_vehicle.transform.position.XZDistance(unit.transform.position);
                        if (dist < m_vehicle.AbilityRadius && dist > maxDist && unit.UnState == CombatUnit.UnitState.Alive && unit.FOWVisible)
                        {
                            maxDist = dist;
                            workingUnit = unit;
                        }
                    }

                    if (workingUnit != null)
                    {
                        m_vehicle.MapTargetClick(workingUnit.transform.position);
                        m_vehicle.NumAIAbilitiesAvail--;
                        SingletonMono<CombatUnitManager>.Instance.Talk(m_vehicle, CombatUnitManager.TalkMessage.Incoming);
                    }
                }
                break;

                case AbilityType.Turbo:
                {
                    // Turbo is used only while the drive state is Driving.
                    if (m_driveState == DriveState.Driving)
                    {
                        m_vehicle.AbilityClicked();
                        m_vehicle.NumAIAbilitiesAvail--;
                    }
                }
                break;

                case AbilityType.SupplyDrop:
                {
                    float pct = 0f;
                    for (int i = 0; i < SingletonMono<CombatUnitManager>.Instance.EnemyUnits.Count; i++)
                    {
                        CombatUnit unit = SingletonMono<CombatUnitManager>.Instance.EnemyUnits[i];
                        if (m_vehicle.transform.position.XZDistance(unit.transform.position) < m_vehicle.AbilityRadius && m_vehicle.UnState == CombatUnit.UnitState.Alive)
                        {
                            pct += unit.NormalizedHealth;
                            closeCount++;
                        }
                        if (m_vehicle.UnState == CombatUnit.UnitState.Alive)
                        {
                            totalCount++;
                        }
                    }

                    // The drop goes ahead only when the average NormalizedHealth of the units in
                    // range is under 0.8. For example, two in range at 0.5 and 0.9 average 0.7, so
                    // the drop fires. With no units counted, both counts are 0 and pct /
                    // closeCount is 0/0, which is NaN, so the comparison is false.
                    if (totalCount == closeCount || closeCount > 1) // Need more than 1 enemy
                    {
                        if (pct / closeCount < 0.8f)
                        {
                            m_vehicle.AbilityClicked();
                            m_vehicle.NumAIAbilitiesAvail--;
                        }
                    }
                }
                break;

                case AbilityType.AimedShot:
                case AbilityType.PerformanceBoost:
                {
                    for (int i = 0; i < SingletonMono<CombatUnitManager>.Instance.EnemyVehicles.Count; i++)
                    {
                        CombatUnit unit = SingletonMono<CombatUnitManager>.Instance.EnemyVehicles[i];
                        if (unit != m_vehicle && m_vehicle.transform.position.XZDistance(unit.transform.position) < m_vehicle.AbilityRadius && m_vehicle.UnState == CombatUnit.UnitState.Alive)
                        {
                            closeCount++;
                        }
                        if (m_vehicle.UnState == CombatUnit.UnitState.Alive)
                        {
                            totalCount++;
                        }
                    }

                    if (m_vehicle.ClosestValidEnemy != null)
                    {
                        // Fires when every counted vehicle is in range or more than one is, and
                        // only while ClosestValidEnemy exists.
                        if (totalCount == closeCount || closeCount > 1) // Need more than 1 enemy
                        {
                            m_vehicle.AbilityClicked();
                            m_vehicle.NumAIAbilitiesAvail--;
                        }
                    }
                }
                break;

                case AbilityType.SelfRepair:
                {
                    // Self-repair fires only below half health.
                    if (m_vehicle.NormalizedHealth < 0.5f)
                    {
                        m_vehicle.AbilityClicked();
                        m_vehicle.NumAIAbilitiesAvail--;
                    }
                }
                break;

                case AbilityType.GasBurst:
                case AbilityType.EMPMine:
                {
                    UseRangeAbility(m_vehicle.AbilityRadius, false);
                }
                break;

                case AbilityType.IncreaseRange:
                {
                    // IncreaseRange is used only when there is no weapon target, whereas the
                    // boosts below need one.
                    if (m_vehicle.WeaponTarget == null)
                    {
                        m_vehicle.AbilityClicked();
                        m_vehicle.NumAIAbilitiesAvail--;
                    }
                }
                break;

                case AbilityType.IncreaseROF:
                case AbilityType.IncreasePenetration:
                case AbilityType.IncreaseDamage:
                case AbilityType.IncreaseAOE:
                {
                    if (m_vehicle.WeaponTarget != null)
                    {
                        m_vehicle.AbilityClicked();
                        m_vehicle.NumAIAbilitiesAvail--;
                    }
                }
                break;

                case AbilityType.Mine:
                case AbilityType.ExplosiveBarrel:
                {
                    if (m_vehicle.WeaponTarget != null)
                    {
                        m_vehicle.AbilityClicked();
                        m_vehicle.NumAIAbilitiesAvail--;
                    }
                }
                break;

                case AbilityType.RollingMine:
                {
                    // RollingMine uses 80% of RangeMultiplier as its range. Passing singleTarget
                    // means one friendly vehicle in range is enough.
                    UseRangeAbility(m_vehicle.ConfigAbility.RangeMultiplier * 0.8f, true);
                }
                break;

                case AbilityType.RadioSilence:
                {
                }
                break;

                case AbilityType.HunkerDown:
                {
                }
                break;

                case AbilityType.Ramming:
                {
                }
                break;
            }

            // Calculate delay based on this unit's AI Level.
            float mult = (100f - m_parentGroup.Main.AILevel) / 50f + 0.5f;  // 0.5 to 2.5       decreasing as AI Level increases
            // Example: AILevel 50 gives mult 1.5, so delay bounds of 4 and 8 put the next use 6 to
            // 12 seconds away. This applies to every drive that shares this Main.
            m_parentGroup.Main.NextConsumableTime = Time.time + mult * UnityEngine.Random.Range(ConfigConsts.Inst.AIConsumableDelayMin, ConfigConsts.Inst.AIConsumableDelayMax);
        }
    }

    /// <summary>
    /// Counts FriendlyVehicles inside range. With singleTarget, it fires when ClosestValidEnemy
    /// exists and at least one vehicle is in range. Otherwise it fires when ClosestValidEnemy
    /// exists and either every counted vehicle is in range or more than one is. Each use spends one
    /// charge.
    /// </summary>
    void UseRangeAbility(float range, bool singleTarget)
    {
        int totalCount = 0;     // total friends on map
        int closeCount = 0;     // friends in AOE

        for (int i = 0; i < SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles.Count; i++)
        {
            CombatUnit unit = SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles[i];
            if (m_vehicle.transform.position.XZDistance(unit.transform.position) < range && m_vehicle.UnState == CombatUnit.UnitState.Alive
                && (m_vehicle.FOWVisible))
            {
                closeCount++;
            }
            if (m_vehicle.UnState == CombatUnit.UnitState.Alive)
            {
                totalCount++;
            }
        }

        bool doAbility = false;
        if (singleTarget)
        {
            if (m_vehicle.ClosestValidEnemy != null && closeCount > 0)
            {
                doAbility = true;
            }
        }
        else if (m_vehicle.ClosestValidEnemy != null)
        {
            if (totalCount == closeCount || closeCount > 1) // Need more than 1 enemy
            {
                doAbility = true;
            }
        }

        if (doAbility)
        {
            m_vehicle.AbilityClicked();
            m_vehicle.NumAIAbilitiesAvail--;
        }
    }

	void OnDrawGizmos()
	{
    }
}
