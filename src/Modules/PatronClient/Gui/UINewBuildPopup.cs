/*
 * Popup telling the player a new build is available, with a button that opens the store URL held
 * by the HTTP client.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINewBuildPopup : MonoBehaviour
{
    [SerializeField]
    private Text    m_titleText;
    [SerializeField]
    private Text    m_goToText;

    public UINewBuildPopup()
    {
    }

    void Awake()
    {
         DebugUtils.Assert(m_titleText != null, "m_titleText");
         DebugUtils.Assert(m_goToText != null, "m_goToText");

        // Localized texts are used only when their key is valid; otherwise the title keeps its
        // prefab text and the button falls back to a fixed English label.
        var key = LSKeys.UiNewBuildDesc;
        if (LS.IsValidKey(key)) {
            m_titleText.text = LS.Get(key);
        }

        var key2 = LSKeys.UiNewBuildGoAndroid;
        if (LS.IsValidKey(key2)) {
            m_goToText.text = LS.Get(key2);
        } else {
            m_goToText.text = "Go to Google Play Store";
        }
    }
    
    public void GotoAppStoreClicked()
    {
        Application.OpenURL(SingletonMonoPersistent<GameHTTPClient>.Instance.UrlAppStore);
    }
}
