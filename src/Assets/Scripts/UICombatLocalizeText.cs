/*
 * At start, replaces the required Text's content with LS.Format of the key, unless code localizes
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent( typeof( Text ) )]
public class UICombatLocalizeText : MonoBehaviour {
	[SerializeField]
	private bool m_codeWillLocalize = false;
	[SerializeField]
	private string m_key = null;

	protected void Start() {
		if( !m_codeWillLocalize ) {
			GetComponent<Text>().text = LS.Format( m_key );
		}
	}
}
