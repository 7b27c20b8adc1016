/*
 * At start, writes the bundle version, the build number in parentheses and the player UID into a
 * text, then appends the server type and config version when they are available, and hides the
 * text outside the editor if it is marked editor-only.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIBundleVersion : MonoBehaviour
{
    [SerializeField]
    private Text m_text;

	[SerializeField]
	private bool m_editorOnly;

    void Start()
    {
        DebugUtils.Assert(m_text != null, "m_text");
        m_text.text = CurrentBundleVersion.Version + "(" + BuildNumber.Number + ") :: " + SingletonMonoPersistent<GameHTTPClient>.Instance.PlayerUID;
		if (SingletonMonoPersistent<GameHTTPClient>.Created && SingletonMonoPersistent<GameHTTPClient>.Instance.HasServerType) {
			m_text.text += " " + SingletonMonoPersistent<GameHTTPClient> .Instance.ServerType;
		}
		if (ConfigManager.Instance.IsLoaded) {
			m_text.text += " config: " + ConfigConsts.Inst.ConfigVersion;
		}
		if (!Application.isEditor && m_editorOnly) {
			m_text.gameObject.SetActive(false);
		}
    }
}
