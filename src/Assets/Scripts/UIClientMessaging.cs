/*
 * Shows the latest client messages from UIMapEvents as newline-separated lines, listening only
 * while enabled; each frame the panel stays visible, or, with hide-on-idle set, only while the
 * HTTP client state is Pending.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIClientMessage : MonoBehaviour {
	[SerializeField] bool m_hideOnIdle = false;
	[SerializeField] UnityEngine.UI.Text m_text = null;
	[SerializeField] GameObject m_panel = null;

	List<string> m_listText = new List<string>();
	
	protected void Start() {
	}

	protected void Update() {
		if( m_panel == null ) {
			return;
		}

		bool active = !m_hideOnIdle || ( SingletonMonoPersistent<GameHTTPClient>.Instance.ClientState == ClientState.Pending );
		m_panel.gameObject.SetActive( active );
	}
	
	protected void OnEnable() {
		UIMapEvents.OnClientMessage += OnClientMessage;
	}
	
	protected void OnDisable() {
		UIMapEvents.OnClientMessage -= OnClientMessage;
	}
	
	public void OnClientMessage( string msg ) {
		if( m_text == null ) {
			return;
		}

		m_listText.Add( msg );

		// Caps the list at six lines: the seventh message drops the oldest.
		if( m_listText.Count > 6 ) {
			m_listText.RemoveAt(0);
		}

		m_text.text = string.Empty;
		foreach( var t in m_listText ) {
			m_text.text += t + "\n";
		}
	}
}
