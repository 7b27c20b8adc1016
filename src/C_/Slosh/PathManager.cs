/*
 * Runs path searches for every registered unit, either on background threads or inline.
 * RegisterClient starts NumThreads worker threads on first use and gives each non-immediate client
 * to the least-loaded thread. Each FixedUpdate, the main thread prepares running agents under
 * their ClientLock, publishes finished results, and signals a worker's AutoResetEvent only when
 * that worker has running work. The worker then runs a bounded number of iterations per client. A
 * semaphore with one slot per thread lets registration and shutdown take every slot, so the client
 * lists never change while a worker is iterating them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using System;

public class PathManager : SingletonMono<PathManager>
{
    private List<PathClient> m_clients = new List<PathClient>();
    private List<PathAgent> m_pathAgents = new List<PathAgent>();
    private List<Thread> m_searchThreads = new List<Thread>();
    private List<AutoResetEvent> m_waitHandles = new List<AutoResetEvent>();
    /// <summary>
    /// Each worker adds its elapsed DateTime ticks here and never resets them, so
    /// TotalTicksConsumed is the running total over all threads since start.
    /// </summary>
    private long[] m_ticksConsumed = new long[NumThreads];

    private List<PathClient>[] m_threadClients = null;
    private Semaphore m_agentLockPool;
    private bool m_quit;
    private long m_totalTicksConsumed;

    /// <summary>
    /// Iterations per client per tick for threaded searches; an immediate search gets
    /// PathMaxIterations in a single call.
    /// </summary>
    const int PathIterations = 10;
    const int PathMaxIterations = 50;
    /// <summary>
    /// Zero switches to the single-threaded path in FixedUpdate, where searches run inline.
    /// </summary>
    static int NumThreads = 1;
    public const float PATH_RADIUS_MARGIN = 0.6f;

    public List<PathAgent> PathAgents { get { return m_pathAgents; } }

    public long TotalTicksConsumed { get { return m_totalTicksConsumed; } }

    public PathClient RegisterClient(CombatUnit parent, float speedEstimate, float radius, bool isFlying, bool collidesWithBreakables, bool immediate)
    {
        // Threads, wait handles and per-thread lists are created only on the first registration.
        // The semaphore starts with all NumThreads slots free.
        if (NumThreads > 0 && m_threadClients == null)
        {
            m_threadClients = new List<PathClient>[NumThreads];
            m_agentLockPool = new Semaphore(NumThreads, NumThreads);
            for (int i = 0; i < NumThreads; i++)
            {
                m_searchThreads.Add(new Thread(new ParameterizedThreadStart(SearchThread)));
                m_waitHandles.Add(new AutoResetEvent(false));
                m_threadClients[i] = new List<PathClient>();

                m_searchThreads[i].Start(i);
            }
        }

        // Taking every slot waits until no worker is mid-pass, so a worker never sees the shared
        // lists half-changed.
        LockAllThreads();

        PathClient pc = new PathClient();
        pc.Agent = new PathAgent(parent);
        m_pathAgents.Add(pc.Agent);
        pc.Agent.Radius = radius;
        pc.Agent.IsFlying = isFlying;
        pc.Agent.CollideWithBreakables = collidesWithBreakables;
        pc.Agent.SpeedEstimate = speedEstimate;

        pc.Immediate = immediate;
        // ThreadIdx stays -1 for immediate clients. They are never put on a worker list and are
        // searched only through ExecuteImmediateSearch.
        pc.ThreadIdx = -1;
        m_clients.Add(pc);

        if (NumThreads > 0 && !pc.Immediate)
        {
            pc.ThreadIdx = GetBestThread();
            m_threadClients[pc.ThreadIdx].Add(pc);
        }

        UnlockAllThreads();
        return pc;
    }

    public void UnregisterClient(PathClient pc)
    {
        LockAllThreads();

        m_pathAgents.Remove(pc.Agent);
        m_clients.Remove(pc);

        if (!pc.Immediate && NumThreads > 0)
            m_threadClients[pc.ThreadIdx].Remove(pc);

        UnlockAllThreads();
    }

    /// <summary>
    /// Acquires one slot per worker. Each worker holds one slot during its pass, so this returns
    /// only when no pass is running. It does nothing before the threads exist.
    /// </summary>
    void LockAllThreads()
    {
        if (m_agentLockPool != null)
        {
            for (int i = 0; i < m_searchThreads.Count; i++)
            {
                m_agentLockPool.WaitOne();
            }
        }
    }

    void UnlockAllThreads()
    {
        if (m_agentLockPool != null && m_searchThreads.Count > 0)
        {
            m_agentLockPool.Release(m_searchThreads.Count);
        }
    }

    /// <summary>
    /// Picks the thread with the fewest clients; ties go to the lowest index. With no threads it
    /// returns 0.
    /// </summary>
    int GetBestThread()
    {
        int minThread = 0;
        int minThreadClients = int.MaxValue;
        for (int i = 0; i < m_searchThreads.Count; i++)
        {
            if (m_threadClients[i].Count < minThreadClients)
            {
                minThread = i;
                minThreadClients = m_threadClients[i].Count;
            }
        }

        return minThread;
    }

    /// <summary>
    /// Marking the client Failed under its lock stops FixedUpdate from copying the agent's result
    /// into it until SetupSearch sets it to Running again.
    /// </summary>
    public void ClearPath(PathClient pc)
    {
        lock (pc.ClientLock)
        {
            pc.Agent.ClearPath();
            pc.Result = PathAgent.PathResult.Failed;
        }
    }

    public void SetupSearch(PathClient pc, Position posStart, Vector3 startDir, Position posGoal, PathAgent.AgentAvoidanceType agentAvoidanceType, bool ignoreDirectionCost)
    {
        lock (pc.ClientLock)
        {
            pc.Result = PathAgent.PathResult.Running;
            pc.Agent.SetupSearch(posStart, startDir, posGoal, agentAvoidanceType, ignoreDirectionCost);
        }
    }

    public void ExecuteImmediateSearch(PathClient pc)
    {
        const bool immediate = true;
        DebugUtils.DevAssert(pc.Immediate == immediate, "not immediate");
        ExecutePC(pc, PathMaxIterations);
    }

    /// <summary>
    /// Runs one search pass and copies the agent's result to the client. The path is built only on
    /// the change into Success, so an already published success is not rebuilt.
    /// </summary>
    void ExecutePC(PathClient pc, int pathIterations)
    {
        pc.Agent.PrepareExecution();
        pc.Agent.ExecuteSearch(pathIterations);
        if (pc.Result != pc.Agent.Result && pc.Agent.Result == PathAgent.PathResult.Success)
        {
            pc.Agent.CreatePathResult();
        }
        pc.Result = pc.Agent.Result;
    }

    /// <summary>
    /// Shutdown: while holding all slots, it sets m_quit and wakes every worker, so each leaves its
    /// loop on waking instead of waiting forever.
    /// </summary>
    void OnDisable()
    {
        if (NumThreads > 0 && m_searchThreads.Count > 0)
        {
            LockAllThreads();

            m_quit = true;
            for (int i = 0; i < m_searchThreads.Count; i++)
            {
                m_waitHandles[i].Set();
            }
            UnlockAllThreads();

            m_searchThreads.Clear();
        }
    }
    
    void FixedUpdate()
    {
        SingletonMono<PathGrid>.Instance.PrepareExecution();
        if (NumThreads == 0)
        {
            // single threaded only, fortests
            foreach (PathClient pc in m_clients)
            {
                if (!pc.Immediate)
                    ExecutePC(pc, PathIterations);

                pc.Agent.RefreshAgentIndex();
            }
        }
        else
        {
            // Reset so the sum below is rebuilt from each thread's running total.
            m_totalTicksConsumed = 0;
            // one lock evaluates where we need to give them signals for waking up evaluation
            for (int i = 0; i < m_searchThreads.Count; i++)
            {
                if (m_threadClients[i].Count != 0)
                {
                    bool any1 = false;
                    foreach (PathClient pc in m_threadClients[i])
                    {
                        if (!pc.Immediate)
                        {
                            // pc.Result is read outside the lock as a quick filter. The agent's
                            // own Result is checked again under the lock because the worker writes
                            // it.
                            if (pc.Result == PathAgent.PathResult.Running)
                            {
                                lock (pc.ClientLock)
                                {
                                    // If the agent is still running, it is prepared on the main
                                    // thread and its worker is marked for a wake-up. If it has
                                    // finished, the result is published and the path is built only
                                    // on the first success.
                                    if (pc.Agent.Result == PathAgent.PathResult.Running)
                                    {
                                        pc.Agent.PrepareExecution();
                                        any1 = true;
                                    }
                                    else
                                    {
                                        if (pc.Result != pc.Agent.Result && pc.Agent.Result == PathAgent.PathResult.Success)
                                        {
                                            pc.Agent.CreatePathResult();
                                        }
                                        pc.Result = pc.Agent.Result;
                                    }
                                }
                            }
                            else
                            {
                                pc.Agent.PrepareExecution();
                            }
                        }
                        pc.Agent.RefreshAgentIndex();
                    }
                    // A worker whose clients are all idle is not woken this tick.
                    if (any1)
                        m_waitHandles[i].Set();
                }

                m_totalTicksConsumed += m_ticksConsumed[i];
            }

        }
    }

    /// <summary>
    /// Worker loop: it sleeps until signalled and exits when m_quit is set. Otherwise it holds one
    /// semaphore slot while running PathIterations on each of its clients under that client's lock,
    /// then adds the elapsed ticks to its counter.
    /// </summary>
    void SearchThread(object threadIdxObj)
    {
        int threadIdx = (int)threadIdxObj;

        while (true)
        {
            m_waitHandles[threadIdx].WaitOne();
            if (m_quit)
                break;
            m_agentLockPool.WaitOne();
            long ticksBefore = DateTime.Now.Ticks;
            {
                foreach (PathClient pc in m_threadClients[threadIdx])
                {
                    lock (pc.ClientLock)
                    {
                        pc.Agent.ExecuteSearch(PathIterations);
                    }
                }
            }
            m_agentLockPool.Release();

            m_ticksConsumed[threadIdx] += DateTime.Now.Ticks - ticksBefore;
        }
    }
}
