/*
 * Shows a HUD icon that follows either a combat unit or a fixed world point, and can blink and
 * show localized text or a driver portrait. One of the Init overloads must run first: it records
 * timing and target, reparents the icon under the combat HUD indicator layer, and sets the flag
 * that LateUpdate waits for. LateUpdate then repositions the icon every frame. Once the duration
 * passes or the host unit is killed, LateUpdate clears the flag and hands the object back to its
 * pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatUIWorldspaceIcon:MonoBehaviour {
	#region Private Components
	[SerializeField] Image			m_image;
	[SerializeField] Text			m_text;
	[SerializeField] Image			m_face;
	[SerializeField] GameObject		m_closeButton;
	#endregion
	#region Private Data
	private CombatUnit				m_hostUnit;
	private float					m_duration;
	private float					m_startTime;
	private int						m_poolID;
	private float					m_speed;
	private Vector3					m_worldPos = Vector3.zero;
	private bool					m_initialized;
	#endregion
	#region Properties
	#endregion
	#region Unity Functions
	/// <summary>
	/// The portrait stays hidden until ShowDriver finds a driver sprite.
	/// </summary>
	public void Awake() {
		if(m_face != null) {
			m_face.enabled = false;
		}
	}
	#endregion
	#region Public Functions
	/// <summary>
	/// Speed 0 means the image never blinks.
	/// </summary>
	public void Init(CombatUnit hostUnit, float duration, int poolID, string msgText) {
		Init(hostUnit, duration, poolID, 0f, msgText);
	}
	public void Init(Vector3 worldPos, float duration, int poolID, float speed, string msgText = null) {
		m_hostUnit = null;
		m_worldPos = worldPos;
		InitHelper(duration, poolID, speed, msgText);
	}
	/// <summary>
	/// hostUnit must not be null: its position is read here at once and then followed each frame.
	/// </summary>
	public void Init(CombatUnit hostUnit, float duration, int poolID, float speed, string msgText = null) {
		m_hostUnit = hostUnit;
		m_worldPos = hostUnit.transform.position;
		InitHelper(duration, poolID, speed, msgText);
	}
	private void InitHelper(float duration, int poolID, float speed, string msgText = null) {
		m_duration = duration;
		m_poolID = poolID;
		m_speed = speed;
		m_startTime = Time.time;
		// worldPositionStays is true, but LateUpdate overwrites the anchored position anyway.
		transform.SetParent(SingletonMono<CombatUIController>.Instance.HudIndicators, true);
		if(msgText != null && m_text != null) {
			m_text.text = LS.Get(msgText);
		}
        m_initialized = true;
	}
	public void SetPivot(Vector2 pivot) {
		RectTransform rt = GetComponent<RectTransform>();
		rt.pivot = pivot;
	}
	protected void LateUpdate() {
		if(!m_initialized) {
			return;
		}
		// Position ourself in HUD space.
		Vector3 worldPos;
		if(m_hostUnit != null) {
			worldPos = m_hostUnit.transform.position;
		} else {
			worldPos = m_worldPos;
		}
		RectTransform rt = GetComponent<RectTransform>();
		rt.anchoredPosition = Utilities.WorldToHUDPosition(SingletonMono<CombatUIController>.Instance.HudIndicators, worldPos);

		// The blink phase is elapsed time times speed, wrapped into 0..1, and the image shows
		// during the first half. Speed 2 gives a 0.5 s cycle: shown for 0.25 s, then hidden for
		// 0.25 s. The image is also hidden while paused.
		if(m_speed > 0.01f && m_image != null) {
			m_image.gameObject.SetActive( (((Time.unscaledTime - m_startTime) * m_speed) % 1f) < 0.5f && !Utilities.Paused);
		}
		// Check for end condition.
		if(Time.time > m_startTime + m_duration || (m_hostUnit != null && m_hostUnit.UnState == CombatUnit.UnitState.Killed)) {
			// Clearing the flag first stops later frames from releasing the object again. With
			// pool ID -1 the icon stays where it is and no longer updates.
			m_initialized = false;
			if(m_poolID != -1) {
				SingletonMono<ObjectPoolManager>.Instance.ReleasePoolObject(m_poolID, gameObject);
			}
		}
	}
	public void CloseClicked() {
		// Destroys the object instead of returning it to the pool.
		Destroy(gameObject);
	}
	public void ShowDriver(CombatUnit unit) {
		if(m_face != null && unit.StateVehicle != null) {
			StateDriver driverState = StateConvoy.Inst.GetDriverForVehicleUID(unit.StateVehicle.ID);
			if(driverState != null && !string.IsNullOrEmpty(driverState.DriverID)) {
				var cd = ConfigManager.Instance.ConfigData.GetItem(driverState.DriverID);
				if(cd != null) {
					m_face.sprite = SingletonMono<SpriteStash>.Instance.GetSprite(UIPaths.MAP_UI_PORTRAITS + cd.InventoryIconSmall);
					m_face.enabled = true;
				}
			}
		}
	}
	#endregion
	#region Private Functions
	#endregion
}
