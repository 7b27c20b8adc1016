/*
 * Static helpers for the AI drives and groups. They pick drives by position and alive state,
 * choose marker paths, and claim free markers by writing the drive into a marker's user field,
 * which this class never clears. They also start and poll vehicle path searches and compute
 * positions around an enemy by snapping points to the WP1s or WP2s waypoint stores. Several
 * helpers query the PathGrid singleton at the vehicle's radius and treat a grid cost of 100 or
 * more as blocked. Per-group settings are read from a command dictionary keyed as group type, a
 * dot, then group index, whose entries have the form NAME=value.
 */
using System.Collections.Generic;
using UnityEngine;

public class CAIUtils
{
    /// <summary>
    /// Walks backward from the drive's index and returns the nearest earlier alive drive. It
    /// returns null when the drive is first, when no earlier drive is alive, or when the drive is
    /// not in the list, because IndexOf then gives -1 and the loop never runs.
    /// </summary>
    public static CAIDrive GetDriveInFront(CAIDrive drive, List<CAIDrive> drives)
    {
        int index = drives.IndexOf(drive);
        while (index > 0)
        {
            index--;
            if (drives[index].Vehicle.UnState == CombatUnit.UnitState.Alive)
                return drives[index];
        }
        return null;
    }

    /// <summary>
    /// Measures XZ distance to every drive but only lets alive ones win. It returns null for an
    /// empty list or when no drive is alive.
    /// </summary>
    public static CAIDrive GetClosestDrive(CombatUnit friendly, List<CAIDrive> drives)
    {
        CAIDrive closestDrive = null;
        float minDistance = float.MaxValue;

        foreach (CAIDrive drive in drives)
        {
            float distance = drive.Vehicle.transform.position.XZDistance(friendly.transform.position);
            if ((drive.Vehicle.UnState == CombatUnit.UnitState.Alive) && (distance < minDistance))
            {
                closestDrive = drive;
                minDistance = distance;
            }
        }

        return closestDrive;
    }

    /// <summary>
    /// Sorts the list in place, nearest first. Only the Killed state is pushed to the end by giving
    /// it float.MaxValue. Other non-alive states keep their real distance, and List.Sort is
    /// unstable, so ties may swap.
    /// </summary>
    public static void OrderDrivesByDistanceToTarget(ref List<CAIDrive> drives, Vector3 target)
    {
        drives.Sort(delegate(CAIDrive x, CAIDrive y)
                    {
                        float distX = x.Vehicle.transform.position.XZDistance(target);
                        float distY = y.Vehicle.transform.position.XZDistance(target);
                        if (x.Vehicle.UnState == CombatUnit.UnitState.Killed)
                            distX = float.MaxValue;
                        if (y.Vehicle.UnState == CombatUnit.UnitState.Killed)
                            distY = float.MaxValue;

                        if (distX < distY)
                            return -1;
                        return (distX > distY) ? 1 : 0;
                    });
    }

    /// <summary>
    /// Same lookup as the out-distance overload, with the distance discarded.
    /// </summary>
    public static List<CAIMain.Marker> ClosestMarkerPath(CAIGroup group, CAIMain.MarkerType markerType, Dictionary<string, List<CAIMain.Marker>> markerDic)
    {
        float distance;
        return ClosestMarkerPath(group, markerType, markerDic, out distance);
    }

    /// <summary>
    /// Returns the path type whose first marker is nearer. On a tie, or when markers1 is null, it
    /// returns markers2, which may itself be null. For example, distances 5 and 8 return markers1.
    /// </summary>
    public static List<CAIMain.Marker> ClosestMarkerPath(CAIGroup group, CAIMain.MarkerType markerType1, CAIMain.MarkerType markerType2, Dictionary<string, List<CAIMain.Marker>> markerDic)
    {
        float distance1, distance2;
        List<CAIMain.Marker> markers1 = ClosestMarkerPath(group, markerType1, markerDic, out distance1);
        List<CAIMain.Marker> markers2 = ClosestMarkerPath(group, markerType2, markerDic, out distance2);

        if ((distance1 < distance2) && (markers1 != null))
            return markers1;

        return markers2;
    }

    /// <summary>
    /// Only the first marker of each list is tested, both for its type and its distance to the
    /// group's first drive, so group.Drives must not be empty. If nothing matches, distance stays
    /// float.MaxValue and null is returned.
    /// </summary>
    public static List<CAIMain.Marker> ClosestMarkerPath(CAIGroup group, CAIMain.MarkerType markerType, Dictionary<string, List<CAIMain.Marker>> markerDic, out float distance)
    {
        // Figure out closest path 
        Vector3 groupPos = group.Drives[0].Vehicle.transform.position;
        float closestMarkerPointDistance = float.MaxValue;
        List<CAIMain.Marker> thisMarkerPath = null;
        foreach (KeyValuePair<string, List<CAIMain.Marker>> pair in markerDic)
        {
            var markers = pair.Value;
            if ((markers == null) || (markers.Count <= 0) || (markers[0].type != markerType))
                continue;

            float dist = groupPos.XZDistance(markers[0].position);
            if (dist < closestMarkerPointDistance)
            {
                closestMarkerPointDistance = dist;
                thisMarkerPath = markers;
            }
        }

        distance = closestMarkerPointDistance;
        return thisMarkerPath;
    }

    public static void ClearVehiclePath(CAIDrive drive)
    {
        drive.Vehicle.PathClient.ClearPath();
    }

    /// <summary>
    /// With the check enabled, a blocked target (cost 100 or more at the vehicle radius) is
    /// replaced by the closest waypoint. The original target is passed in the noPoints list.
    /// </summary>
    public static void SetVehiclePath(CAIDrive drive, Vector3 to, PointStore WPs, bool reverse = false)
    {
        // See if to is valid
        if (ConfigConsts.Inst.AICheckForValidDriverTarget && (SingletonMono<PathGrid>.Instance.GetGridCost(SingletonMono<PathGrid>.Instance.Vector3ToGrid(to), drive.Vehicle.Radius) >= 100f))
        {
            // If not, use the closest WP to the unreachable target
            List<Vector3> noPoints = new List<Vector3>();
            noPoints.Add(to);
            to = WPs.GetClosestPoint(to, drive, noPoints);
        }

        // Starts an asynchronous search. Poll VehiclePathAvailable to learn when it finishes.
        drive.Vehicle.PathClient.SetupSearch(to, PathAgent.AgentAvoidanceType.All, reverse);
    }

    /// <summary>
    /// Returns true once the search is no longer Running, whether it succeeded or not. Callers must
    /// then read failed, which is true only for the Failed result.
    /// </summary>
    public static bool VehiclePathAvailable(CAIDrive drive, out bool failed)
    {
        PathAgent.PathResult result = drive.Vehicle.PathClient.Result;
        failed = (result == PathAgent.PathResult.Failed) ? true : false;
        return (result == PathAgent.PathResult.Running) ? false : true;
    }

    /// <summary>
    /// First group of the given type without initial orders, or null if there is none.
    /// </summary>
    public static CAIGroup GetFreeCAIGroupOfType(List<CAIGroup> groups, CAIMain.GroupType groupType)
    {
        return groups.Find(grp => !grp.HasInitialOrders && grp.GroupType == groupType);
    }

    /// <summary>
    /// Higher aggressiveness gives a shorter delay. For example, aggressiveness 50 with min 1 and
    /// max 5 jitters the factor to 0.425–0.575 and returns about 3.3 down to 2.7. At 100 the factor
    /// is clamped to 0.85–1, giving 1.6–1.0.
    /// </summary>
    public static float GetAggressiveRandomDelay(float aggressiveness, float min, float max)
    {
        float factor = aggressiveness / 100.0f;
        factor = Mathf.Clamp01(factor * UnityEngine.Random.Range(0.85f, 1.15f));
        return Mathf.Lerp(max, min, factor);
    }

    /// <summary>
    /// True with roughly aggressiveness percent probability. For example, 30 gives about three
    /// times in ten, and 0 or below never does.
    /// </summary>
    public static bool GetBehindAttackMode(float aggressiveness)
    {
        float val = UnityEngine.Random.Range(0.0f, 100.0f);
        return (val < aggressiveness);
    }

    /// <summary>
    /// The enemy flag selects EnemyVehicles here, the opposite of GetViaPoint.
    /// </summary>
    public static bool GetNextFreeMarker(CAIDrive thisDrive, bool enemy, List<CAIMain.Marker> markers, out CAIMain.Marker markerOut)
    {
        List<CombatVehicle> allVehicles = enemy ? SingletonMono<CombatUnitManager>.Instance.EnemyVehicles : SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles;
        float shortest = float.MaxValue;
        int position = -1;
        if (markers.Count == 0)
        {
            markerOut = null;
            return false;
        }

        // Find the marker nearest to this drive. That marker itself is never handed out below.
        for (int i = 0; i < markers.Count; i++)
        {
            float distance = markers[i].position.XZDistance(thisDrive.Vehicle.transform.position);

            if (distance < shortest)
            {
                shortest = distance;
                position = i;
            }
        }

        // Scans cyclically from the nearest marker. For example, with 4 markers and position 2, j
        // visits 2 (skipped), 3, 0, 1. Markers already claimed are skipped.
        for (int i = 0; i < markers.Count; i++)
        {
            int j = (i + position) % markers.Count;

            if (j == position || markers[j].user != null)
                continue;

            // Only alive vehicles of the selected side count when measuring how crowded the marker
            // is.
            float closestDistanceToMarker = float.MaxValue;

            for (int k = 0; k < allVehicles.Count; k++)
            {
                CombatVehicle vehicle = allVehicles[k];
                float distance = markers[j].position.XZDistance(vehicle.transform.position);
                if ((vehicle.UnState == CombatUnit.UnitState.Alive) && (distance < closestDistanceToMarker))
                    closestDistanceToMarker = distance;
            }

            // A marker is taken only if no such vehicle is within 10 units and its grid cell is
            // passable. Taking it writes this drive into user.
            if (closestDistanceToMarker > 10.0f && (SingletonMono<PathGrid>.Instance.GetGridCost(SingletonMono<PathGrid>.Instance.Vector3ToGrid(markers[j].position), thisDrive.Vehicle.Radius) < 100f))
            {
                markerOut = markers[j];
                markers[j].user = thisDrive;
                return true;
            }
        }

        markerOut = null;
        return false;
    }

    /// <summary>
    /// Cyclic scan starting at delta, claiming the first unclaimed marker. It returns null for an
    /// empty list or when all markers are taken. A negative delta would give a negative index.
    /// </summary>
    public static CAIMain.Marker GetNextFreeMarkerFromList(List<CAIMain.Marker> markers, int delta, CAIDrive user)
    {
        for (int i = 0; i < markers.Count; i++)
        {
            int j = (i + delta) % markers.Count;
            if (markers[j].user == null)
            {
                markers[j].user = user;
                return markers[j];
            }
        }
        return null;
    }

    /// <summary>
    /// The enemy flag selects FriendlyVehicles here, so the opposing side of the given drive is
    /// searched.
    /// </summary>
    public static Vector3 GetViaPoint(CAIDrive thisDrive, bool enemy, Vector3 targetPos, PointStore WPs)
    {
        List<CombatVehicle> allVehicles = enemy ? SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles : SingletonMono<CombatUnitManager>.Instance.EnemyVehicles;

        Vector3 closest = Vector3.zero;
        float closestDistance = float.MaxValue;

        for (int i = 0; i < allVehicles.Count; i++)
        {
            float distance = targetPos.XZDistance(allVehicles[i].transform.position);
            if ((allVehicles[i].UnState == CombatUnit.UnitState.Alive) && (distance < closestDistance))
            {
                closest = allVehicles[i].transform.position;
                closestDistance = distance;
            }
        }

        // No alive opposing vehicle leaves closest at zero, and the target is returned unchanged.
        // A vehicle standing exactly at the origin is treated the same way.
        if (closest == Vector3.zero)
            return targetPos;

        // Places the point 30 units beyond the target, away from the nearest opposing vehicle. For
        // example, target (0,0,0) and vehicle (10,0,0) give (-30,0,0).
        Vector3 viaPoint = targetPos - (closest - targetPos).normalized * 30f;
        Vector3 targetInFront = Utilities.FindPointOnSegment(targetPos, thisDrive.Vehicle.transform.position, viaPoint);
        // The segment point is used only if passable and more than 15 units from the target.
        // Otherwise the via point is used if passable, and failing that the closest waypoint to
        // it.
        if ((SingletonMono<PathGrid>.Instance.GetGridCost(SingletonMono<PathGrid>.Instance.Vector3ToGrid(targetInFront), thisDrive.Vehicle.Radius) < 100f) && (targetInFront.XZDistance(targetPos) > 15f))
            return targetInFront;

        if (SingletonMono<PathGrid>.Instance.GetGridCost(SingletonMono<PathGrid>.Instance.Vector3ToGrid(viaPoint), thisDrive.Vehicle.Radius) < 100f)
            return viaPoint;

        return WPs.GetClosestPoint(viaPoint, thisDrive);
    }

    /// <summary>
    /// The key joins the enum name and index, for example a type named Attack with index 2 gives
    /// "Attack.2". A missing or unparsable /DELAY falls back to a random 1–5 second delay scaled by
    /// aggressiveness.
    /// </summary>
    public static float GetAIGroupDelay(Dictionary<string, List<string>> aiGroupCommands, CAIMain.GroupType groupType, int groupIdx, float aiAggressiveness)
    {
        List<string> cmds;
        if (aiGroupCommands.TryGetValue(groupType + "." + groupIdx, out cmds))
        {
            string wait = GetCommand(cmds, "/DELAY");
            float res;
            if ((wait != null) && (float.TryParse(wait, out res)))
            {
                return res;
            }
        }

        // default to aggressiveness
        return GetAggressiveRandomDelay(aiAggressiveness, 1.0f, 5.0f);
    }

    /// <summary>
    /// Returns -1 when /SPAWN is absent or unparsable.
    /// </summary>
    public static float GetAIGroupSpawnDelay(Dictionary<string, List<string>> aiGroupCommands, CAIMain.GroupType groupType, int groupIdx)
    {
        List<string> cmds;
        if (aiGroupCommands.TryGetValue(groupType + "." + groupIdx, out cmds))
        {
            string wait = GetCommand(cmds, "/SPAWN");
            float res;
            if ((wait != null) && (float.TryParse(wait, out res)))
            {
                return res;
            }
        }
        return -1f;
    }

    /// <summary>
    /// Returns the raw value text for the command, or null when the group has no entry or the
    /// command is missing.
    /// </summary>
    public static string GetAIGroupCommand(Dictionary<string, List<string>> aiGroupCommands, CAIGroup group, string command)
    {
        List<string> cmds;
        if (aiGroupCommands.TryGetValue(group.GroupType + "." + group.GroupIdx, out cmds))
        {
            return GetCommand(cmds, command);
        }
        return null;
    }

    /// <summary>
    /// The first entry starting with the command plus "=" wins, and the text after the first '=' is
    /// returned. For example, "/DELAY=2.5" yields "2.5".
    /// </summary>
    private static string GetCommand(List<string> cmds, string cmd)
    {
        cmd = cmd + "=";
        foreach (string s in cmds)
        {
            if (s.StartsWith(cmd))
            {
                int index = s.IndexOf("=");

                if (index != -1)
                {
                    return s.Substring(index + 1);
                }
            }
        }
        return null;
    }

    public static Vector3 GetBehindPosition(CAIDrive drive, CombatUnit enemy)
    {
        // A point 20 units behind the enemy with a random sideways offset of up to 20 units. It is
        // snapped to WP1s for an even GroupNum and WP2s for an odd one.
        Vector3 dst = enemy.transform.position - enemy.transform.forward * 20.0f + enemy.transform.right * UnityEngine.Random.Range(-20.0f, 20.0f);

        return (((drive.ParentGroup.GroupNum & 1) == 0) ? drive.ParentGroup.Main.WP1s : drive.ParentGroup.Main.WP2s).GetClosestPoint(dst, drive);
    }

    /// <summary>
    /// Falls back to GetPotentialDst. It then tries approach points from full attack range inward
    /// in 0.05 steps and keeps the first snapped waypoint closer to the enemy than AttackRange
    /// times distanceFactor. For example, range 100 and factor 0.8 need under 80.
    /// </summary>
    public static Vector3 GetCloseEnoughPosition(CAIDrive drive, CombatUnit enemy, float distanceFactor)
    {
        Vector3 dst = GetPotentialDst(drive, enemy, distanceFactor);
        List<Vector3> noPoints = new List<Vector3>();
        
        for (float i = 1.0f; i >= 0.0f; i -= 0.05f)
        {
            Vector3 approach = (drive.Vehicle.transform.position - enemy.transform.position).normalized * drive.Vehicle.AttackRange * i + enemy.transform.position;
            Vector3 candidate = ((drive.ParentGroup.GroupNum & 1) == 0) ? drive.ParentGroup.Main.WP1s.GetClosestPoint(approach, drive, noPoints) : drive.ParentGroup.Main.WP2s.GetClosestPoint(approach, drive, noPoints);

            float d = candidate.XZDistance(enemy.transform.position);
            if (d < drive.Vehicle.AttackRange * distanceFactor)
            {
                dst = candidate;
                break;
            }

            // Each rejected candidate is added to noPoints, which is passed into the next
            // GetClosestPoint call.
            noPoints.Add(candidate);
        }

        return dst;
    }

    /// <summary>
    /// A point AttackRange times factor from the enemy on the line toward the drive, snapped to the
    /// group's waypoint store by GroupNum parity.
    /// </summary>
    static Vector3 GetPotentialDst(CAIDrive drive, CombatUnit enemy, float factor)
    {
        Vector3 near = (drive.Vehicle.transform.position - enemy.transform.position).normalized * drive.Vehicle.AttackRange * factor + enemy.transform.position;

        return (((drive.ParentGroup.GroupNum & 1) == 0) ? drive.ParentGroup.Main.WP1s : drive.ParentGroup.Main.WP2s).GetClosestPoint(near, drive);
    }
};
