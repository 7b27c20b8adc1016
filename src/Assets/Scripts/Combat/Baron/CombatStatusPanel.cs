/*
 * In-battle HUD showing time left, energy icons, enemies destroyed out of total, and the battle
 * name. Energy and enemy counts arrive through UICombatEvents while the panel is enabled. The
 * caller pushes the clock through ClockUpdate, and Init reads the battle name from the map setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatStatusPanel : MonoBehaviour
{
    [SerializeField]
    private Text m_clockText;
    [SerializeField]
    private Image[] m_energy;
    [SerializeField]
    private RectTransform m_energyContainer;
    [SerializeField]
    private Text m_enemiesText;
    [SerializeField]
    private Text m_battleName;

	private int m_prevCombatEnergy;
	private string m_lastClockText = string.Empty;

	public RectTransform EnergyContainer
	{
		get
		{
			return m_energyContainer;
		}
	}

    protected void Awake()
    {
        DebugUtils.Assert(m_clockText != null, "m_clockText");
        DebugUtils.Assert(m_enemiesText != null, "m_enemiesText");
        DebugUtils.Assert(m_battleName != null, "m_battleName");

		// Seeded with the current energy before the first refresh, so opening the panel does not
		// play the gain pulse.
		m_prevCombatEnergy = SingletonMono<CombatMain>.Instance.CombatEnergy;

		OnEnergyChange();
    }

    protected void OnEnable()
    {
        UICombatEvents.OnEnergyChange += OnEnergyChange;
        UICombatEvents.OnEnemyDestroyed += OnEnemyDestroyed;

        if (SingletonMono<CombatUnitManager>.Created)
        {
            m_enemiesText.text = "0/" + SingletonMono<CombatUnitManager>.Instance.EnemyUnits.Count.ToString();
        }
    }

    protected void OnDisable()
    {
        UICombatEvents.OnEnergyChange -= OnEnergyChange;
        UICombatEvents.OnEnemyDestroyed -= OnEnemyDestroyed;
    }

    public void Init()
    {
        m_battleName.text = SingletonMono<CombatBuilder>.Instance.MapSetup.m_battleName;
    }

	public void ClockUpdate(float timeLeft)
	{
		// Turns red below one minute; nothing here sets it back.
		if (timeLeft < 60)
		{
			m_clockText.color = Color.red;
		}

		// Minutes and zero-padded seconds, truncated: 125.7 gives 2:05. The text is only
		// reassigned when it changes.
		string clockText = string.Format("{0}:{1:D2}", (int)(timeLeft / 60), (int)(timeLeft % 60));

		if (string.Equals(clockText, m_lastClockText) == false)
		{
			m_lastClockText = clockText;
			m_clockText.text = m_lastClockText;
		}
	}

    protected void OnEnemyDestroyed(int enemiesDestroyed, int enemiesLeft)
    {
        // The total is rebuilt from both counts: 3 destroyed and 5 left shows 3/8.
        m_enemiesText.text = (enemiesDestroyed).ToString() + "/" + (enemiesDestroyed + enemiesLeft).ToString();
    }

    protected void OnEnergyChange()
    {
        for (int i = 0; i < m_energy.Length; ++i)
        {
            // Shows the first CombatEnergy icons; energy above the array length shows them all.
            m_energy[i].gameObject.SetActive(i < SingletonMono<CombatMain>.Instance.CombatEnergy);
        }

        // Only a rise in energy plays the pulse; a drop just updates the icons.
        if (SingletonMono<CombatMain>.Instance.CombatEnergy > m_prevCombatEnergy)
        {
            LeanTween.scale(m_energyContainer,
                new Vector3(1.3f, 1.3f, 1.0f), 0.3f).
				setFrom(Vector3.one).setLoopPingPong(1).setEase(LeanTweenType.easeInBounce);
        }

        m_prevCombatEnergy = SingletonMono<CombatMain>.Instance.CombatEnergy;
    }
}
