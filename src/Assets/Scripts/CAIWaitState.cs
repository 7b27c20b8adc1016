/*
 * Timed states for SBStateMachine, each with a deadline fixed at construction as Time.time plus
 * the delay, not at push time. Until the deadline, every Tick calls StateDidNotFinishExecution,
 * which stops the machine from ticking further immediate states that frame. At the deadline the
 * wait state pops itself. The other two first enqueue their order or report on the AIUnit, then
 * pop.
 */
using UnityEngine;

public class CAIWaitState : SBState
{
    private SBStateMachine m_sm;
    float m_doneTime;

    public CAIWaitState(SBStateMachine sm, float time)
    {
        m_sm = sm;
        m_doneTime = Time.time + time;
    }

    public override void Tick()
    {
        base.Tick();
        if (Time.time >= m_doneTime)
        {
            // Pop removes the top of the stack, and this is the top, since the machine ticks only
            // m_stack[0].
            m_sm.Pop();
        }
        else
        {
            m_sm.StateDidNotFinishExecution();
        }
    }
}

public class CAIEnqueOrderDelayed : SBState
{
    private SBStateMachine m_sm;
    float m_doneTime;
    AIUnit m_unit;
    AIOrder m_order;

    public CAIEnqueOrderDelayed(SBStateMachine sm, float time, AIUnit unit, AIOrder order)
    {
        m_sm = sm;
        m_doneTime = Time.time + time;
        m_unit = unit;
        m_order = order;
    }

    public override void Tick()
    {
        base.Tick();
        if (Time.time >= m_doneTime)
        {
            m_unit.EnqueueOrder(m_order);
            m_sm.Pop();
        }
        else
        {
            m_sm.StateDidNotFinishExecution();
        }
    }
}

public class CAIEnqueReportDelayed : SBState
{
    private SBStateMachine m_sm;
    float m_doneTime;
    AIUnit m_unit;
    AIReport m_report;

    public CAIEnqueReportDelayed(SBStateMachine sm, float time, AIUnit unit, AIReport report)
    {
        m_sm = sm;
        m_doneTime = Time.time + time;
        m_unit = unit;
        m_report = report;
    }

    public override void Tick()
    {
        base.Tick();
        if (Time.time >= m_doneTime)
        {
            m_unit.EnqueueReport(m_report);
            m_sm.Pop();
        }
        else
        {
            m_sm.StateDidNotFinishExecution();
        }
    }
}
