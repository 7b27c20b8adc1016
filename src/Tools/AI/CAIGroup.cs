/*
 * Runs a set of combat vehicles as one AI unit. Init creates one CAIDrive per vehicle from a
 * prefab and starts a group state machine with GSOrdersAndReports at its base. It can also give
 * every vehicle a configured ability taken from a "/CON" group command. ProcessAI ticks that state
 * machine on each call, and the helpers average the drives' positions or switch visibility and
 * colliders on every vehicle.
 */
using UnityEngine;
using System.Collections.Generic;

public class CAIGroup : AIUnit
{
    /// <summary>
    /// Delay in seconds passed with the AttackClosest orders that GSOrdersAndReports issues for
    /// HitAndRun.
    /// </summary>
    public static float HitAndRunReportDelay = 5.0f;
    
    protected List<CAIDrive>    m_drives;
    protected int               m_groupNum;
    protected SBStateMachine    m_sm;
    protected CAIMain.GroupType m_groupType;
    protected int               m_groupIdx;
    protected bool              m_hasInitialOrders;
    protected CAIMain           m_main;
        
    public List<CAIDrive> Drives { 
        get { 
            return m_drives; 
        } 
        set { 
            m_drives = value; 
        } 
    }
    
    public int GroupNum { 
        get { 
            return m_groupNum; 
        } 
    }
    
    public SBStateMachine SM { 
        get { 
            return m_sm; 
        } 
    }

    public CAIMain.GroupType GroupType { 
        get { 
            return m_groupType; 
        } 
    }

    public int GroupIdx { 
        get { 
            return m_groupIdx; 
        } 
    }

    public bool HasInitialOrders { 
        get { 
            return m_hasInitialOrders; 
        } 
        set { 
            m_hasInitialOrders = value; 
        } 
    }

    public CAIMain Main { 
        get { 
            return m_main; 
        } 
    }

    public void Init(AIManager aiManager, AIUnit parent, string name, List<CombatVehicle> vehicles, CAIMain.GroupType groupType, int groupIdx, int groupNum)
    {
        // The name takes the first vehicle's AIGroupIdx as a suffix, so an empty vehicles list
        // throws here.
        base.Init(aiManager, parent, name + "." + vehicles[0].AIGroupIdx, null);
        m_groupType = groupType;
        m_hasInitialOrders = false;
        // Throws InvalidCastException unless the parent is a CAIMain.
        m_main = (CAIMain) parent;
        m_groupNum = groupNum;
        m_groupIdx = groupIdx;
        // The list must exist before AddDrive runs, because AddDrive uses its Count to build each
        // drive's tag.
        m_drives = new List<CAIDrive>();
        foreach (CombatVehicle cv in vehicles) {
            AddDrive(cv);
        }
        m_sm = new SBStateMachine();
        m_sm.Push(new GSOrdersAndReports(this));
        
        // /CON:VEHICLE_LIGHT_BOOST,4,0
        string command = CAIUtils.GetAIGroupCommand(m_main.AIGroupCommands, this, "/CON");
        
        if (command != null) {
            // The command is split at its first comma. The left part names the ability and the
            // whole remainder must parse as an int count; if it does not, nothing is applied.
            int idx = command.IndexOf(',');
            if (idx != -1) {
                string abilityType = command.Substring(0, idx);
                int numAbilityAvail = 0;
                if (int.TryParse(command.Substring(idx+1), out numAbilityAvail)) {
                    ConfigAbility abil = ConfigManager.Instance.ConfigData.GetAbility(abilityType);
                    // If no ability is found, every vehicle is left unchanged.
                    if (abil != null) {
                        this.AIManager.LogEvent(2, "ABILITY: " + this.Name + "/" + abil.Type.ToString() + "/" + numAbilityAvail);
                        foreach (CombatVehicle nextVehicle in vehicles) {
                            nextVehicle.ConfigAbility = abil;
                            nextVehicle.NumAIAbilitiesAvail = numAbilityAvail;
                        }
                    }
                }
            }
        }
    }
    
    protected void AddDrive(CombatVehicle vehicle)
    {
        GameObject go = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFABS+UIPaths.PrefabCombatAIDrive, Vector3.zero, Quaternion.identity);
        CAIDrive cd = go.GetComponent<CAIDrive>();
        DebugUtils.Assert(cd != null, "can't find CAIDrive");
        
        // The tag is the group number and the drive's index in the group, so the third drive of
        // group 3 gets "3_2". It goes into the drive's name and is also appended to the vehicle's
        // GameObject name.
        string tpn = m_groupNum + "_" + m_drives.Count;
        // The "(Clone)" suffix is removed before the drive name is built. The drive name also
        // shortens "CombatEnemy" to "CE" and drops "_15x".
        vehicle.gameObject.name = vehicle.gameObject.name.Replace("(Clone)", string.Empty);
        
        cd.Init(this.AIManager, this, tpn+"_"+vehicle.gameObject.name.Replace("CombatEnemy", "CE").Replace("_15x", string.Empty), vehicle);
        vehicle.gameObject.name += ("_"+tpn);
        
        m_drives.Add(cd);
    }

    public override void ProcessAI()
    {
        base.ProcessAI();
        m_sm.Tick();
    }
    
    public Vector3 GetGroupPosition()
    {
        Vector3 p = Vector3.zero;
        foreach (CAIDrive drv in m_drives) {
            p += drv.Vehicle.transform.position;
        }
        // This is the mean of all drive positions, including dead vehicles. An empty drive list
        // gives NaN components, because it divides zero by zero.
        return p / m_drives.Count;
    }
    
    /// <summary>
    /// Makes every vehicle invisible and turns off its main collider; Unhide restores both.
    /// </summary>
    public void Hide()
    {
        foreach (CAIDrive drv in m_drives) {
            drv.Vehicle.SpawnState = CombatUnit.UnitSpawnState.Invisible;
            drv.Vehicle.MainCollider.enabled = false;
        }
    }	
    
    public void Unhide()
    {
        foreach (CAIDrive drv in m_drives) {
            drv.Vehicle.SpawnState = CombatUnit.UnitSpawnState.Visible;
            drv.Vehicle.MainCollider.enabled = true;
        }
    }	
}
