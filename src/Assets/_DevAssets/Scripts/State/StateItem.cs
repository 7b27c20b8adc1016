/// <summary>
/// Pairs a resource ID with an amount; Amount and the public m_amount field read and write the same
/// value.
/// </summary>
public class StateItem 
{
    private string m_resourceID;
    public int m_amount;
   
    
    public StateItem(string resourceID, int amount)
    {
        m_resourceID = resourceID;
        m_amount = amount;
    }

    public string ResourceID
    {
        get { return m_resourceID; }
        set { m_resourceID = value; }
    }

    public int Amount
    {
        get { return m_amount; }
        set { m_amount = value; }
    }
}
