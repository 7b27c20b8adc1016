/*
 * Holds one battle log row's inspector-assigned texts and "new" marker. It exposes them through
 * read-only properties so other code can fill the row, and Awake asserts that each one is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBattleLogEntry : MonoBehaviour
{
    public Text Name
    {
        get
        {
            return m_name;
        }
    }

    public Text Level
    {
        get
        {
            return m_level;
        }
    }

    public Text FameChange
    {
        get
        {
            return m_fameChange;
        }
    }

    public Text Result
    {
        get
        {
            return m_result;
        }
    }

    public Text Revenge
    {
        get
        {
            return m_revenge;   
        }
    }

    public GameObject New
    {
        get
        {
            return m_new;
        }
    }

    protected void Awake()
    {
        DebugUtils.Assert(m_name != null, "m_name");
        DebugUtils.Assert(m_level != null, "m_level");
        DebugUtils.Assert(m_fameChange != null, "m_fameChange");
        DebugUtils.Assert(m_result != null, "m_result");
        DebugUtils.Assert(m_revenge != null, "m_revenge");
        DebugUtils.Assert(m_new != null, "m_new");
    }

    /// <summary>
    /// The properties return these same objects, so edits made through them change the row
    /// directly.
    /// </summary>
    [SerializeField]
    private Text m_name;

    [SerializeField]
    private Text m_level;

    [SerializeField]
    private Text m_fameChange;

    [SerializeField]
    private Text m_result;

    [SerializeField]
    private Text m_revenge;

    [SerializeField]
    private GameObject m_new;
}
