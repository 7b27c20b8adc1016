using UnityEngine;

/// <summary>
/// A message posted to a unit's report queue. ReportNumber is taken from the manager's
/// UniqueNumber, and the enqueue and dequeue log lines print it, so both entries for one report can
/// be matched.
/// </summary>
public class AIReport
{
    public enum Report
    {
        Invalid = -1,
        TargetReached,
        EnemyContact,
        LostEnemyContact,
        Busy,
        GotoTargetReached,
    };

    /// <summary>
    /// The one-argument constructor never sets this, so it stays default(Report), which is 0
    /// (TargetReached), not Invalid.
    /// </summary>
    AIReport.Report m_reportId;
    int m_reportNumber;
    object m_param0;
    object m_param1;
    AIUnit m_sender;

    /// <summary>
    /// AIReports are constructed and enqueued into the 
    /// associated unit. The lifetime of a report ends
    /// when it is dequeued.
    /// </summary>
    /// <param name="unit">AI unit.</param>
    public AIReport(AIUnit unit)
    {
        m_sender = unit;
        // Requires unit and unit.AIManager to be non-null, so the unit's Init must have run before
        // any report is built for it.
        m_reportNumber = unit.AIManager.UniqueNumber;
    }

    /// <summary>
    /// AIReports are constructed and enqueued into the 
    /// associated unit. The lifetime of a report ends
    /// when it is dequeued.
    /// </summary>
    /// <param name="unit">AI unit.</param>
    /// <param name="reportId">Report id.</param>
    public AIReport(AIUnit unit, Report reportId)
    {
        m_sender = unit;
        m_reportNumber = unit.AIManager.UniqueNumber;
        m_reportId = reportId;
    }

    /// <summary>
    /// AIReports are constructed and enqueued into the 
    /// associated unit. The lifetime of a report ends
    /// when it is dequeued.
    /// </summary>
    /// <param name="unit">AI unit.</param>
    /// <param name="reportId">Report id.</param>
    /// <param name="param0">Param0.</param>
    public AIReport(AIUnit unit, Report reportId, object param0)
    {
        m_sender = unit;
        m_reportNumber = unit.AIManager.UniqueNumber;
        m_reportId = reportId;
        m_param0 = param0;
    }

    /// <summary>
    /// AIReports are constructed and enqueued into the 
    /// associated unit. The lifetime of a report ends
    /// when it is dequeued.
    /// </summary>
    /// <param name="unit">AI unit.</param>
    /// <param name="reportId">Report id.</param>
    /// <param name="param0">Param0.</param>
    /// <param name="param1">Param1.</param>
    public AIReport(AIUnit unit, Report reportId, object param0, object param1)
    {
        m_sender = unit;
        m_reportNumber = unit.AIManager.UniqueNumber;
        m_reportId = reportId;
        m_param0 = param0;
        m_param1 = param1;
    }

    public Report ReportId
    {
        get { return m_reportId; }
        set { m_reportId = value; }
    }

    public int ReportNumber
    {
        get { return m_reportNumber; }
        set { m_reportNumber = value; }
    }

    /// <summary>
    /// Param0 and Param1 are untyped. The receiver must cast them back to exactly the types the
    /// sender stored for this ReportId.
    /// </summary>
    public object Param0
    {
        get { return m_param0; }
        set { m_param0 = value; }
    }

    public object Param1
    {
        get { return m_param1; }
        set { m_param1 = value; }
    }

    public AIUnit Sender
    {
        get { return m_sender; }
        set { m_sender = value; }
    }
}
