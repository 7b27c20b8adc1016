/*
 * Keeps a drawn route for one vehicle as flat (Y = 0) waypoints stored in a CombatRouteLine2.
 * RouteTo extends the route from its current end in 2-unit steps while the path grid stays
 * passable, and when blocked falls back to an immediate path search from the route end to the
 * requested point. Refresh, called per update, advances the line as the vehicle passes its first
 * point and sets the vehicle's reverse flag, either for a route that starts behind the vehicle or
 * for enemy AI backing toward its path target.
 */
using UnityEngine;

public class CombatRoute
{
    /// <summary>
    /// Capacity of the line; AddWaypoint drops points beyond it and RouteTo stops extending at one
    /// less.
    /// </summary>
    public const int MaxPositions = 256;
    public const float SegLength = 2f;
    public const float FirstMoveFactor = 3f;
    public const float LineWidth = 1.4f;
    /// <summary>
    /// Cosine of 30°: a first segment whose direction has a dot product below −0.866 with the
    /// vehicle's forward, more than 150° off, starts the route in reverse.
    /// </summary>
    public const float Angle30 = 0.866f;

    private PathClient m_internalPathClient;
    private CombatVehicle m_vehicle;

    private CombatRouteLine2 m_combatRouteLine;
    private bool m_reverseStart;
    private int m_maxReverse;
    private float m_routeBlockedTime = -1f;

    public bool HasRoute
    {
        get { return m_combatRouteLine.HasLine; }
    }

    public int Count
    {
        get { return m_combatRouteLine.Count; }
    }

    public CombatRoute(CombatVehicle vehicle)
    {
        DebugUtils.Assert(SingletonMono<PathGrid>.Created, "PathGrid missing");
        DebugUtils.Assert(SingletonMono<CombatTerrainRaycast>.Created, "CombatTerrainRaycast is null");
        DebugUtils.Assert(vehicle != null, "CombatVehicle is null");

        m_vehicle = vehicle;

        bool dronePhysics = m_vehicle.GetComponent<DronePhysics>() != null;
        bool avoidTrees = m_vehicle.ConfigVehicle.SizeFactor <= ConfigConsts.Inst.AIAvoidTreesSizeFactor;

        float speed = CombatDriverStats.GetVehicleSpeed(m_vehicle);

        // internal path client, used to create a temp route to target
        m_internalPathClient = SingletonMono<PathManager>.Instance.RegisterClient(m_vehicle, speed, m_vehicle.Radius, dronePhysics, avoidTrees, true);

        m_combatRouteLine = Utilities.InstantiateDynamicAsset(UIPaths.COMBAT_PREFAB_UI + UIPaths.PrefabCombatRouteLine2, Vector3.zero, Quaternion.identity).GetComponent<CombatRouteLine2>();
        m_combatRouteLine.Init(MaxPositions, LineWidth);

        // Reverse limit counted in waypoints: since waypoints are SegLength (2) apart, a
        // MaxReverseDistance of 20 gives 10.
        m_maxReverse = (int) (ConfigConsts.Inst.MaxReverseDistance / 2);
    }

    public void ClearRoute()
    {
        m_routeBlockedTime = -1;

        m_combatRouteLine.Reset();
        m_reverseStart = false;
    }

    public void DestroyRoute()
    {
        ClearRoute();
    }

    public Vector3 PathPos(int index)
    {
        DebugUtils.Assert((index < Count), "invalid route index");

        return m_combatRouteLine.At(index).x0z();
    }

    public void Refresh()
    {
        if (m_vehicle != null && m_vehicle.CarPhysics != null && m_combatRouteLine != null)
        {
            if (m_combatRouteLine.HasLine)
            {
                var a = m_combatRouteLine.At(0).x0z();
                var b = m_combatRouteLine.At(1).x0z();

                var ray = new Ray();

                Vector3 delta = b - a;

                ray.direction = delta;
                ray.origin = a;

                var pos = m_vehicle.CarPhysics.GetRoutePos();

                // Ray.direction is normalized on assignment, so v is the vehicle's projection onto
                // the first segment divided by the segment length; only its sign matters, and v ≥
                // 0 once the vehicle has passed the perpendicular through the first point.
                var v = Vector3.Dot(ray.direction, pos - ray.origin) / delta.magnitude;

                if (v >= 0f)
                {
                    m_combatRouteLine.Progress();
                }

                // Reverses only while the route started backwards and the line's First index is
                // still under the reverse limit.
                m_vehicle.CarPhysics.Reverse = m_reverseStart && m_combatRouteLine.First < m_maxReverse;
            }
            else if (m_vehicle.Enemy)
            {
                if (m_vehicle.PathClient != null && ConfigConsts.Inst.AllowAIReversing && m_vehicle.UnderAttack && m_vehicle.PathClient.PathResultCount > 0)
                {
                    m_vehicle.CarPhysics.Reverse = TargetReachableByReversing(m_vehicle.PathClient.PathResultBufferAt(MaxPositions));
                }
                else
                {
                    m_vehicle.CarPhysics.Reverse = false;
                }
            }
        }
    }

    public bool TargetReachableByReversing(Vector3 targetPos)
    {
        if (m_vehicle.PathClient.PathReached == false && targetPos.XZDistance(m_vehicle.transform.position) < ConfigConsts.Inst.MaxAIReverseDistance)
        {
            Vector3 posDiff = targetPos - m_vehicle.transform.position;

            // True when the target lies within MaxAIReverseAngle of straight behind; e.g. 30°
            // requires a dot product below −0.866.
            return Vector3.Dot(m_vehicle.transform.forward, posDiff.normalized) < -Mathf.Cos(ConfigConsts.Inst.MaxAIReverseAngle * Mathf.Deg2Rad);
        }

        return false;
    }

    public Vector3 GetEnd()
    {
        return m_combatRouteLine.Count > 0 ? m_combatRouteLine.Last.x0z() : m_vehicle.Position2D;
    }

    public void RouteTo(Vector3 endPointIn)
    {
        DebugUtils.Assert((DebugUtils.FloatAlmostEqual(endPointIn.y, 0, 0.001f)), "RouteRot not in 2d space");

        if (Count >= MaxPositions - 1)
        {
            return;
        }

        var pathGrid = SingletonMono<PathGrid>.Instance;
        
        bool returnState = false;

        var endPoint = pathGrid.Vector3ToGrid(endPointIn);
        bool avoidTrees = m_vehicle.ConfigVehicle.SizeFactor <= ConfigData.Inst.Consts.AIAvoidTreesSizeFactor;
        // A grid cost of 100 or more counts as blocked; returnState from this check later shortens
        // the indicator delay.
        bool targetBlocked = pathGrid.GetGridCost(endPoint, m_vehicle.Radius, out returnState, null, 0, avoidTrees) >= 100f;

        var vec = GetEnd();
        var dirIn = endPointIn - vec;

        float distanceFrom = dirIn.magnitude;

        // A fresh route needs more than 6 units (SegLength × FirstMoveFactor) remaining to step at
        // all, and keeps stepping until at most that much remains; e.g. a point 7 units away
        // yields one waypoint at 2 units, leaving 5. Later calls use 2.
        float dist = m_combatRouteLine.AddedSoFar == 0 ? SegLength * FirstMoveFactor : SegLength;

        while (distanceFrom > dist && !targetBlocked)
        {
            dirIn.Normalize();
            dirIn *= SegLength;

            vec += dirIn;

            targetBlocked = pathGrid.GetGridCost(pathGrid.Vector3ToGrid(vec), m_vehicle.Radius, null, 0, m_vehicle) >= 100f;

            // A blocked step is not added, leaving distanceFrom above dist so the path search
            // below takes over.
            if (targetBlocked)
            {
                break;
            }

            distanceFrom -= SegLength;
            AddWaypoint(vec, dirIn);
        }

        if (distanceFrom > dist)
        {
            // The blocked timer starts on the first blocked call; the indicator is shown once
            // blocking lasts over 0.2 s when the end check set returnState, otherwise after 1 s.
            if (m_routeBlockedTime < 0)
            {
                m_routeBlockedTime = Time.unscaledTime;
            }
            SingletonMono<CombatUIController>.Instance.SetRouteIndicator(Time.unscaledTime - m_routeBlockedTime > (returnState ? 0.2f : 1.0f), GetEnd());
            var goalPos = SingletonMono<PathGrid>.Instance.Vector3ToGrid(GetEnd());

            // setup and start the path search from start to end points
            m_internalPathClient.SetupSearch(goalPos, Vector3.zero, endPoint, PathAgent.AgentAvoidanceType.None, false);

            m_internalPathClient.ExecuteImmediateSearch();            

            if (m_internalPathClient.Result == PathAgent.PathResult.Success)
            {
                for (int i = 0; i < m_internalPathClient.PathResultCount; i++)
                {
                    // Searched points carry a zero direction, so they never set the reverse start.
                    AddWaypoint(m_internalPathClient.PathResultBufferAt(i), Vector3.zero);
                }
            }
        }
        else
        {
            m_routeBlockedTime = -1;
            SingletonMono<CombatUIController>.Instance.SetRouteIndicator(false, Vector3.zero);
        }
    }

    private void AddWaypoint(Vector3 pos, Vector3 dir)
    {
        if (m_combatRouteLine.Count >= MaxPositions)
        {
            return;
        }

        // Only the very first added point can set the reverse start; points stay flagged as
        // flipped until more than m_maxReverse points have been added.
        if (m_combatRouteLine.AddedSoFar == 0 && Vector3.Dot(m_vehicle.transform.forward, dir.normalized) < -Angle30)
        {
            m_reverseStart = true;
        }

        var flipPoint = m_reverseStart;

        if (m_combatRouteLine.AddedSoFar > m_maxReverse)
        {
            flipPoint = false;
        }

        m_combatRouteLine.Add(pos, dir, flipPoint);
    }
}
