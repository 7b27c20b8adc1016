using UnityEngine;
using System.Collections.Generic;

// One side's AI: numbers the orders and reports of its units, logs their events and runs them every frame
public class AIManager : MonoBehaviour
{
    bool m_enemy;
    int m_uniqueNumber;
    List<AIUnit> m_units = new List<AIUnit>();

    public bool Enemy
    {
        get { return m_enemy; }
    }

    public int UniqueNumber
    {
        get { return ++m_uniqueNumber; }
    }

    public void Init(bool enemy)
    {
        m_enemy = enemy;
    }

    public void RegisterUnit(AIUnit unit)
    {
        m_units.Add(unit);
    }

    public void UnregisterUnit(AIUnit unit)
    {
        m_units.Remove(unit);
    }

    public void LogEvent(int category, string text)
    {
        Debug.Log("AI[" + category + "] " + text);
    }

    protected void Update()
    {
        foreach (AIUnit unit in m_units.ToArray())
        {
            unit.ProcessAI();
        }
    }
}

public static class LogEventCategory
{
    public const int Detail = 2;
}
