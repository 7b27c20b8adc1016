/*
 * Holds the texts and optional spawn button of one leaderboard row, plus the player UID that row
 * stands for. Awake checks that the four texts are wired and may remove the button. AttackClicked
 * switches the layout to "back" and then passes the stored UID to GameHackSpawnPVPBattle.DoIt.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILeaderboardEntry : MonoBehaviour
{
    public Text Idx { get { return m_idx; } }

    public Text Name { get { return m_name; } }

	public Text Level { get { return m_level; } }

	public Text Fame { get { return m_fame; } }

    public Button SpawnButton { get { return m_spawnButton; } }

    /// <summary>
    /// Write-only: whoever fills the row sets it, and only AttackClicked reads it.
    /// </summary>
    public string PlayerUID { set { m_playerUID = value; } }

    [SerializeField]
    private Text m_idx = null;

    [SerializeField]
    private Text m_name = null;

    [SerializeField]
    private Text m_level = null;

    [SerializeField]
    private Text m_fame = null;

    [SerializeField]
    private Button m_spawnButton = null;

    private string m_playerUID = null;

    protected void Awake()
    {
        DebugUtils.Assert(m_idx != null, "m_idx");
        DebugUtils.Assert(m_name != null, "m_name");
        DebugUtils.Assert(m_level != null, "m_level");
        DebugUtils.Assert(m_fame != null, "m_fame");

        // The button is destroyed only when the build mode is not Development and
        // DevelopmentBuild() is false. It is not asserted, so a row without a button is allowed.
        if ((SingletonMonoPersistent<GameApplication>.Instance.BuildMode != BuildMode.Development) &&
            !SingletonMonoPersistent<GameApplication>.Instance.DevelopmentBuild() &&
            m_spawnButton != null)
        {
            GameObject.Destroy(m_spawnButton.gameObject);
        }
    }

    public void AttackClicked()
    {
        UIShowHide.AuxChangeLayout("back");

        GameHackSpawnPVPBattle.DoIt(m_playerUID);
    }
}
