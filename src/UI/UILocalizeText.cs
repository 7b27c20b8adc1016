/*
 * Sets the attached Text to the localized string for m_key at start and again each time the
 * language-changed event fires. When m_codeWillLocalize is set, it neither subscribes to the event
 * nor writes the text, and other code is left to fill it in.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UILocalizeText : MonoBehaviour
{
    [SerializeField]
    private bool m_codeWillLocalize = false;

    [SerializeField]
    private string m_key;

    protected void Start()
    {
        // In development builds, it warns when the code flag and a key are both set, because the
        // key would then be ignored.
        if (SingletonMonoPersistent<GameApplication>.Instance.DevelopmentBuild())
            if (m_codeWillLocalize && !String.IsNullOrEmpty(m_key))
                Debug.LogWarning(Utilities.GetGameObjectPath(gameObject) + ": Code to localize but localization key not empty.");

        if (!m_codeWillLocalize)
            OnLangChanged();
    }

    protected void OnEnable()
    {
        // The handler is attached only while the component is enabled, and OnDisable removes it
        // again, so a disabled component gets no language updates.
        if (!m_codeWillLocalize)
            UIMapEvents.OnLangChanged += OnLangChanged;
    }

    protected void OnDisable()
    {
        if (!m_codeWillLocalize)
            UIMapEvents.OnLangChanged -= OnLangChanged;
    }

    /// <summary>
    /// This is public, so code can refresh the text directly as well as through the event.
    /// </summary>
    public void OnLangChanged()
    {
        GetComponent<Text>().text = LS.Format(m_key);
    }
}
