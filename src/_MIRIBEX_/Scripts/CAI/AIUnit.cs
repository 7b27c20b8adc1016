/*
 * Gives an AI unit a name, a parent unit and two first-in-first-out queues: one holds the AIOrder
 * objects it receives and one holds the AIReport objects it produces. Each enqueue and dequeue is
 * logged through the AIManager with its number, id and unit name. Init must run before any queue
 * call, because it creates both queues and registers the unit with the manager. OnDestroy
 * unregisters the unit. ProcessAI is the per-tick hook that subclasses override, and m_phase is
 * left for them to define.
 */
using UnityEngine;
using System.Collections;

public class AIUnit: AIBase
{
    string m_name;
    protected AIUnit m_parent;    // AIUnit

    /// <summary>
    /// These are non-generic queues. DequeueOrder and DequeueReport cast items back to their types,
    /// so any other object enqueued through Orders or Reports makes those casts throw.
    /// </summary>
    protected Queue m_orders;     // AIOrder
    protected Queue m_reports;    // AIReport

    protected int m_phase;        // defined by advanced units

    object m_parentObject;        // Arbitrary

    public string Name
    {
        get { return m_name; }
    }

    public AIUnit Parent
    {
        get { return m_parent; }
    }

    public Queue Orders
    {
        get { return m_orders; }
    }

    public bool HasOrders
    {
        get { return m_orders.Count > 0 ? true : false; }
    }

    public Queue Reports
    {
        get { return m_reports; }
    }

    public bool HasReports
    {
        get { return m_reports.Count > 0 ? true : false; }
    }

    public int Phase
    {
        get { return m_phase; }
        set { m_phase = value; }
    }

    public object ParentObject
    {
        get { return m_parentObject; }
    }

    /// <summary>
    /// Call once when unit is created.
    /// </summary>
    /// <param name="aiManager"></param>
    /// <param name="parent"></param>
    /// <param name="name"></param>
    /// <param name="parentObject"></param>
    public virtual void Init(AIManager aiManager, AIUnit parent, string name, object parentObject=null)
    {
        AIManager = aiManager;
        m_parent = parent;
        m_name = name;
        m_parentObject = parentObject;
        // At this point the queues are still null, because they are created only after
        // registration.
        AIManager.RegisterUnit(this);
        m_orders = new Queue();
        m_reports = new Queue();
    }

    protected void OnDestroy()
    {
        AIManager.UnregisterUnit(this);
    }

    /// <summary>
    /// Call regularly.
    /// </summary>
    public virtual void ProcessAI()
    {
    }

    public void EnqueueOrder(AIOrder order)
    {
        AIManager.LogEvent(LogEventCategory.Detail, "+ORDER [#" + order.OrderNumber + "]: " + order.OrderId + " [" + m_name + "]");
        Orders.Enqueue(order);
    }

    public void EnqueueReport(AIReport report)
    {
        AIManager.LogEvent(LogEventCategory.Detail, "+REPORT [#" + report.ReportNumber + "]: " + report.ReportId + " [" + m_name + "]");
        Reports.Enqueue(report);
    }

    /// <summary>
    /// Returns null on an empty queue instead of throwing, so a state can poll it on every tick.
    /// </summary>
    public AIOrder DequeueOrder()
    {
        if (Orders.Count > 0)
        {
            AIOrder order = (AIOrder)Orders.Dequeue();
            AIManager.LogEvent(LogEventCategory.Detail, "-ORDER [#" + order.OrderNumber + "]: " + order.OrderId + " [" + m_name + "]");
            return order;
        }
        return null;
    }

    public AIReport DequeueReport()
    {
        if (Reports.Count > 0)
        {
            AIReport report = (AIReport)Reports.Dequeue();
            AIManager.LogEvent(LogEventCategory.Detail, "-REPORT [#" + report.ReportNumber + "]: " + report.ReportId + " [" + m_name + "]");
            return report;
        }
        return null;
    }

    public void PurgeReports()
    {
        // Discards all pending reports at once, without the per-report log lines that
        // DequeueReport writes.
        Reports.Clear();
    }
}
