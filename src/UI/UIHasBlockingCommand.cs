/*
 * Each frame, shows a blocking panel while the game command queue has a blocking command or has a
 * command waiting for state. After a half-second delay it also shows a symbol: the network image,
 * or the entering-combat image once EnteringCombat has been called. The delay is measured in real
 * time, so it ignores the game's time scale. When blocking ends, it asks the map UI to refresh and
 * hides both symbols.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHasBlockingCommand : SingletonMono<UIHasBlockingCommand>
{
    private const float DelayTime = 0.5f;

    [SerializeField]
    private GameObject m_panel;
    [SerializeField]
    private GameObject m_networkImage;
    [SerializeField]
    private GameObject m_enteringCombatImage;

    private bool m_wasBlocking;
    private bool m_enteringCombat;
    /// <summary>
    /// A value of -1 means no delay timer is running; any other value is the realtime at which the
    /// symbol may appear.
    /// </summary>
    private float m_timeToShowSymbol = -1f;

    protected void Awake()
    {
        base.Awake();
        DebugUtils.Assert(this.m_panel != null, "m_panel");
        DebugUtils.Assert(this.m_networkImage != null, "m_networkImage");
        DebugUtils.Assert(this.m_enteringCombatImage != null, "m_enteringCombatImage");
        // Both symbols start hidden, and Update decides when to reveal them.
        this.m_networkImage.SetActiveIfNotActive(false);
        this.m_enteringCombatImage.SetActiveIfNotActive(false);
    }

    protected void Update()
    {
        bool isBlocking = GameCommandQueue.Instance.HasBlockingCommand()
            || GameCommandQueue.Instance.AnyCommandIsWaitingForState();
        this.m_panel.gameObject.SetActive(isBlocking);

        // The timer starts only on the first blocking frame and is cleared on any non-blocking
        // frame, so a new blocking period always waits the full delay again.
        if (m_timeToShowSymbol < 0f && isBlocking)
        {
            m_timeToShowSymbol = Time.realtimeSinceStartup + DelayTime;
        }
        else if (!isBlocking)
        {
            m_timeToShowSymbol = -1f;
        }

        // Symbols update only when no timer runs or the delay has passed; for example, if blocking
        // starts at realtime 10.0, the symbol appears on the first frame after 10.5.
        if (m_timeToShowSymbol < 0f || Time.realtimeSinceStartup > m_timeToShowSymbol)
        {
            if (m_enteringCombat)
            {
                m_networkImage.SetActiveIfNotActive(false);
                m_enteringCombatImage.SetActiveIfNotActive(true);
            }
            else
            {
                m_networkImage.SetActiveIfNotActive(isBlocking);
                m_enteringCombatImage.SetActiveIfNotActive(false);
            }
        }

        // This runs once, on the frame blocking stops, because m_wasBlocking still holds the
        // previous frame's state.
        if (!isBlocking && m_wasBlocking)
        {
            UIMapEvents.NotifyUpdateUI();
            m_networkImage.SetActiveIfNotActive(false);
            m_enteringCombatImage.SetActiveIfNotActive(false);
        }
        m_wasBlocking = isBlocking;
    }

    /// <summary>
    /// The flag is only ever set to true in this class, so from then on the combat image is used in
    /// place of the network image.
    /// </summary>
    public void EnteringCombat()
    {
        m_enteringCombat = true;
    }
}
