/*
 * Exposes a unit's class icon and name text to other code, and asserts at Start that both
 * inspector references are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMapUnitTypeIndicator : MonoBehaviour
{
		[SerializeField]
		private Image m_classIcon;

		[SerializeField]
		private Text m_unitName;

		public Image ClassIcon
		{
			get
			{
				return this.m_classIcon;
			}
		}

		public Text UnitName
		{
			get
			{
				return this.m_unitName;
			}
		}

		private void Start()
		{
			DebugUtils.Assert(this.m_classIcon != null, "m_classIcon");
			DebugUtils.Assert(this.m_unitName != null, "m_unitName");
		}
}
