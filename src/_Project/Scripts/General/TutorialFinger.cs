/*
 * Animates a tutorial hint in which a finger image slides from one world point to another while a
 * line image stretches from the start point to the finger. Init hides both images, stores the
 * endpoints and parent RectTransform, and starts the cycle; Update then loops Start, Moving, End
 * and Hidden, fading out and back in between loops. Each frame both world points are turned into
 * HUD positions under the parent, and the line is placed, rotated and resized from them.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialFinger : MonoBehaviour
{
	/// <summary>
	/// Update acts on every state except Disabled. Start, End and Hidden are timed holds; each
	/// transition resets m_time so the next phase counts from zero.
	/// </summary>
	public enum FingerState
	{
		Disabled = 0,
		Start = 1,
		Moving = 2,
		End = 3,
		Hidden = 4,
	}

	public enum FingerType
	{
		Left,
		Right,
	}

	public enum FingerMode
	{
		Draw,
		EnergyZone,
		Press,
	}
	
	/// <summary>
	/// Phase lengths in seconds. A full loop lasts about 0.5 + 1.5 + 1 + 0.5 = 3.5 seconds.
	/// </summary>
	private const float StartDelay = 0.5f;
	private const float MoveTime = 1.5f;
	private const float EndDelay = 1f;
	private const float HideTime = 0.5f;
	/// <summary>
	/// Scales the line length into the shader's _FadeLength value.
	/// </summary>
	private const float FadeAmount = 0.0002f;

	[SerializeField] private Image m_finger;
	[SerializeField] private Image m_line;
	[SerializeField] private AnimationCurve m_curve;
	
	private FingerState m_fingerState;
	private Vector3 m_from;
	private Vector3 m_to;
	private float m_time;
	private RectTransform m_parentRT;

	void Awake()
	{
		DebugUtils.Assert(m_finger != null, "m_finger");
		DebugUtils.Assert(m_line != null, "m_line");
		// Copies the material so that setting _FadeLength on this line does not change other
		// Images that share the same material asset.
		m_line.material = new Material(m_line.material);
	}

	void OnDisable()
	{
		if (m_finger != null)
		{
			LeanTween.cancel(m_finger.gameObject);
		}
	}
	
	void Update ()
	{
		float timePassed = Time.time - m_time;
		
		Vector3 pos = Vector3.zero;

		if (m_fingerState != FingerState.Disabled)
		{
			RectTransform fingerRT = m_finger.GetComponent<RectTransform>();
			RectTransform lineRT = m_line.GetComponent<RectTransform>();
			if (fingerRT == null || lineRT == null) { return; }

			m_finger.gameObject.SetActive(true);
			m_line.gameObject.SetActive(true);
			switch(m_fingerState)
			{
				case FingerState.Start:
					pos = m_from;
					if (timePassed > StartDelay)
					{
						m_time = Time.time;
						m_fingerState = FingerState.Moving;
					}
					break;
				case FingerState.Moving:
					// The curve shapes the easing. timePassed/MoveTime runs from 0 up to about 1
					// across the 1.5 second move.
					pos = Vector3.Lerp(m_from, m_to, m_curve.Evaluate(timePassed/MoveTime));
					if (timePassed > MoveTime)
					{
						m_time = Time.time;
						m_fingerState = FingerState.End;
					}
					break;
				case FingerState.End:
					pos = m_to;
					if (timePassed > EndDelay)
					{
						m_time = Time.time;
						m_fingerState = FingerState.Hidden;
						// Fades both images out over 0.5/3 seconds, about 0.17, at the start of
						// the Hidden phase.
						LeanTween.alpha(fingerRT, 0.0f, 0.5f/3f).setFrom(1f);
						LeanTween.alpha(lineRT, 0.0f, 0.5f/3f).setFrom(1f);
					}
					break;
				case FingerState.Hidden:
					pos = m_to;
					if (timePassed > HideTime)
					{
						m_time = Time.time;
						m_fingerState = FingerState.Start;
						// Fades both images back in as the loop restarts at the start point.
						LeanTween.alpha(fingerRT, 1f, 0.5f/3f).setFrom(0f);
						LeanTween.alpha(lineRT, 1f, 0.5f/3f).setFrom(0f);
					}
					break;
			}

			Vector2 pos2D = Utilities.WorldToHUDPosition(m_parentRT, pos);
			fingerRT.anchoredPosition = pos2D;

			// The line is anchored at the start point and rotated toward the finger, so its width
			// equals the distance covered so far.
			Vector2 endPos2D = Utilities.WorldToHUDPosition(m_parentRT, m_from);
			lineRT.anchoredPosition = endPos2D;
			lineRT.localRotation = Quaternion.Euler(0,0,Utilities.GetAngleFromAtoB(pos2D, endPos2D));
			float dis = Vector2.Distance(endPos2D, pos2D);
			lineRT.SetWidth(dis);

			// The fade length follows the line length with a floor of 0.01. For example, 200 units
			// gives 0.04, and 30 units would give 0.006, so 0.01 is used.
			m_line.material.SetFloat("_FadeLength", Mathf.Max(0.01f, FadeAmount * dis));

			// Moving this object to the end of its siblings each frame keeps the finger drawn
			// above the other children.
			transform.SetAsLastSibling();
		}
	}
	
	public void Init (FingerMode fingerMode, FingerType fingerType, Vector3 from, Vector3 to)
	{
		m_finger.gameObject.SetActive(false);
		m_line.gameObject.SetActive(false);

		// Gestures shorter than 1 unit on the XZ plane are not started. Both images stay hidden
		// and the state is left unchanged.
		if (Extensions.XZDistance(from, to) < 1f) { return; }

		m_fingerState = FingerState.Start;
		
		m_from = from;
		m_to = to;
		m_time = Time.time;
		
		m_parentRT = GetComponent<RectTransform>();
		DebugUtils.DevAssert(m_parentRT != null, "m_parentRT");

		RectTransform fingerRT = m_finger.GetComponent<RectTransform>();
		RectTransform lineRT = m_line.GetComponent<RectTransform>();
		if (fingerRT != null && lineRT != null)
		{
			Vector3 rot = fingerRT.rotation.eulerAngles;
			// A Y rotation of 180 degrees mirrors the finger for the Left type.
			fingerRT.rotation = Quaternion.Euler(rot.x, fingerType == FingerType.Left ? 180f : 0f, rot.z);

			// Zero-duration tweens set both images to full alpha at once, clearing any fade left
			// from a previous run.
			LeanTween.alpha(fingerRT, 1f, 0f);
			LeanTween.alpha(lineRT, 1f, 0f);
		}
	}
}
