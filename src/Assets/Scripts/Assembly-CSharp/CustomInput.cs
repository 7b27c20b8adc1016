/*
 * Samples mouse and touch input once per frame and filters it so that map code does not see a
 * left-button press that starts on UI. A press that starts elsewhere moves the state to Map until
 * release. The public queries report button down and up events only in the Idle or Map state, and
 * held buttons only in Map. While the controls overlay is showing, sampling stops and the previous
 * frame's values stay in place.
 */
using UnityEngine;

public class CustomInput:SingletonMono<CustomInput> {
	#region Nested Classes
	public enum InputState {
		Idle,
		GUIClick,
		GUIDrag,
		Map
	}
	#endregion
	#region Constants
	/// <summary>
	/// These indices follow Unity's mouse button numbering and index the per-frame flag arrays, so
	/// the queries accept only 0 to 2.
	/// </summary>
	private const int LeftButton = 0;
	private const int RightButton = 1;
	private const int MiddleButton = 2;
	private const int NumButtons = 3;
	#endregion
	#region Private Data
	private InputState				m_inputState;
	private bool[]					m_buttonDown = new bool[NumButtons];
	private bool[]					m_buttonUp = new bool[NumButtons];
	private Vector3					m_mousePosition;
	private Vector3					m_prevMousePosition;
	private int						m_touchCount;
	private Touch[]					m_touches;
	#endregion
	#region Properties
	public InputState IState {
		get { return m_inputState; }
	}
	public Vector3 MousePosition {
		get { return m_mousePosition; }
	}
	public Vector3 PrevMousePosition {
		get { return m_prevMousePosition; }
	}
	public int TouchCount {
		get { return m_touchCount;}
	}
	public Touch[] Touches {
		get { return m_touches; }
	}
	#endregion
	#region Unity Functions
	protected void Start() {
		// Initialize data
		for(int i = 0; i < NumButtons; i++) {
			m_buttonDown[i] = false;
			m_buttonUp[i] = false;
		}
	}
	
	protected void Update() {
		SetInputState();
	}
	#endregion
	#region Public Functions
	#endregion
	#region Private Functions
	protected void SetInputState() {
		if(SingletonMono<TweakableUI>.Created && SingletonMono<TweakableUI>.Instance.ShowControls) {
			return;
		}
		
		// Initialize data
		for(int i = 0; i < NumButtons; i++) {
			// Down and up flags last for one frame only.
			m_buttonDown[i] = false;
			m_buttonUp[i] = false;
		}
		m_prevMousePosition = m_mousePosition;
		m_mousePosition = Input.mousePosition;
        m_touches = Input.touches;

		switch(m_inputState) {
			case InputState.Idle:
				if(Input.GetMouseButtonDown(LeftButton)) {
					// Check UI intersection
					if(IsOverSystemObject()) {
						// For a UI click the down flag is still set, but the queries return false
						// in GUIClick. Its release then returns to Idle without setting an up
						// flag.
						m_inputState = InputState.GUIClick;
					} else {
						m_inputState = InputState.Map;
					}
					m_buttonDown[LeftButton] = true;
				}
				break;
			case InputState.GUIClick:
				if(Input.GetMouseButtonUp(LeftButton)) {
					m_inputState = InputState.Idle;
				}
				break;
			case InputState.GUIDrag:
				break;
			case InputState.Map:
					if(Input.GetMouseButtonUp(LeftButton)) {
					m_inputState = InputState.Idle;
					m_buttonUp[LeftButton] = true;
				}
				break;
            default:
                break;
		}
		
		// Middle and right buttons are recorded in every state.
		if(Input.GetMouseButtonDown(MiddleButton)) {
			m_buttonDown[MiddleButton] = true;
		}
		if(Input.GetMouseButtonUp(MiddleButton)) {
			m_buttonUp[MiddleButton] = true;
		}
		if(Input.GetMouseButtonDown(RightButton)) {
			m_buttonDown[RightButton] = true;
		}
		if(Input.GetMouseButtonUp(RightButton)) {
			m_buttonUp[RightButton] = true;
		}

		if(m_inputState == InputState.Map) {
			// Touches are counted only during a map interaction.
			m_touchCount = Input.touchCount;
		} else {
			m_touchCount = 0;
		}
	}

	private bool IsOverSystemObject() {
        if (Utilities.IsPointerOverUIObject()) {
            return true;
        }

        // On the map scene, any layout other than map or camp treats the whole screen as UI.
        if(SingletonMonoPersistent<GameApplication>.Instance.ActiveLevel == Scenes.Map && UIShowHide.CurrentLayout != "map" && UIShowHide.CurrentLayout != "camp") {
            return true;
        }
		return false;
	}
	#endregion
	#region Public Input Functions
	public bool GetMouseButtonDown(int button) {
		if(m_inputState == InputState.Map || m_inputState == InputState.Idle) {
			return m_buttonDown[button];
		}
		return false;
	}

	public bool GetMouseButtonUp(int button) {
		if(m_inputState == InputState.Map || m_inputState == InputState.Idle) {
			return m_buttonUp[button];
		}
		return false;
	}

	public bool GetMouseButton(int button) {
		if(m_inputState == InputState.Map) {
			if(button == LeftButton) {
				// Map state lasts only while the left button is held, so left reads as held
				// without asking Input.
				return true;
			} else if(button == MiddleButton) {
				return Input.GetMouseButton(MiddleButton);
			} else {
				return Input.GetMouseButton(RightButton);
			}
		}
		return false;
	}
	#endregion
}
