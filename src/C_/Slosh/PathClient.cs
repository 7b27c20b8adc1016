/*
 * Thin per-unit handle into the path system. Each PathClient pairs one PathAgent with its search
 * mode and latest result, and forwards search setup, immediate execution and path clearing to the
 * PathManager singleton, which does the locking. ClientLock is the object the manager locks around
 * the agent whenever the main thread or a search thread touches it. Result is written by the
 * manager, so callers read it rather than set it.
 */
using UnityEngine;
using System;

public class PathClient
{
    private PathAgent m_agent;
    private bool m_immediate;
    private PathAgent.PathResult m_result;
    private int m_threadIdx;

    public UnityEngine.Object ClientLock = new UnityEngine.Object();

    public PathAgent Agent { get { return m_agent; } set { m_agent = value; } }
    public bool Immediate { get { return m_immediate; } set { m_immediate = value; } }
    public PathAgent.PathResult Result { get { return m_result; } set { m_result = value; } }
    public int ThreadIdx { get { return m_threadIdx; } set { m_threadIdx = value; } }
    public int PathResultCount { get { return m_agent.PathResultCount; } }
    public bool PathReached { get { return m_agent.PathReached; } }

    public void SetupSearch(Vector3 posGoal, PathAgent.AgentAvoidanceType agentAvoidanceType = PathAgent.AgentAvoidanceType.All, bool reverse = false)
    {
        // Converts the parent's world position and the goal to grid cells. When reversing, the
        // start direction is flipped and direction cost is ignored, so a backward search is not
        // penalised for facing away from its route.
        SetupSearch(PathGrid.Instance.Vector3ToGrid(m_agent.Parent.transform.position), reverse? -m_agent.Parent.transform.forward : m_agent.Parent.transform.forward, PathGrid.Instance.Vector3ToGrid(posGoal), agentAvoidanceType, reverse?true:false);
    }

    public void SetupSearch(Position posStart, Vector3 startDir, Position posGoal, PathAgent.AgentAvoidanceType agentAvoidanceType, bool ignoreDirectionCost = false)
    {
        PathManager.Instance.SetupSearch(this, posStart, startDir, posGoal, agentAvoidanceType, ignoreDirectionCost);
    }

    public void ExecuteImmediateSearch()
    {
        PathManager.Instance.ExecuteImmediateSearch(this);
    }

    public void ClearPath()
    {
        PathManager.Instance.ClearPath(this);
    }

    public Vector3 PathResultBufferAt(int offset)
    {
        return m_agent.PathResultBufferAt(offset);
    }
}
