/*
 * Polls asset loading progress each frame. It shows the popup only after progress has stayed
 * non-negative for over a second, so short loads never flash it. Hide runs when progress turns
 * negative or EnableAssetLoadingPopup(false) is set. It fills the bar and clears the content half
 * a second later through HideMe, unless Show cancels that first.
 */
using UnityEngine;

/// <summary>
/// Bring up a popup showing the progress of asset loading. 
/// </summary>
public class UIAssetLoadingPopup : SingletonMono<UIAssetLoadingPopup>
{
    /* for the inspector */
    [SerializeField]
    private UnityEngine.UI.Image m_progressBar;

    [SerializeField]
    private GameObject m_content;

    private bool m_active;

    private bool m_contentActive;

    /// <summary>
    /// float.MinValue means loading has not been seen yet. Example: loading first reports at
    /// unscaled time 10, so the popup shows on the first frame after 11.
    /// </summary>
    private float m_progressTime = float.MinValue;

    private bool m_globalEnable = true;

    private void Awake()
    {
        base.Awake();
        DebugUtils.Assert(m_progressBar != null, "m_levelText");
        DebugUtils.Assert(m_content != null, "m_content");
        m_content.SetActive(false);
    }

    /// <summary>
    /// Resetting here means re-enabling restarts the one-second delay.
    /// </summary>
    private void OnDisable()
    {
        m_active = false;
        m_progressTime = float.MinValue;
    }

    private void Update()
    {

        float progress = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.GetAssetProgress();
        if (progress >= 0)
        {
            if (m_progressTime < 0)
            {
                m_progressTime = Time.unscaledTime;
            }
            else if (Time.unscaledTime - m_progressTime > 1.0f)
            {
                Show();
            }
        }
        else
        {
            Hide();
        }
        if(!m_globalEnable)
        {
            Hide();
        }
        // Content visibility is applied from the flag every frame, so the delayed HideMe takes
        // effect on the next Update.
        m_content.SetActive(m_contentActive);
        if(m_active)
        {
            m_progressBar.fillAmount = progress; 
        }
    }

    public void Show()
    {
        m_active = true;
        m_contentActive = true;
        m_progressBar.fillAmount = 0;
        CancelInvoke("HideMe");
    }

    public void Hide()
    {
        if (m_active)
        {
            m_active = false;
            m_progressBar.fillAmount = 1;
            Invoke("HideMe", 0.5f);
        }
        m_progressTime = float.MinValue;
    }

    private void HideMe()
    {
        m_contentActive = false;
    }

    public void EnableAssetLoadingPopup(bool enable)
    {
        m_globalEnable = enable;
    }
}
