/*
 * Screen layout for missions that shows the Google Play sign-in and achievements buttons only when
 * the Android Google Play hub exists, and backs out of the layout on Escape.
 */
using UnityEngine;

public class UIMissionsLayout : MonoBehaviour
{
    [SerializeField]
    private GameObject  m_gpSignInButton;
    [SerializeField]
    private GameObject  m_gpAchievementsButton;

    public UIMissionsLayout()
    {
    }

    void Awake()
    {
        DebugUtils.Assert(m_gpSignInButton != null, "m_gpSignInButton");
        DebugUtils.Assert(m_gpAchievementsButton != null, "m_gpAchievementsButton");
    }

    /// <summary>
    /// Both buttons start hidden on enable, and Update sets them again on every frame.
    /// </summary>
    void OnEnable()
    {
        m_gpSignInButton.SetActive(false);
        m_gpAchievementsButton.SetActive(false);
    }

    void Update()
    {
        // Systems are not setup yet
        if (!SingletonMonoPersistent<GameApplication>.Created) {
            return;
        }

        if (UIShowHide.CurrentLayout != Layout.map) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                SingletonMono<UIMap>.Instance.ClickSound();
                UIShowHide.AuxChangeLayout(Layout.back, true);
            }
        }

        // Sign-in shows while the hub allows it and achievements while the hub is connected;
        // without the hub, both stay hidden.
        if (SingletonMono<AndroidGPHub>.Created) {
            m_gpSignInButton.SetActive(SingletonMono<AndroidGPHub>.Instance.AllowGPSignIn());
            m_gpAchievementsButton.SetActive(SingletonMono<AndroidGPHub>.Instance.IsConnected());
        } else {
            m_gpSignInButton.SetActive(false);
            m_gpAchievementsButton.SetActive(false);
        }
    }

    /// <summary>
    /// Reached only from a button that is shown while the hub exists.
    /// </summary>
    public void AchievementsClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        SingletonMono<AndroidGPHub>.Instance.ShowAchievements();
    }

    public void GPSignInClicked()
    {
        SingletonMono<UIMap>.Instance.ClickSound();
        SingletonMono<AndroidGPHub>.Instance.GPSignIn(true);
    }
}
