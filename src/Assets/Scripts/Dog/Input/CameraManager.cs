using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Game's camera manager. Handles all camera positioning and movement.
/// </summary>
public class CameraManager : SingletonMono<CameraManager>
{
    /// <summary>
    /// A handle to the actual camera being managed.
    /// </summary>
    [SerializeField]
    private Camera m_targetCamera;

    /// <summary>
    /// A property to access the camera being managed.
    /// </summary>
    public Camera TargetCamera
    {
        get { return m_targetCamera; }
    }

    private const float SINGLE_DRAG_SQR_THRESHOLD = 0.01f;
    /// <summary> /// Camera's current state. /// </summary>
    private enum State
    {
        stationary, /// < Camera is not moving. 
        startDrag,  /// < Camera will soon start dragging. 
        continueDrag,   /// < Camera will soon continue dragging. 
        holding,    /// < A touch/mouse button is down, but the camera isn't actually dragging. 
        dragging,   /// < User is dragging the camera. 
        sliding,    /// < Dragging is over, the camera is sliding and decelerating. 
        seeking,    /// < Camera is point a specific point in the world. 
        seekingZoom,
        initial     /// < Camera is positioned at souce. 
    };

    public enum ZoomMode
    {
        MinMax,     /// < Standard cut and paste from VE, zooms between min and max. 
        MinMaxPause,/// < Zooms between min and Pause roughly to strategic 
        Fixed,      /// < Camera zoom is fixed. Is defined by m_fixedZoom. 
        FixedPause, /// < Camera zoom is fixed, but when paused zooms up to Pause. 
    };

    /// <summary>
    /// The properties of the zoom's min/max in map mode.
    /// </summary>
    [Header("Map size")]
    [SerializeField]
    private float m_mapWidth = 280.0f;

    /// A property to access the map's width.
    public float MapWidth { get { return m_mapWidth; } }

    [SerializeField]
    private float m_mapHeight = 280.0f;

    /// A property to access the map's height.
    public float MapHeight { get { return m_mapHeight; } }

    [SerializeField]
    private float m_padHoriz = 5.0f;
    [SerializeField]
    private float m_padVertTop = 5.0f;
    [SerializeField]
    private float m_padVertBottom = 5.0f;

    /// <summary>
    /// The speed at which the camera bounces back to the border of its allowable
    /// area when dragged past.
    /// </summary>
    [Header("Rebounce")]
    [SerializeField]
    private float m_zoomRebounceSpeed = 5.0f;

    [SerializeField]
    private float m_reboundZoomMin = 10.0f;

    [SerializeField]
    private float m_reboundZoomMax = 10.0f;

    [SerializeField]
    private float m_reboundHoriz = 15.0f;

    [SerializeField]
    private float m_reboundVert = 10.0f;

    [Header("Speeds")]
    [SerializeField]
    private float m_slideResistance = 4.0f;
    [SerializeField]
    private float m_seekingSpeed = 2.0f;
    [SerializeField]
    private float m_seekZoomSpeed = 5.0f;

    /// <summary>
    /// The start coordinates of the map.
    /// </summary>
    public float MapStartX { get { return 0; } }
    public float MapStartZ { get { return 0; } }

    [SerializeField]
    private float m_fixedZoom = 130.0f;

    [SerializeField]
    private float m_minZoom = 50.0f;

    [SerializeField]
    private float m_maxZoom = 180.0f;

    [SerializeField]
    private float m_strategicZoom = 200.0f;

    [SerializeField]
    private float m_strategicZoomZ = -30.0f;

    public float FixedZoom { get { return m_fixedZoom; } }
    public float MinZoom { get { return m_minZoom; } }
    public float MaxZoom { get { return m_maxZoom; } }
    public float StrategicZoom { get { return m_strategicZoom; } }

    [Header("Zoom")]
    [SerializeField]
    private ZoomMode m_zoomMode;

    [SerializeField]
    private AnimationCurve m_curveDown;

    [SerializeField]
    private AnimationCurve m_zoomCurve;

    [Header("Debug")]
    [SerializeField]
    private float m_zoom;
    public float Zoom
    {
        get { return m_zoom; }
    }

    /// <summary>
    /// Define the area of the screen that can be dragged significantly.
    /// </summary>
    private Rect m_touchArea;

    private State m_state;

    /// <summary>
    /// The transform that handles the world action of the camera.
    /// </summary>
    private Transform m_cameraTransform;

    /// <summary>
    /// The point in the world where the initial touch started.
    /// </summary>
    private Vector3 m_startWorldPos;

    /// <summary>
    /// How long a particular touch has been held down.
    /// </summary>
    private float m_startGap;
    private float m_startZoom;
    private float m_touchedAt;
    private int m_lastTouchCount;

    // When in combat, we want to be able to drag the camera using one finger.
    // HACK ALERT. Since you've just specified that we need to be able to drag the
    // camera using one finger, we get awkward situations where the camera can interfere with the
    // user trying to select and drag vehicles around the battlefield.
    // 
    // To prevent this, we will limit the third touch affordance of CameraManager to only ever track one finger.
    // So first touch and second touch are normal, third touch only tracks one finger.
    private bool m_singleNonMapDrag;
    private int m_singleDragFingerId;

    private float m_clampTime = float.MinValue;

    private Vector3 m_avgSpeed;
    private Vector3 m_seekTargetPos;
    private float m_seekTargetZoom;
    private Vector2 m_seekCenter;
    private Vector2 m_fixedSecondTouch;

    /// <summary>
    /// Whether camera has been set correctly via Init().
    /// </summary>
    private bool m_initialized = false;

    private float m_fogDistanceMultiplier = 1.0f;
    private Vignette m_vignette;
    private ColorVignette m_colorVignette;

    private bool m_touchDown;

    // Scrolling boundaries
    private float m_minX;
    private float m_maxX;
    private float m_minZ;
    private float m_maxZ;

    // Current camera and fog parameters
    CombatMapParameters.CameraParameters m_cameraParameters;
    CombatMapParameters.FogParameters m_fogParameters;

    // Combat mode
    bool m_combatMode = false;
    Vector3 m_combatLastGoodCameraPos;
    bool m_returnMode;
    float m_returnStartTime;
    Vector3 m_clampedInitialPos;

    public CombatMapParameters.CameraParameters CameraParameters 
    { 
        get { return m_cameraParameters; }
        set { m_cameraParameters = value; }
    }
    public CombatMapParameters.FogParameters FogParameters
    {
        get { return m_fogParameters; }
        set { m_fogParameters = value; }
    }

    protected override void Awake()
    {
        if(!GameApplication.Created)
        {
            return;
        }
        
        base.Awake();
        
        FindCamera();

        m_state = State.initial;

        DebugUtils.Assert(DebugUtils.FloatAlmostEqual(transform.position.x, m_mapWidth / 2.0f, 0.1f), "CameraManager position incorrect");
        DebugUtils.Assert(DebugUtils.FloatAlmostEqual(transform.position.y, 0.0f, 0.1f), "CameraManager position incorrect");
        DebugUtils.Assert(DebugUtils.FloatAlmostEqual(transform.position.z, m_mapHeight / 2.0f, 0.1f), "CameraManager position incorrect");

        m_vignette = m_targetCamera.gameObject.GetComponent<Vignette>();
        if (m_vignette != null)
        {
            m_vignette.VignettePower = 0;            
            m_vignette.enabled = false;
        }
        m_colorVignette = m_targetCamera.gameObject.GetComponent<ColorVignette>();
        if (m_colorVignette != null)
        {
            m_colorVignette.VignettePower = 0;
            m_colorVignette.enabled = false;
        }

        m_combatMode = SingletonMonoPersistent<GameApplication>.Instance.ActiveLevel == Scenes.Combat ? true : false;
        if (SingletonMonoPersistent<GameApplication>.Instance.IsiPadPro)
        {
            if(m_combatMode)
            {
                m_minZoom *= ConfigConsts.Inst.IPadProCombatZoomFactor;
            }
            else
            {
                m_maxZoom *= ConfigConsts.Inst.IPadProMapZoomFactor;
                m_minZoom *= ConfigConsts.Inst.IPadProMapZoomFactor;
                m_fixedZoom = m_maxZoom;
            }
        }

        if(m_combatMode)
        {
            m_fixedZoom = SingletonMonoPersistent<GameApplication>.Instance.DefaultCombatZoom;
            m_maxZoom = Mathf.Max(m_maxZoom, m_fixedZoom + 1);
        }
    }

    protected void OnEnable()
    {
        if (!GameApplication.Created)
        {
            return;
        }
        if (SingletonMonoPersistent<GameApplication>.Instance.ActiveLevel == Scenes.Combat)
        {
            UICombatEvents.OnShowTutorialDone += OnShowTutorialDone;
        }
       else
       {
            UIMapEvents.OnShowTutorialDone += OnShowTutorialDone;
       }
    }

    protected void OnDisable()
    {
        if (!GameApplication.Created)
        {
            return;
        }
        if (SingletonMonoPersistent<GameApplication>.Instance.ActiveLevel == Scenes.Combat)
        {
            UICombatEvents.OnShowTutorialDone -= OnShowTutorialDone;
        }
        else
        {
            UIMapEvents.OnShowTutorialDone -= OnShowTutorialDone;
        }
    }

    /// <summary>
    /// Allows high-level camera class to control to when Update() actually starts moving the camera.
    /// </summary>
    protected void OnShowTutorialDone()
    {
        m_initialized = true;
    }

    /// <summary>
    /// Finds the camera.
    /// </summary>
    protected void FindCamera()
    {
        if ( m_targetCamera == null )
        {
            m_targetCamera = transform.GetComponent<Camera>();
        }

        if ( m_targetCamera == null )
        {
            m_targetCamera = Camera.main;
        }
    }

    /// <summary>
    /// Initialise the camera to look at a specific position.
    /// </summary>
    /// <param name="initialPosition">Initial looking position.</param>
    public void Init(Vector3 initialPosition)
    {
        m_cameraTransform = m_targetCamera.transform;
        m_touchArea = new Rect( 0.0f, 0.0f, Screen.width, Screen.height );

        if( m_zoomMode == ZoomMode.Fixed || m_zoomMode == ZoomMode.FixedPause || m_zoomMode == ZoomMode.MinMaxPause )
        {
            // Initial cutscene 
            if(m_combatMode)
            {
                m_zoom = m_fixedZoom;
                CalculateCameraBounds();
                ZoomTo(m_zoom, true);
                TranslateCamera(Vector3.zero);
                PointCameraImmediatelyAt(initialPosition, m_fixedZoom);
                ClampToRebound(0, 0); 

                // Point to start-of-journey overview position and zoom
                StoreCameraPosition();
                initialPosition = new Vector3(m_mapWidth / 2, 0, m_strategicZoomZ);
                m_zoom = m_strategicZoom;
            }
            else
            {
                m_zoom = m_fixedZoom;
                initialPosition.y = m_fixedZoom;
            }
        }
        else
        {
            // This has to be done first, so that we have a height to zoom into.
            PointCameraImmediatelyAt( initialPosition, (m_minZoom + m_maxZoom) / 2.0f );

            // In case we are point at some point that isn't the middle of the screen, this will convert it into
            // a world planar distance that we can use get a height from the zoom function.
            Vector3 distanceToPlane = MathUtils.ScreenToGroundPlane( m_targetCamera, new Vector2( Screen.width / 2.0f, Screen.height / 2.0f ) );
            // Record zoom
            m_zoom = Vector3.Distance( m_cameraTransform.position, distanceToPlane );
        }
        
        CalculateCameraBounds();
        ZoomTo( m_zoom, true ); // Set the correct zoom (probably already done, but just to make sure).
        TranslateCamera( Vector3.zero );
        PointCameraImmediatelyAt( initialPosition, initialPosition.y ); // Point it at the correct location, but we don't actually want to see the zoom or translate in action so that's set to be immediate.
        ClampToRebound( 0, 0 ); // Clamp it within the correct area.

        m_clampedInitialPos = m_targetCamera.transform.position;

               
        if(m_cameraParameters != null)
        {
            RenderSettings.ambientLight = m_cameraParameters.ambientLight;
        }
        if(m_combatMode)
        {
            RenderSettings.fogColor = m_fogParameters.color;
            RenderSettings.fog = m_fogParameters.enabled;
        }

        m_touchDown = false;

        m_state = State.stationary;
    }

    protected void Update()
    {
        //to separate logic between user and automatic movement.

        if (m_state == State.initial || !m_initialized )
        {
            return;
        }

        // Ignore camera manipulation when popup is active. Trying to turn off scroll when we don't need it
        if (UIMap.Created && UIMap.Instance.HackIsShowingPopUp)
        {
            return;
        }

        // Don't drag the camera if you're touching and dragging UI elements e.g. the green chevron
        if( (!CombatInput.Created || !CombatInput.Instance.DraggingVehicle) 
        && (!MapInput.Created || !MapInput.Instance.DraggingConvoy)
        && (!MapInput.Created || UIShowHide.CurrentLayout == "map")
        && (TweakableUI.Created && !TweakableUI.Instance.ShowControls))
        {
            // Check we don't have any touches stuck in the touch input system on the transition from 1 -> 0 and stop dragging state
            if ((SingletonMono<CustomInput>.Instance.TouchCount == 0) &&
                 (!SingletonMono<CustomInput>.Instance.GetMouseButton(0) ||
                   SingletonMono<CustomInput>.Instance.GetMouseButtonUp(0)))
            {
                m_touchDown = false;
            }      
            if(!m_touchDown)
            { 
                UpdateMouseAndTouch();
            }
        }
        else if (SingletonMono<CustomInput>.Instance.TouchCount > 0 || SingletonMono<CustomInput>.Instance.GetMouseButton(0))
        {
            m_touchDown = true;
        }
        //interpolating fog vars based on zoom
        if(m_combatMode && m_fogParameters != null)
        {
            float zoomLevel = m_targetCamera.transform.position.y;
            RenderSettings.fogStartDistance = (zoomLevel+m_fogParameters.startOffset)*m_fogDistanceMultiplier;
            RenderSettings.fogEndDistance = (zoomLevel+m_fogParameters.endOffset)*m_fogDistanceMultiplier;
        }
    }

   

    /// <summary>
    /// Main dispatch function to translate and zoom camera, as per mouse and touch parameters. Uses CustomMouse abstraction so this
    /// can be
    /// </summary>
    protected void UpdateMouseAndTouch()
    {
        Vector2 touchTarget = Vector2.zero;

        bool touchesEnded = true;

        if (CanUseTouch() && !m_returnMode)
        {
            touchTarget = TargetTouchPos();

            if (m_lastTouchCount > 0)
            {
                // Received touch with at least 1
                touchesEnded = false;
            }
        }

        if (touchesEnded)
        {
            if (m_state == State.holding)
            {
                if (m_touchedAt > 0)
                {
                    Touched(Time.unscaledTime - m_touchedAt);
                }
                m_state = State.stationary;
            }
            else if (m_state == State.dragging)
            {
                if (CanMove())
                {
                    m_state = State.sliding;
                }
                else
                {
                    DragDone(m_startWorldPos, WorldPos(touchTarget));
                    m_state = State.stationary;
                }
            }

            m_touchedAt = 0;
            m_singleNonMapDrag = false;
        }



        if (m_state == State.startDrag || m_state == State.continueDrag)
        {
            m_touchedAt = Time.unscaledTime;
            m_startWorldPos = WorldPos(touchTarget);
            m_avgSpeed = Vector3.zero;
           
            m_state = (m_state == State.continueDrag || m_lastTouchCount > 1) ? State.dragging : State.holding;
            m_singleNonMapDrag = false;
            if (m_lastTouchCount == 1)
            {
                TouchStarts(m_startWorldPos);
            }
        }
        else if (m_state == State.dragging || m_state == State.holding)
        {
            Vector3 newWorldPos = WorldPos(touchTarget);

            Vector3 diff = m_startWorldPos - newWorldPos;
            diff.y = 0.0f;

            if (diff.sqrMagnitude > 0.001f)
            {
                if(!CombatInput.Created || !CombatInput.Instance.PreDragging)
                {
                    if (m_singleNonMapDrag)
                    {
                        // HACK ALERT. This is a copy and paste of the true dragging version.
                        // Difference is that we only kick true dragging in once the user has passed a certain threshold.
                        // This means the user can do a tiny camera move while maintaining the option to longclick for touch move
                        // from the fort.
                        if (m_state == State.dragging || diff.sqrMagnitude > SINGLE_DRAG_SQR_THRESHOLD)
                        {
                            m_state = State.dragging;
                            DragTo(m_startWorldPos, newWorldPos);
                        }
                    }
                    else
                    {
                        if (CanMove())
                        {
                            m_state = State.dragging;
                            TranslateCamera(diff);
                        }
                    }
                }
            }

            if (m_state == State.dragging)
            {
                m_avgSpeed = (m_avgSpeed * 2 + diff) / 3.0f;
            }
        }
        else if (m_state == State.sliding)
        {
            m_avgSpeed = Vector3.Slerp(m_avgSpeed, Vector3.zero, Time.unscaledDeltaTime * m_slideResistance);

            if (m_avgSpeed.sqrMagnitude < 0.001f)
            {
                m_state = State.stationary;
            }
            else if (WillItClamp(m_cameraTransform.position))
            {
                m_state = State.stationary;
            }
            else
            {
                TranslateCamera(m_avgSpeed);
            }
        }
        else if (m_state == State.seeking || m_state == State.seekingZoom)
        {
            if (m_seekTargetZoom > m_zoom)
            {
                ZoomTo(m_zoom + (m_seekTargetZoom - m_zoom) * m_seekZoomSpeed * Time.unscaledDeltaTime);
            }
            else if (m_seekTargetZoom < m_zoom)
            {
                ZoomTo(m_zoom - (m_zoom - m_seekTargetZoom) * m_seekZoomSpeed * Time.unscaledDeltaTime);
            }

            if (m_state == State.seeking)
            {
                Vector3 currentPos = WorldPos(m_seekCenter);

                Vector3 diff = m_seekTargetPos - currentPos;
                diff.y = 0;

                if (diff.sqrMagnitude > 3.0f)
                {
                    diff *= Time.unscaledDeltaTime * m_seekingSpeed;
                    TranslateCamera(diff);
                }
                else if (Mathf.Abs(m_seekTargetZoom - m_zoom) < 0.5f)
                {
                    m_state = State.stationary;
                }
            }
            else
            {
                if (Mathf.Abs(m_seekTargetZoom - m_zoom) < 0.5f)
                {
                    m_state = State.stationary;
                }
            }
        }

        // Along with everything else, pulls the camera back into bounds.
        float proximity = Mathf.Clamp01(1.0f - GetCurveDown(2.0f * (Time.unscaledTime - m_clampTime)));
        ClampToRebound(Mathf.Lerp(m_reboundHoriz, 0, proximity), Mathf.Lerp(m_reboundVert, 0, proximity));

        
    }

    /// <summary>
    /// Forcefully clamps the camera within certain bounds, with some rebound. This is a jerky as set, so make sure it's a big bounce.
    /// </summary>
    /// <param name="horiz"></param>
    /// <param name="vert"></param>
    public void ClampToRebound(float horiz, float vert)
    {
        m_cameraTransform.position = ClampToBounds(m_cameraTransform.position, horiz, vert);
    }

    /// <summary>
    /// Helper function to check if a distance will move it clear outside the map area.
    /// </summary>
    /// <param name="distance"></param>
    /// <returns></returns>
    protected bool TranslateCamera(Vector3 distance)
    {
        bool clamped = false;
        m_cameraTransform.position = ClampToBounds(m_cameraTransform.position + distance, out clamped);

        return clamped;
    }

    public bool WillItClamp(Vector3 pos)
    {
        Vector3 clampPos = ClampToBounds(pos, 0, 0);

        return pos != clampPos;
    }

    /// <summary>
    /// Puts a vector back in the boundaries.
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    protected Vector3 ClampToBounds(Vector3 pos)
    {
        bool clamped = false;

        m_clampTime = Time.unscaledTime;
        return ClampToBounds(pos, m_reboundHoriz, m_reboundVert, out clamped);
    }

    protected Vector3 ClampToBounds(Vector3 pos, out bool clamped)
    {
        m_clampTime = Time.unscaledTime;
        return ClampToBounds(pos, m_reboundHoriz, m_reboundVert, out clamped);
    }

    protected Vector3 ClampToBounds(Vector3 pos, float reboundHoriz, float reboundVert)
    {
        bool clamped = false;

        return ClampToBounds(pos, reboundHoriz, reboundVert, out clamped);
    }

    protected Vector3 ClampToBounds(Vector3 pos, float reboundHoriz, float reboundVert, out bool clamped)
    {
        clamped = false;

        float minX = m_minX - reboundHoriz;
        float maxX = m_maxX + reboundHoriz;
        float minZ = m_minZ - reboundVert;
        float maxZ = m_maxZ + reboundVert;
        if (m_returnMode)
        {
            float lerp = (Time.unscaledTime - m_returnStartTime) * 1.5f; // total of 2/3 of a second
            lerp = m_zoomCurve.Evaluate(lerp);
            bool done = lerp >= 1.0f;
            lerp = Mathf.Clamp01(lerp);

            pos = Vector3.Lerp(m_clampedInitialPos, m_combatLastGoodCameraPos, lerp);
            Vector3 distanceToPlane = MathUtils.ScreenToGroundPlane(m_targetCamera, new Vector2(Screen.width / 2.0f, Screen.height / 2.0f));
            m_zoom = Vector3.Distance(m_cameraTransform.position, distanceToPlane);

            // return fog
            m_fogDistanceMultiplier = Mathf.Lerp( 1, 3, lerp );
            if(done)
            {
                m_returnMode = false;
                m_state = State.stationary;

                // recalculate bounds after return to scroll position
                CalculateCameraBounds();
            }
        }
        else
        {
            if (pos.x < minX || pos.x > maxX)
            {
                clamped = true;
            }
            if (pos.z < minZ || pos.z > maxZ)
            {
                clamped = true;
            }

            pos = new Vector3(Mathf.Clamp(pos.x, minX, maxX), pos.y, Mathf.Clamp(pos.z, minZ, maxZ));

            m_returnMode = false;
        }

        return pos;
    }

    protected void ZoomTo(float newZoom, bool noOver = false )
    {
        switch (m_zoomMode)
        {
            case ZoomMode.MinMax:
                if (noOver)
                {
                    newZoom = Mathf.Clamp( newZoom, m_minZoom, m_maxZoom );
                }
                else
                {
                    newZoom = Mathf.Clamp(newZoom, m_minZoom - m_reboundZoomMin, m_maxZoom + m_reboundZoomMax);
                }
                break;

            case ZoomMode.MinMaxPause:
                float maxZoom = (m_combatMode && ((Utilities.Paused || CombatMain.Instance.State == CombatMain.CombatState.Starting))) ? m_strategicZoom + m_reboundZoomMax / 2.0f : m_maxZoom + m_reboundZoomMax; // in combat return to strategic zoom on pause
                newZoom = Mathf.Clamp(newZoom, m_minZoom - m_reboundZoomMin, maxZoom);
                break;

            case ZoomMode.Fixed:
                newZoom = m_fixedZoom;
                break;

            case ZoomMode.FixedPause:
                float pauseMax = m_combatMode ? m_strategicZoom + m_reboundZoomMax / 2.0f : m_maxZoom + m_reboundZoomMax;
                newZoom = Mathf.Clamp(newZoom, m_minZoom - m_reboundZoomMin, pauseMax);
                break;
        }

        m_cameraTransform.Translate((m_zoom - newZoom) * Vector3.forward); // Always faces forward

        m_zoom = newZoom;

        CalculateCameraBounds();

    }

    /// <summary>
    /// Gets the position of the first touch (if in the touch area), or the second fixed touch (if outside the touch area).
    /// And updates the status code appropriately.
    /// </summary>
    /// <returns></returns>
    protected Vector2 TargetTouchPos()
    {
        // The screen position of the targeted touch.
        Vector2 touchTarget;
        float gap;
        int count;
        bool forced = false;

        count = Touches(out touchTarget, out gap);

        switch (count)
        {
            // Touch ended.
            case 0:
                break;

            case 1:
                if (m_lastTouchCount > 1)
                {
                    m_state = State.continueDrag;
                }
                else
				{
 					if( m_state != State.dragging && m_state != State.holding && m_touchArea.Contains( touchTarget ) )
 					{ 
	                    m_state = State.startDrag;
					}
                }
                break;

            default:
                m_touchedAt = 0.0f;
                bool initializeTouch = false;

                if (m_lastTouchCount < 2)
                {
                    initializeTouch = CanMove();
                }
                else if (m_state == State.dragging || m_state == State.holding)
                {
                    m_state = State.dragging;

                    if( CanMove() && ( m_zoomMode != ZoomMode.FixedPause || ( m_combatMode && Utilities.Paused ) ) ) // don't do zoom reaction when unpaused combat mode
                    {
                        ZoomTo(m_startGap / gap * m_startZoom);
                        forced = true;
                    }
                }
                else
                {
                    initializeTouch = true;
                }

                if (initializeTouch && m_touchArea.Contains(touchTarget))
                {
                    m_state = (m_lastTouchCount > 0) ? State.continueDrag : State.startDrag;
                    m_startZoom = m_zoom;
                    m_startGap = gap;
                }
                break;
        }

        // Pushes the camera back into view if it's not already in view.
        if (!forced)
        {
            float appropriateMinZoom = m_minZoom;
            float appropriateMaxZoom = m_maxZoom;

            switch (m_zoomMode)
            {
                case ZoomMode.MinMax:
                    break;
                case ZoomMode.MinMaxPause:
                    if(m_combatMode && Utilities.Paused)
                    {
                        appropriateMaxZoom = m_strategicZoom;
                    }
                    break;
                case ZoomMode.Fixed:
                    appropriateMinZoom = appropriateMaxZoom = m_fixedZoom;
                    break;
                case ZoomMode.FixedPause:
                    if (!m_combatMode || !Utilities.Paused)
                    {
                        appropriateMinZoom = appropriateMaxZoom = m_fixedZoom;
                    }
                    if (m_combatMode && Utilities.Paused)
                    {
                        appropriateMaxZoom = m_strategicZoom;
                    }
                    break;
            }

            if (m_zoom + 0.001f < appropriateMinZoom)
            {
                ZoomTo(Mathf.Lerp(m_zoom, appropriateMinZoom, Time.unscaledDeltaTime * m_zoomRebounceSpeed));
            }
            else if (m_zoom - 0.001f > appropriateMaxZoom)
            {
                ZoomTo(Mathf.Lerp(m_zoom, appropriateMaxZoom, Time.unscaledDeltaTime * m_zoomRebounceSpeed));
            }
        }

        // I think this could have been done with an out param, but the above switch case is clearer.
        m_lastTouchCount = count;

        return touchTarget;
    }

    /// <summary>
    /// Goes through the touches, finds the target touch position and the target gap, and then
    /// returns the touch count.
    /// </summary>
    /// <returns>The number of touches.</returns>
    protected int Touches(out Vector2 touchPos, out float gap, bool forced = false)
    {
        int touchCount = 0;
        gap = 0.0f;

        Vector2 screenPos = Vector2.zero;

        // This is a good old-fashioned paranoid initialiasation to make
        // sure that we only use touches that "exist".
        // Whilst all touches in CustomMouse.Touches will exist, some of them should be 
        // ignored for their Phase state, so we use this to make sure we don't keep track
        // of them incorrectly.
        bool release = !forced && m_state != State.dragging && m_state != State.holding; // if dragging, don't allow camera to react to touches ended (or cancelled,

        if (SingletonMono<CustomInput>.Instance.TouchCount > 0 || SingletonMono<CustomInput>.Instance.GetMouseButton(0))
        {
            foreach (Touch t in SingletonMono<CustomInput>.Instance.Touches)
            {
                if (m_singleNonMapDrag && t.fingerId != m_singleDragFingerId)
                {
                    continue;
                }

                if (!forced && (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled))
                {
                    continue;
                }

                if (release && t.phase != TouchPhase.Began)
                {
                    continue;
                }

                if (touchCount == 1)
                {
                    gap = (screenPos - t.position).magnitude;
                    screenPos = 0.5f * (t.position + screenPos);
                }
                else if (touchCount == 0)
                {
                    screenPos = t.position;
                    m_singleDragFingerId = t.fingerId;
                }

                ++touchCount;
            }
        }

        touchPos = screenPos;

        return touchCount;
    }

    public void MoveToView( Vector3 pos, float percentage = 0.7f )
    {
        MoveToView( pos, percentage, false );
    }

    /// <summary>
    /// Point the camera towards a point in the world, but not as far as the center of the screen.
    /// It will always point towards the position required to get "into view".
    /// </summary>
    /// <param name="pos">The position in the world to move towards.</param>
    /// <param name="percentage">The percentage of the screen height to navigate past. (0.5f is half).</param>
    public void MoveToView( Vector3 pos, float percentage, bool immediately )
    {
        Vector3 center = WorldPos( new Vector2( Screen.width / 2.0f, Screen.height / 2.0f ) );

        Vector3 leftDist = WorldPos( new Vector2( 0, Screen.height / 2.0f ) );
        Vector3 botDist = WorldPos( new Vector2( Screen.width / 2.0f, 0 ) );

        float maxGap = Mathf.Min( (center - leftDist).magnitude, (center - botDist).magnitude );

        Vector3 diff = pos - center;

        float gap = diff.magnitude - maxGap * percentage;

        if( gap > 0 )
        {
            Vector3 possiblePos = center + gap * diff.normalized; 

            if( immediately )
            {
                PointCameraImmediatelyAt( possiblePos );
            }
            else
            {
                PointCameraAt( possiblePos );
            }
        }
    }

    public bool MoveTowards(Vector3 pos, float speed)
    {       
        Vector3 cenPos = GetCurrentPos();
        Vector3 distVec = pos - cenPos;
        return TranslateCamera(distVec.normalized * speed);        
    }

    public Vector3 GetCurrentPos()
    {
        return WorldPos(new Vector2(Screen.width / 2.0f, Screen.height / 2.0f));
    }

    public float PositionNearEdge( Vector3 pos, float percentage )
    {
        Vector3 p = m_targetCamera.WorldToViewportPoint( pos );

        if( p.x < percentage )
        {
            return percentage / p.x;
        }
        else if( p.x > 1 - percentage )
        {
            return percentage / (1 - p.x);
        }
        else if( p.y < percentage )
        {
            return percentage / p.y;
        }
        else if( p.y > 1 - percentage )
        {
            return percentage / (1 - p.y);
        }

        return -1;
    }

    protected virtual bool CanMove()
    {
        return true;
    }

    protected virtual bool CanUseTouch()
    {
        return true;
    }

    protected virtual void TouchStarts(Vector3 startPos)
    { }

    protected virtual void Touched(float touchLength)
    { }

    protected virtual void DragTo(Vector3 startPos, Vector3 currentPos)
    { }
    
    protected virtual void DragDone(Vector3 startPos, Vector3 endPos)
    { }

    /// <summary>
    /// Tell the camera to seek a certain position in the world and a target zoom, both specified.
    /// If a parameter is not specified (or is zero) the behaviour will remain as it currently is.
    /// </summary>
    /// <param name="worldPos"></param>
    public void PointCameraAt(Vector3 worldPos, float targetZoom = 0)
    {
        PointCameraAt(worldPos, new Vector2(0.5f, 0.5f), targetZoom);
    }

    public void PointCameraAt(Vector3 worldPos, Vector2 viewPortPos, float targetZoom = 0)
    {

        worldPos.y = 0.0f;

        m_seekTargetPos = worldPos;

        m_state = State.seeking;

        m_seekTargetZoom = (targetZoom > 0) ? targetZoom : m_zoom;

        m_seekCenter = new Vector2(Screen.width * viewPortPos.x, Screen.height * viewPortPos.y);
    }

    /// <summary>
    /// Conatlrols zoom state machine animating the zoom to our preview position.
    /// </summary>
    /// <param name="targetZoom"></param>
    public void SeekZoom(float targetZoom)
    {
        m_state = State.seekingZoom;

        m_seekTargetZoom = (targetZoom > 0) ? targetZoom : m_zoom;
    }

    public void PointCameraImmediatelyAt(Vector3 worldPos, float newZoom = 0)
    {
        worldPos.y = 0.0f;

        m_cameraTransform.position = Vector3.zero; // Reset the camera to (0, 0, 0)
        if (newZoom == 0)
        {
            newZoom = m_zoom;
        }

        m_zoom = 0;
        ZoomTo(newZoom, true);
        // Translate it somewhere, this is different from camera.transform.localPosition = something, because this is world space translate,
        // so it follows the angle of the camera (i.e. forwards in 3D screen space.
        m_cameraTransform.Translate(worldPos, Space.World);
    }

    protected void Stop()
    {
        m_state = State.stationary;
    }

    protected bool Seeking()
    {
        return m_state == State.seeking;
    }

    /// <summary>
    /// Returns doing of curve given a time where 1 is a second.
    /// </summary>
    /// <param name="x"></param>
    /// <returns></returns>
    protected float GetCurveDown(float x)
    {
        return Mathf.Clamp01( m_curveDown.Evaluate( x ) );
    }

    protected float GetZoomSnapCurve(float x)
    {
        return 0;
    }

    public void SetVignettingAmount(float amount)
    {
        DebugUtils.Assert( m_vignette != null, "no Vignette script" );
        if (amount <= SINGLE_DRAG_SQR_THRESHOLD)
        {
            m_vignette.enabled = false;
            return;
        }
        m_vignette.enabled = true;
        m_vignette.VignettePower = amount;
    }
    public float GetVignettingAmount()
    {
        DebugUtils.Assert( m_vignette != null, "no Vignette script" );
        return m_vignette.VignettePower;
    }

    public void SetColorVignettingAmount(float amount)
    {
        DebugUtils.Assert( m_colorVignette != null, "no ColorVignette script" );
        if (amount <= SINGLE_DRAG_SQR_THRESHOLD)
        {
            m_colorVignette.enabled = false;
            return;
        }
        m_colorVignette.enabled = true;
        m_colorVignette.VignettePower = amount;
    }

    private void CalculateCameraBounds()
    {
        // First back up things, as this function calculate things in the actual camera position.
        Vector3 backUp = m_targetCamera.transform.position;

        // Adjust so that we can work out the right, left, top or bottom positions.
        Transform cameraTransform = m_targetCamera.transform;

        float halfMapWidth = m_mapWidth / 2;
        Vector3 backupPos;
        // back into camera
        backupPos = m_targetCamera.transform.position;
        cameraTransform.position = new Vector3( halfMapWidth, backupPos.y, m_mapHeight / 4 );

        // Get how much the world right and left distances are from the true center at this distance.
        Vector3 worldLeftDist = WorldPos( new Vector2( 0, Screen.height - 1 ) );
        Vector3 worldRightDist = WorldPos( new Vector2( Screen.width - 1, Screen.height - 1 ) );

        m_minX = (m_mapWidth) / 2.0f - ((m_mapWidth) - (worldRightDist.x - worldLeftDist.x)) / 2.0f + m_reboundHoriz + m_padHoriz;
        m_maxX = (m_mapWidth) / 2.0f + ((m_mapWidth) - (worldRightDist.x - worldLeftDist.x)) / 2.0f - m_reboundHoriz - m_padHoriz;

        if (m_minX > m_maxX)
        {
            m_minX = m_maxX = (m_minX + m_maxX) / 2.0f;
        }

        // Get how far off centre the top and bottom are.
        Vector3 worldBotDist = WorldPos( new Vector2( Screen.width / 2.0f, 0 ) );
        Vector3 worldTopDist = WorldPos( new Vector2( Screen.width / 2.0f, Screen.height - 1 ) );

        m_minZ = m_targetCamera.transform.position.z - worldBotDist.z + m_reboundVert + m_padVertBottom;
        m_maxZ = m_mapHeight - worldTopDist.z + m_targetCamera.transform.position.z - m_reboundVert - m_padVertTop;

        // Revert back.
        m_targetCamera.transform.position = backUp;
    }

    protected Vector3 WorldPos(Vector2 pos)
    {
        return MathUtils.ScreenToGroundPlane(m_targetCamera, pos);
    }

    public void StoreCameraPosition()
    {
        m_combatLastGoodCameraPos = m_targetCamera.transform.position;
    }

    public void SetReturnMode()
    {
        m_returnMode = true;
        m_returnStartTime = Time.unscaledTime;

        m_clampedInitialPos = m_cameraTransform.position;

        m_state = State.stationary;
    }
}
