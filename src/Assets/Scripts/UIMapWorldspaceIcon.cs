/*
 * Keeps a UI icon, with optional text and a blinking image, over a world point or a followed
 * object for a set time. Either Init overload must run first; it stores the timing, parents the
 * icon under the tutorial container and sets localized text. Each LateUpdate projects the position
 * into UIMap's rect and keeps the icon inside it. On expiry, pooled icons are returned to the
 * pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapWorldspaceIcon : MonoBehaviour
{
	/// <summary>
	/// The icon.
	/// </summary>
	[SerializeField] Image m_image = null;

	[SerializeField] Text m_text = null;

	[SerializeField] GameObject m_closeButton = null;

	GameObject m_uiWorldSpace = null;

	Vector3 m_worldPos = Vector3.zero;

	float m_duration = 0.0f;
	float m_startTime = 0.0f;
	int m_poolID = -1;
	float m_speed;
	bool m_initialized = false;
	GameObject m_host = null;

	public void Awake()
	{
		m_initialized = false;
		m_worldPos = Vector3.zero;
		m_host = null;
		// Runs before Init, so MapTutorial's container must exist when the icon is created.
		m_uiWorldSpace = SingletonMono<MapTutorial>.Instance.TutorialUIContainer.gameObject;
		DebugUtils.Assert( m_uiWorldSpace != null, "need Tutorial UI Container in Map Tutorial" );
	}

	public void Init( GameObject host, float duration, int poolID, float speed, string msgText = null )
	{
		m_host = host;
		m_worldPos = host.transform.position;
		InitHelper( duration, poolID, speed, msgText );
	}

	public void Init( Vector3 worldPos, float duration, int poolID, float speed, string msgText = null )
	{
		m_host = null;
		m_worldPos = worldPos;
		InitHelper( duration, poolID, speed, msgText );
	}

	void InitHelper( float duration, int poolID, float speed, string msgText = null )
	{
		m_duration = duration;
		m_poolID = poolID;
		m_speed = speed;
		m_startTime = Time.time;

		// Reused pooled icons already under the container skip reparenting.
		if( transform.parent != m_uiWorldSpace.transform ) {
			transform.SetParent( m_uiWorldSpace.transform );
		}

		if( msgText != null && m_text != null ) {
			m_text.text = LS.Get( msgText );
		}

		m_initialized = true;
	}

	public void SetPivot( Vector2 pivot )
	{
		RectTransform rect = GetComponent<RectTransform>();
		rect.pivot = pivot;
	}

	protected void LateUpdate()
	{
		if( m_initialized && Camera.main != null ) {
			if( m_host != null ) {
				m_worldPos = m_host.transform.position;
			}

			Vector3 viewport = m_worldPos;

			RectTransform iconTransform = GetComponent<RectTransform>();
			RectTransform tutorialTransform = UIMap.Instance.gameObject.GetComponent<RectTransform>();

			iconTransform.anchoredPosition = Utilities.WorldToHUDPosition( tutorialTransform, viewport );
			Utilities.KeepRTInsideParent( tutorialTransform, iconTransform );

			if( m_speed > 0.01f && m_image != null ) {
				// The image shows while fract(speed × (unscaledTime − start)) < 0.5; speed 2 gives
				// 0.25 s on, 0.25 s off.
				m_image.gameObject.SetActive( ( m_speed * ( Time.unscaledTime - m_startTime ) % 1.0f ) < 0.5f ? true : false );
			}

			// Expiry uses scaled Time.time; afterwards updates stop, and icons with poolID -1 are
			// left in place rather than released.
			if( Time.time > m_startTime + m_duration ) {
				m_initialized = false;

				if( m_poolID != -1 ) {
					ObjectPoolManager.Instance.ReleasePoolObject( m_poolID, gameObject );
				}
			}
		}
	}

	public void CloseClicked()
	{
		Destroy( gameObject );
	}
}
