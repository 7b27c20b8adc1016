/*
 * Holds the two images of a weapon-type indicator, a class image and a consumable image, and
 * exposes them read-only for other code to change. Awake asserts that both were assigned in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.UI;

/*
 * WeaponType Indicator.
 */
public class CombatWTIndicator:MonoBehaviour {
	#region Private Components
	[SerializeField]			Image	m_classImage;
	[SerializeField]			Image	m_consumableImage;
	#endregion
	#region Private Data
	#endregion
	#region Properties
	public Image ClassImage {
		get { return m_classImage; }
	}
	public Image ConsumableImage {
		get { return m_consumableImage; }
	}
	#endregion
	#region Unity Functions
	private void Awake() {
		DebugUtils.Assert(m_classImage != null, "m_classImage");
		DebugUtils.Assert(m_consumableImage != null, "m_consumableImage");
	}
	#endregion
	#region Public Functions
	#endregion
	#region Private Functions
	#endregion
}
