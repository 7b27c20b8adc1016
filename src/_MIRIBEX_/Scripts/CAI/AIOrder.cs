// An order given to an AI unit; its meaning and parameters depend on the order id.
// Orders are enqueued into the unit and live until dequeued.
public class AIOrder
{
    public enum Order
    {
        Wait,
        Unhide,
        TraversePath,
        Attack,
        AggressiveAttack,
        HitAndRun,
        Bombard,
        DefendLocations,
        PatrolLocations,
        MoveToLocations,
        AttackUnit,
        FollowPath,
        AttackClosest,
        KeepDistance,
        ReturnToSpawnPoint,
        GoTo,
        GoToVia,
    }

    Order m_orderId;
    int m_orderNumber;
    object[] m_params;

    public AIOrder(AIUnit unit, Order orderId, params object[] parameters)
    {
        m_orderNumber = unit.AIManager.UniqueNumber;
        m_orderId = orderId;
        m_params = parameters;
    }

    public Order OrderId
    {
        get { return m_orderId; }
    }

    public int OrderNumber
    {
        get { return m_orderNumber; }
    }

    public object Param0 { get { return Param(0); } }
    public object Param1 { get { return Param(1); } }
    public object Param2 { get { return Param(2); } }
    public object Param3 { get { return Param(3); } }

    object Param(int index)
    {
        return index < m_params.Length ? m_params[index] : null;
    }
}
