/*
 * A UI bubble for one tutorial step, placed every LateUpdate either over a world point (fixed, a
 * followed GameObject or a followed CombatUnit) or beside an edge of a UI element described by a
 * TutorialUIID. One Init method must run first; each sets the bubble type and timing, then
 * PostInit localizes the text and sets m_initialized, which lets LateUpdate start placing the
 * bubble. Show fades and scales the container in or out with LeanTween, pausing and resuming the
 * optional display timer. When the hide tween ends, the object is deactivated, or destroyed after
 * Destroy(). Closing, by click or when the timer runs out, reports the tutorial complete unless
 * the bubble is persistent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TutorialBubble : MonoBehaviour
{
	/// <summary>
	/// Hosted follows a GameObject, Worldpos stays on a fixed point, Unit follows a CombatUnit, and
	/// GUIBubble is anchored to a UI element.
	/// </summary>
	public enum BubbleType
	{
		Hosted,
		Worldpos,
		Unit,
		GUIBubble
	}
	
	[SerializeField]
	Text m_text;

	[SerializeField]
	GameObject m_closeButton;

	[SerializeField]
	GameObject m_bigCloseButton;

	[SerializeField]
	RectTransform m_container;

	[SerializeField]
	GameObject m_line;

	/// <summary>
	/// Passed to NotifyTutorialCompleted when the bubble is closed.
	/// </summary>
	string m_tutorialID;
	GameObject m_host;
	Vector3 m_worldPos = Vector3.zero;
	CombatUnit m_hostUnit;
	/// <summary>
	/// m_show and m_destroy hold the pending outcome that OnTweenComplete or OnLayoutChanged
	/// applies.
	/// </summary>
	bool m_show;
	bool m_destroy;
	bool m_initialized;
	bool m_persistent;

	//for GUI Bubble
	TutorialItem m_ti;
	TutorialManager.TutorialUIID m_tuiID;
	TutorialBubble.BubbleType m_bubbleType;

	/// <summary>
	/// A value of 0 or less means there is no timer; Show converts between these two fields.
	/// </summary>
	float m_displayTime = -1f; //how long should the display last
	float m_closeTime = -1f; //time to close the display

	string m_layout;
	
	/// <summary>
	/// Inside combat (CombatMain created) this is the combat UI's tutorial container, otherwise the
	/// map's; world bubbles are parented to it and positioned in its space.
	/// </summary>
	RectTransform HostRT
	{
		get
		{
			if( SingletonMono<CombatMain>.Created )
				return SingletonMono<CombatUIController>.Instance.Tutorials;
			
			return SingletonMono<MapTutorial>.Instance.TutorialUIContainer;
		}
	}
	
	/// <summary>
	/// Starts uninitialized so LateUpdate does nothing until an Init call, and drops any
	/// IgnoreRaycast, which PostInit adds back only for a bubble with no text.
	/// </summary>
	public void Awake()
	{
		DebugUtils.Assert(m_text != null, "m_text");
		DebugUtils.Assert(m_closeButton != null, "m_closeButton");
		DebugUtils.Assert(m_bigCloseButton != null, "m_bigCloseButton");
		DebugUtils.Assert(m_container != null, "m_container");
		DebugUtils.Assert(m_line != null, "m_line");

		m_initialized = false;
		m_line.SetActive( false );
		m_closeButton.SetActive( true );
		m_bigCloseButton.SetActive( true );

		IgnoreRaycast ignoreRaycast = GetComponent<IgnoreRaycast>();
		if (ignoreRaycast != null)
		{
			Destroy(ignoreRaycast);
		}
	}

	/// <summary>
	/// The host's position is read again each LateUpdate while the host exists; this bubble type
	/// has no auto-close timer.
	/// </summary>
	public void InitHostedBubble(GameObject host, string msgText, string tutorialID)
	{
		m_bubbleType = TutorialBubble.BubbleType.Hosted;
		m_host = host;
		m_worldPos = host.transform.position;
		m_displayTime = -1f; //cannot be set
		m_closeTime = -1f; //cannot be set

		InitHelper(msgText, tutorialID );
	}
	
	public void InitWorldposBubble(Vector3 worldPos, string msgText, string tutorialID)
	{
		m_bubbleType = TutorialBubble.BubbleType.Worldpos;
		m_worldPos = worldPos;
		m_displayTime = -1f; //cannot be set
		m_closeTime = -1f; //cannot be set

		InitHelper(msgText, tutorialID );
	}
	
	/// <summary>
	/// A displayTime above 0 is the auto-close duration; it only starts counting when Show(true) is
	/// called.
	/// </summary>
	public void InitUnitBubble(CombatUnit hostUnit, string msgText, string tutorialID, float displayTime = -1f )
	{
		m_bubbleType = TutorialBubble.BubbleType.Unit;
		m_hostUnit = hostUnit;
		m_worldPos = hostUnit.transform.position;
		
		m_displayTime = displayTime; //can be set
		m_closeTime = -1f;

		InitHelper(msgText, tutorialID );
	}

	/// <summary>
	/// Reparents under HostRT only when the bubble is not already there.
	/// </summary>
	void InitHelper(string msgText, string tutorialID)
	{
		m_tutorialID = tutorialID;
		
		if (transform.parent != HostRT.transform)
		{
			transform.SetParent(HostRT.transform);
		}
		
		PostInit( msgText );
	}

	/// <summary>
	/// The parent is the UIID's own parent when it has one, else HostRT; the bubble text is the
	/// item's first parameter, so Params[0] must be a string.
	/// </summary>
	public void InitGUIBubble(TutorialItem ti, TutorialManager.TutorialUIID tuiID)
	{
		m_bubbleType = TutorialBubble.BubbleType.GUIBubble;
		m_tutorialID = ti.ID;
		
		transform.SetParent(tuiID.parent != null ? tuiID.parent : HostRT);
		
		m_ti = ti;
		m_tuiID = tuiID;
		m_displayTime = -1f; //cannot be set
		m_closeTime = -1f; //cannot be set

		PostInit( (string)m_ti.Params[0] );
	}

	/// <summary>
	/// Set only when the localized text is non-empty; Show skips all tweens while it is false.
	/// </summary>
	bool m_bubbleVisible = false;
	void PostInit( string msgText )
	{
		m_layout = UIShowHide.CurrentLayout; //cache off current layout - used on OnLayoutChangedDelegate
		
		if( m_text != null && !String.IsNullOrEmpty(msgText) )
		{
			m_text.text = LS.TryGet(msgText);
			if (!string.IsNullOrEmpty(m_text.text))
			{
				m_bubbleVisible = true;
			}
		}
		
		// A bubble without text keeps its object but shows nothing and no longer blocks clicks.
		if( m_bubbleVisible == false )
		{
			m_container.gameObject.SetActive( false );
			m_bigCloseButton.SetActive( false );
			gameObject.AddComponent<IgnoreRaycast>();
		}

		m_initialized = true;
	}
	
	void OnEnable()
	{
		UIShowHide.OnLayoutChangedDelegate += OnLayoutChanged;
	}
	
	/// <summary>
	/// Unsubscribes to match OnEnable and stops any container tween still running.
	/// </summary>
	void OnDisable()
	{
		UIShowHide.OnLayoutChangedDelegate -= OnLayoutChanged;

		if(m_container != null)
		{
			LeanTween.cancel(m_container.gameObject);
		}
	}
	
	/// <summary>
	/// A layout other than the one cached in PostInit cancels the tweens and applies the pending
	/// hide or destroy directly, as OnTweenComplete would have.
	/// </summary>
	void OnLayoutChanged(string layout)
	{
		if( !layout.Equals( m_layout ) )
		{
			LeanTween.cancel( m_container.gameObject );
			
			if( m_show == false )
			{
				gameObject.SetActive( false );
			}
			
			if( m_destroy == true )
			{
				Destroy(gameObject);
			}
		}
	}

	/// <summary>
	/// For GUI bubbles LateUpdate rewrites the pivot every frame for each listed edge, so the pivot
	/// given here only lasts for world-positioned bubbles.
	/// </summary>
	public void SetPivotAndPersistent(Vector2 pivot, bool persistent)
	{
		SetPersistent(persistent);
		RectTransform rtBubble = GetComponent<RectTransform>();
		rtBubble.pivot = pivot;
	}

	/// <summary>
	/// Persistent hides both close buttons and shows the line; passing false does not bring the
	/// buttons back.
	/// </summary>
	public void SetPersistent(bool persistent)
	{
		m_persistent = persistent;

		if (m_persistent)
		{
			m_closeButton.SetActive( false );
			m_bigCloseButton.SetActive( false );
			m_line.SetActive( true );
		}
	}

	protected void LateUpdate()
	{
		if ( m_initialized && Camera.main != null )
		{
			if( m_bubbleType == TutorialBubble.BubbleType.GUIBubble )
			{
				// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right; each edge
				// case moves along one side by tutorialOffset. Example: Top with offset 0.5 gives
				// the top edge's midpoint, and pivot (0.5, 0) sets the bubble's bottom-centre
				// there, so it sits above the element.
				Vector3[] corners = new Vector3[4];
				RectTransform rtParent = m_tuiID.uiTutorialID.gameObject.GetComponent<RectTransform>();
				RectTransform rtTut = transform.parent.GetComponent<RectTransform>();

				rtParent.GetWorldCorners( corners );

				RectTransform rtBubble = GetComponent<RectTransform>();
				Vector3 offsetPos = Vector3.zero;
				switch (m_tuiID.tutorialEdge)
				{
				case TutorialManager.TutorialEdge.Left:
					offsetPos = ((corners[1] - corners[0])*m_tuiID.tutorialOffset) + corners[0];
					// A pivot x of 1.1 places the bubble's right side slightly past the point,
					// leaving a small gap to the left of the element.
					rtBubble.pivot = new Vector2(1.1f, 0.5f);
					break;
				case TutorialManager.TutorialEdge.Top:
					offsetPos = ((corners[2] - corners[1])*m_tuiID.tutorialOffset ) + corners[1];
					rtBubble.pivot = new Vector2(0.5f, 0.0f);
					break;
				case TutorialManager.TutorialEdge.Right:
					offsetPos = ((corners[3] - corners[2])*m_tuiID.tutorialOffset ) + corners[2];
					rtBubble.pivot = new Vector2(-0.1f, 0.5f);
					break;
				case TutorialManager.TutorialEdge.Bottom:
					offsetPos = ((corners[0] - corners[3])*m_tuiID.tutorialOffset ) + corners[3];
					rtBubble.pivot = new Vector2(0.5f, 1.0f);
					break;
				case TutorialManager.TutorialEdge.ScreenOffset:
					offsetPos = GetScreenOffsetPos( rtBubble );
					break;
				case TutorialManager.TutorialEdge.MapEnemyLeft:
				case TutorialManager.TutorialEdge.MapEnemyRight:

					// These cases overwrite the screen offsets (0.3, 0.5) used by the fallback; a
					// pivot x of 1.4 or -0.5 pushes the bubble left or right of the point.
					m_tuiID.screenOffsetX = 0.3f;
					m_tuiID.screenOffsetY = 0.5f;
					rtBubble.pivot = new Vector2(m_tuiID.tutorialEdge == TutorialManager.TutorialEdge.MapEnemyLeft ? 1.4f : -0.5f, 0.8f);
					bool enemyFound = false;
					// Points at the convoy's current node only when that node's POI is an ambush,
					// pve, revenge or rival type; otherwise it falls back to the screen offset.
					if (SingletonMono<MapConvoy>.Created)
					{
						StatePOI poi = StatePointsOfInterest.Inst.FindByNode(StateConvoy.Inst.CurrentNode);
						if (poi != null)
						{
							if (poi.POIType == POIType.ambush    ||
							    poi.POIType == POIType.pve       ||
							    poi.POIType == POIType.revenge   ||
							    poi.POIType == POIType.rival)
							{
								enemyFound = true;
								MapNode node = SingletonMono<MapNodeManager>.Instance.FindNode(StateConvoy.Inst.CurrentNode);
								if (node != null)
								{
									offsetPos = Utilities.WorldToHUDPosition(rtTut, node.transform.position);
								}
							}
						}
					}
					if (!enemyFound)
					{
						offsetPos = GetScreenOffsetPos( rtBubble );
					}
					break;
				case TutorialManager.TutorialEdge.MapNodeLeft:
				case TutorialManager.TutorialEdge.MapNodeRight:

					m_tuiID.screenOffsetX = 0.3f;
					m_tuiID.screenOffsetY = 0.5f;
					rtBubble.pivot = new Vector2(m_tuiID.tutorialEdge == TutorialManager.TutorialEdge.MapNodeLeft ? 1.4f : -0.5f, 0.8f);
					// Uses the MapNode that holds the UI element; if MapConvoy is not created,
					// offsetPos stays zero.
					if (SingletonMono<MapConvoy>.Created)
					{
						MapNode mn = m_tuiID.uiTutorialID.transform.GetComponentInParent<MapNode>();
						if (mn != null)
						{
							offsetPos = Utilities.WorldToHUDPosition(rtTut, mn.transform.position);
						}
						else
						{
							offsetPos = GetScreenOffsetPos( rtBubble );
						}
					}
					break;
				}

				// The map cases already return positions in rtTut's space from WorldToHUDPosition,
				// so only edge and screen-offset results are converted by GetPos.
				if (m_tuiID.tutorialEdge != TutorialManager.TutorialEdge.MapEnemyLeft && 
				    m_tuiID.tutorialEdge != TutorialManager.TutorialEdge.MapEnemyRight && 
				    m_tuiID.tutorialEdge != TutorialManager.TutorialEdge.MapNodeLeft &&
				    m_tuiID.tutorialEdge != TutorialManager.TutorialEdge.MapNodeRight)
				{
					if( rtTut != null )
					{
						offsetPos = GetPos( offsetPos, rtTut );
					}
				}

				rtBubble.anchoredPosition = offsetPos;
				Utilities.KeepRTInsideParent(rtTut, rtBubble);
			}
			else
			{
				// A unit host wins over a GameObject host; with neither (Worldpos, or the host
				// gone) the last position is kept.
				if( m_hostUnit != null )
				{
					m_worldPos = m_hostUnit.transform.position;
				}
				else if( m_host != null )
				{
					m_worldPos = m_host.transform.position;
				}

				Vector3 screenPos = m_worldPos;
				RectTransform rtBubble = GetComponent<RectTransform>();

				rtBubble.anchoredPosition = Utilities.WorldToHUDPosition(HostRT, screenPos);
				Utilities.KeepRTInsideParent(HostRT, rtBubble);
			}

			// The timer runs only while m_closeTime is above 0, which Show(true) sets when a
			// positive display time is stored.
			if( m_closeTime > 0 && Time.time > m_closeTime )
			{
				CloseClicked();
			}
		}
	}

	/// <summary>
	/// Uses a centred pivot and treats the offsets as screen fractions, e.g. 1920x1080 with (0.3,
	/// 0.5) gives (576, 540, 0).
	/// </summary>
	Vector3 GetScreenOffsetPos( RectTransform rtBubble )
	{
		rtBubble.pivot = new Vector2(0.5f, 0.5f);
		return new Vector3(Screen.width*m_tuiID.screenOffsetX, Screen.height*m_tuiID.screenOffsetY, 0.0f);
	}
	
	/// <summary>
	/// Divides by the top-right world corner to get a fraction of the parent, then subtracts the
	/// parent's pivot and scales by its rect size. Example: x 960 over a corner at 1920 gives 0.5;
	/// minus pivot 0.5 gives 0; times width 800 gives 0, the centre.
	/// </summary>
	Vector3 GetPos( Vector3 pos, RectTransform rtParent )
	{
		Vector3[] corners = new Vector3[4];
		rtParent.GetWorldCorners( corners );
		
		pos.x = pos.x/corners[2].x;
		pos.y = pos.y/corners[2].y;
		
		pos.x = (pos.x - rtParent.pivot.x)*rtParent.rect.width; //(0,0.5,1) is pivot for (left, center, right)
		pos.y = (pos.y - rtParent.pivot.y)*rtParent.rect.height; //(0,0.5,1) is pivot for (bottom, center, top)
		
		return pos;
	}
	
	/// <summary>
	/// Plays the click sound and raises the completion event; the bubble is not hidden here.
	/// </summary>
	public void CloseClicked()
	{
		SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.Click, 0.5f);

		if( !m_persistent )
		{
			TutorialEvents.NotifyTutorialCompleted( m_tutorialID );
		}
	}
	
	/// <summary>
	/// Example: display time 5 and Show(true) at t=10 sets close at 15; Show(false) at t=12 stores
	/// 3 seconds left; Show(true) at t=20 then closes at 23.
	/// </summary>
	public void Show( bool show, bool hideImmediately = false )
	{
		m_show = show;

		if( show == true )
		{
			//show - restart closeTime counter
			m_closeTime = m_displayTime > 0 ? Time.time + m_displayTime : -1;
		}
		else
		{
			//hide - capture close time for a display show again
			m_displayTime = m_closeTime > 0 ? m_closeTime - Time.time : -1;
			m_closeTime = -1; //disable
		}

		// Skips the fade, so OnTweenComplete is not reached on this path.
		if ( show == false && hideImmediately == true )
		{
			gameObject.SetActive( false );
		}
		else if( m_bubbleVisible == true )
		{
			// Cancels running tweens so a show and a hide never overlap; ignoring time scale keeps
			// them moving when the game's time scale is 0.
			LeanTween.cancel(m_container.gameObject);
			
			if( show )
			{
				LeanTween.alpha( m_container.GetComponent<CanvasGroup>(), 1, 0.35f ).setFrom( 0 ).setIgnoreTimeScale( true );
				LeanTween.scale( m_container, Vector3.one, 0.50f ).setFrom(Vector3.one/2).setEase(LeanTweenType.easeSpring).setIgnoreTimeScale( true );
			}
			else
			{
				// Only the alpha tween carries OnTweenComplete, so the follow-up runs after 0.25 s
				// even though the scale tween lasts 0.5 s.
				LeanTween.alpha( m_container.GetComponent<CanvasGroup>(), 0, 0.25f ).setFrom( 1 ).setOnComplete( OnTweenComplete ).setIgnoreTimeScale( true );
				LeanTween.scale( m_container, Vector3.one/2, 0.50f ).setFrom(Vector3.one).setEase(LeanTweenType.easeSpring).setIgnoreTimeScale( true );
			}
		}
	}

	/// <summary>
	/// Marks the bubble for removal, then hides it; for a bubble with text the object is destroyed
	/// when the fade-out ends.
	/// </summary>
	public void Destroy()
	{
		m_destroy = true;
		Show( false );
	}
	
	public void OnTweenComplete()
	{
		if( m_destroy == true )
		{
			Destroy(gameObject);
		}
		else if( m_show == false )
		{
			gameObject.SetActive( false );
		}
	}
}
