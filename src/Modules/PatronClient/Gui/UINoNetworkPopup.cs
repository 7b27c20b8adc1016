using UnityEngine;
using UnityEngine.UI;

public class UINoNetworkPopup : MonoBehaviour
{
    [SerializeField]
    private Text    m_titleText;
    [SerializeField]
    private Text    m_retryText;

    public UINoNetworkPopup()
    {
    }

    void Awake()
    {
         DebugUtils.Assert(m_titleText != null, "m_titleText");
         DebugUtils.Assert(m_retryText != null, "m_retryText");

        var key = LSKeys.UiNonetworkTitle;
        if (LS.IsValidKey(key)) {
            m_titleText.text = LS.Get(key);
        }

        var key2 = LSKeys.UiNonetworkRetry;
        if (LS.IsValidKey(key2)) {
            m_retryText.text = LS.Get(key2);
        }
    }

    /// <summary>
    /// Pending commands and HTTP state are cleared first, then config, state and the application
    /// are reset. The start scene is reloaded last, after everything else is reset.
    /// </summary>
    public void RetryClicked()
    {
        // Clear pending command/response
        GameCommandQueue.Instance.Reset();

        SingletonMonoPersistent<GameHTTPClient>.Instance.Reset();

        // Reset in case of bundle download error (and any other error we decide to)
        ConfigManager.HardReset();

        // Reset in case of memento validation error
        StateManager.HardReset();

        // Reload game config/state
        SingletonMonoPersistent<GameApplication>.Instance.Reset();

        // Reload game
        Application.LoadLevel(Scenes.AppStart.ToString());
    }
}
