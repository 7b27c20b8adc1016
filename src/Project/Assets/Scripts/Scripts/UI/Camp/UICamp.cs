/*
 * Shows a 3D camp scene through its own camera, which the player drags along a spline between
 * numbered snap points. Vehicles, bunkers, camp structures and HQ models are placed at named
 * locators, with health bars and level-lock icons kept over them in UI containers. Show
 * instantiates the camp prefab once, swaps cameras, applies the camp render settings and builds
 * the units. Hide pops tutorials, destroys what was built, and restores the render and quality
 * settings captured in Awake. Update runs CamControl and rebuilds when the snap index differs from
 * the built one, and LateUpdate re-projects icons. Inventory, health, UI and asset-bundle events
 * clear and rebuild the scene while the camp layout is current.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

public class UICamp : SingletonMono<UICamp> {
    [SerializeField]
    private Camera m_campCamera;
    [SerializeField]
    private GameObject m_locator;
    [SerializeField]
    private GameObject m_wheel;
    [SerializeField]
    private GameObject m_bunker;
    [SerializeField]
    private GameObject m_frozenBunker;
    [SerializeField]
    private UICampHealthbar m_healthbar;
    [SerializeField]
    private RectTransform m_indicatorsContainer;
    [SerializeField]
    private AnimationCurve m_cameraSnapCurve;

    /// <summary>
    /// One locator slot in the camp. unit stays null for empty slots, idx is read from the locator
    /// name, and locked and level are filled later by AddLevelLock, which matches on locator.
    /// </summary>
    public class CampUnit {
        public GameObject unit;
        public int idx;
        public string locator;
        public StateVehicle stateVehicle;
        public StateDriver stateDriver;
        public bool locked;
        public bool bunker;
        public int level;
    }

    /// <summary>
    /// A UI element held over a world locator by LateUpdate, plus an optional 3D model. Cleanup
    /// destroys both.
    /// </summary>
    public class CampIcon {
        public GameObject icon;
        public Transform locator;
        public GameObject model;
        public Vector3 offset;
        public Vector2 pivot;
        public RectTransform container;
    }

    /// <summary>
    /// Filled in locator order: vehicles, then bunkers, camps and HQ. Rebuild picks entry index-1,
    /// so vehicle slots line up with snap indices.
    /// </summary>
    private List<CampUnit> m_units = new List<CampUnit>();
    private List<CampIcon> m_icons = new List<CampIcon>();
    private Camera m_mainCamera;
    private GameObject m_camp;
    private bool m_touchDown;
    private bool m_prevTouchDown;
    private Vector3 m_previousTouchPos;
    private float m_rotateSpeed;
    private float m_touchStartTime = Mathf.Infinity;
    /// <summary>
    /// Normalized camera position along the splines. Snap k sits at k / NumSnapPoints, so with 5
    /// snaps, index 2 is at 0.4.
    /// </summary>
    private float m_splinePos = -Mathf.Infinity;
    /// <summary>
    /// Target snap, 1-based and clamped to 1..NumSnapPoints-1 on release.
    /// </summary>
    private int m_selectedIndex = 1;
    /// <summary>
    /// Equal to the selected snap when idle, and to the snap nearest the camera while dragging.
    /// </summary>
    private int m_currentIndex = 1;
    /// <summary>
    /// Index the current units were built for. -1 means nothing has been built.
    /// </summary>
    private int m_builtIndex = -1;
    /// <summary>
    /// Snap index a tutorial forces, or -1 when none.
    /// </summary>
    private int m_forceTutorialIndex = -1;
    private float m_originalShadowDistance;
    private int m_originalShadowCascades;
    private ShadowProjection m_originalShadowProjection;
    /// <summary>
    /// Set while garage or pop-up layouts are shown, and cleared by the camp layout, Show and
    /// asset-bundle reloads.
    /// </summary>
    private bool m_invalid = false;
    private Color m_originalAmbientColor;
    private float m_originalAmbientIntensity;
    private bool m_originalFog;
    private FogMode m_originalFogMode;
    private Color m_originalFogColor;
    private float m_originalFogStartDistance;
    private float m_originalFogEndDistance;
    /// <summary>
    /// Keeps RestoreSettings from writing defaults when Awake returned before capturing the
    /// originals, since OnDisable calls RestoreSettings regardless.
    /// </summary>
    private bool m_haveOriginals = false;

    private UICampSettings m_campSettings;
    private bool m_shown;

    public RectTransform IndicatorsContainer {
        get { return m_indicatorsContainer; }
    }

    protected override void Awake() {
        // Without the application singleton, both base.Awake and the settings capture are skipped,
        // leaving m_haveOriginals false.
        if (!SingletonMonoPersistent<GameApplication>.Created) {
            return;
        }

        DebugUtils.Assert(m_campCamera != null, "m_campCamera");
        DebugUtils.Assert(m_locator != null, "m_locator");
        DebugUtils.Assert(m_indicatorsContainer != null, "m_indicatorsContainer");
        DebugUtils.Assert(m_wheel != null, "m_wheel");
        DebugUtils.Assert(m_bunker != null, "m_bunker");
        DebugUtils.Assert(m_frozenBunker != null, "m_frozenBunker");
        DebugUtils.Assert(m_healthbar != null, "m_healthbar");

        base.Awake();

        m_locator.SetActive(false);

        // The main camera is located by object name, and Show disables it while the camp is
        // visible.
        var mc = GameObject.Find("MainCamera");
        DebugUtils.Assert(mc != null, "m_mainCamera");
        m_mainCamera = mc.GetComponent<Camera>();

        m_campCamera.enabled = false;

        DebugUtils.DevAssert(m_locator.transform.childCount == 0, "Camps are loaded dynamically, there should be no objects under UICamp/Scene/Locator/.");

        // Captured before any camp settings are applied, so RestoreSettings returns the scene to
        // these values.
        m_originalShadowDistance = QualitySettings.shadowDistance;
        m_originalShadowCascades = QualitySettings.shadowCascades;
        m_originalShadowProjection = QualitySettings.shadowProjection;
        m_originalAmbientColor = RenderSettings.ambientLight;
        m_originalAmbientIntensity = RenderSettings.ambientIntensity;
        m_originalFog = RenderSettings.fog;
        m_originalFogMode = RenderSettings.fogMode;
        m_originalFogColor = RenderSettings.fogColor;
        m_originalFogStartDistance = RenderSettings.fogStartDistance;
        m_originalFogEndDistance = RenderSettings.fogEndDistance;

        m_haveOriginals = true;
    }

    private Transform m_locatorsRoot;

    /// <summary>
    /// Calling it again while shown does nothing. The order matters: cameras and locator first,
    /// then settings, then the spline position and the build.
    /// </summary>
    public void Show() {
        if (m_shown) {
            return;
        }

        // The camp prefab is instantiated only once and kept across Hide. Parenting it under the
        // locator lets SetActive on the locator hide it.
        if (m_camp == null) {
            m_camp = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset(
                "Assets/" + UIPaths.BUNDLED_CAMP_PREFABS + "Camp01.prefab",
                Vector3.zero,
                Quaternion.identity,
                SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant,
                AssetBundleManager.AssetType.Normal
            );
            DebugUtils.Assert(m_camp != null, "Camp instantiation failed");
            m_camp.transform.parent = m_locator.transform;
        }

        m_campCamera.gameObject.SetActive(true);
        m_locator.SetActive(true);
        m_campCamera.enabled = true;
        m_mainCamera.enabled = false;

        // The splines and snap count that CamControl and the spline reset below depend on also
        // come from this component.
        m_campSettings = gameObject.GetComponentInChildren<UICampSettings>();

        if (m_campSettings != null) {
            RenderSettings.ambientLight = m_campSettings.AmbientColor;
            RenderSettings.ambientIntensity = m_campSettings.AmbientIntensity;
            RenderSettings.fog = m_campSettings.Fog;
            RenderSettings.fogMode = m_campSettings.FogMode;
            RenderSettings.fogColor = m_campSettings.FogColor;
            RenderSettings.fogStartDistance = m_campSettings.FogStartDistance;
            RenderSettings.fogEndDistance = m_campSettings.FogEndDistance;
        }

        // The push result is kept so Hide pops the dummy tutorial only if the push succeeded.
        m_dummyTutorialPushed = TutorialEvents.NotifyTutorialPush("tc.camp_dummy_tutorial");

        // Places the camera exactly on the selected snap. Example: index 1 with 4 snaps gives
        // 0.25.
        m_splinePos = m_selectedIndex * 1.0f / m_campSettings.NumSnapPoints;
        m_builtIndex = -1;

        Rebuild(m_selectedIndex);

        m_invalid = false;
        // Raised for the camp view. RestoreSettings puts back the captured value.
        QualitySettings.shadowDistance = 35.0f;

        m_shown = true;
    }

    /// <summary>
    /// Tutorials are popped before the units are destroyed, then settings and cameras go back to
    /// the map view.
    /// </summary>
    public void Hide() {
        if (!m_shown) {
            return;
        }

        PopTutorial();
        if (m_dummyTutorialPushed) {
            TutorialEvents.NotifyTutorialPop("tc.camp_dummy_tutorial");
            m_dummyTutorialPushed = false;
        }

        Cleanup();

        RestoreSettings();

        m_campCamera.enabled = false;
        m_mainCamera.enabled = true;
        m_locator.SetActive(false);

        m_campCamera.gameObject.SetActive(false);

        m_shown = false;
    }

    /// <summary>
    /// Removes only per-build objects. The camp prefab and its locators stay for the next build.
    /// </summary>
    private void Cleanup() {
        // first destroy game objects
        foreach (var u in m_units) {
            Destroy(u.unit);
        }
        m_units.Clear();

        foreach (var i in m_icons) {
            if (i.icon != null) {
                Destroy(i.icon);
            }

            if (i.model != null) {
                Destroy(i.model);
            }
        }
        m_icons.Clear();
    }

    /// <summary>
    /// Event handlers are attached only while the component is enabled. OnDisable also restores the
    /// scene settings.
    /// </summary>
    protected void OnEnable() {
        UIShowHide.OnLayoutChangedDelegate += OnLayoutChanged;
        UIMapEvents.OnUpdateInventory += OnUpdateInventory;
        UIMapEvents.OnAssetBundleLoaded += OnAssetBundleLoaded;
        UIMapEvents.OnVehiclesHealthChanged += OnVehiclesHealthChanged;
        UIMapEvents.OnUpdateUI += OnUpdateUI;
    }

    protected void OnDisable() {
        UIShowHide.OnLayoutChangedDelegate -= OnLayoutChanged;
        UIMapEvents.OnUpdateInventory -= OnUpdateInventory;
        UIMapEvents.OnAssetBundleLoaded -= OnAssetBundleLoaded;
        UIMapEvents.OnVehiclesHealthChanged -= OnVehiclesHealthChanged;
        UIMapEvents.OnUpdateUI -= OnUpdateUI;
        RestoreSettings();
    }

    private void RestoreSettings() {
        if (m_haveOriginals) {
            RenderSettings.ambientLight = m_originalAmbientColor;
            RenderSettings.ambientIntensity = m_originalAmbientIntensity;
            RenderSettings.fog = m_originalFog;
            RenderSettings.fogMode = m_originalFogMode;
            RenderSettings.fogColor = m_originalFogColor;
            RenderSettings.fogStartDistance = m_originalFogStartDistance;
            RenderSettings.fogEndDistance = m_originalFogEndDistance;
            QualitySettings.shadowDistance = m_originalShadowDistance;
            QualitySettings.shadowCascades = m_originalShadowCascades;
            QualitySettings.shadowProjection = m_originalShadowProjection;
        }
    }

    // layout change callback
    public void OnLayoutChanged(string layout) {
        if (layout == "garage" || layout == "collectPopUp" || layout == "levelupPopUp" || layout == "levelupPopUp" || layout == "premiumRepairPopUp") {
            m_invalid = true;
        }
        else if (layout == "camp" && m_invalid) {
            m_invalid = false;
        }
    }

    public void OnAssetBundleLoaded() {
        // Rebuilds only while the camp layout is current. Otherwise Show builds fresh on the next
        // open.
        if (SingletonMonoPersistent<GameApplication>.Created && UIShowHide.CurrentLayout == "camp") {
            Cleanup();
            Rebuild(m_selectedIndex);
            m_invalid = false;
        }
    }

    public void OnUpdateInventory() {
        if (!SingletonMonoPersistent<GameApplication>.Created) {
            return;
        }
        if (UIShowHide.CurrentLayout == "camp") {
            Cleanup();
            Rebuild(m_selectedIndex);
        }
    }

    /// <summary>
    /// Health changes rebuild the whole camp, so health bars are recreated from current state.
    /// </summary>
    public void OnVehiclesHealthChanged() {
        OnUpdateInventory();
    }

    /// <summary>
    /// General UI refreshes also lead to a full rebuild.
    /// </summary>
    public void OnUpdateUI() {
        OnUpdateInventory();
    }

    private bool m_dummyTutorialPushed;
    private bool m_tutorialPushed;
    /// <summary>
    /// m_tutorialPushed records whether the push took effect, so pushes and pops stay paired and
    /// repeated calls are ignored.
    /// </summary>
    private void PushTutorial() {
        if (!m_tutorialPushed) {
            m_tutorialPushed = TutorialEvents.NotifyTutorialPush("tc.camp_tutorial");
        }
    }

    private void PopTutorial() {
        if (m_tutorialPushed) {
            // Before popping, the map-button tutorial is marked completed once the second-vehicle
            // tracker is done.
            if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.second_vehicle_built")) {
                TutorialEvents.NotifyTutorialCompleted("mt.camp.map_button");
            }
            TutorialEvents.NotifyTutorialPop("tc.camp_tutorial");
            m_tutorialPushed = false;
        }
    }

    /// <summary>
    /// Callers clear the lists first, since InitVehicles only appends. index is a 1-based snap,
    /// mapped to the unit list with a clamp. Example: index 3 with 2 units uses m_units[1].
    /// </summary>
    private void Rebuild(int index, bool animate = false) {
        // check which set of tutorials should be forced on camp screen
        bool forceTutorial = SetTutorialForce();

        // A forced tutorial index overrides the request and syncs all three indices, so Update
        // does not immediately rebuild for a different snap.
        if (m_forceTutorialIndex != -1) {
            m_currentIndex = m_selectedIndex = index = m_forceTutorialIndex;
        }

        if (forceTutorial) {
            // Push and pop are both guarded, so running this on every rebuild keeps the tutorial
            // state consistent.
            PushTutorial();
        } else {
            PopTutorial();
        }

        m_builtIndex = index;
        InitVehicles();

        if (m_units.Count > 0) {
            SingletonMonoUI<UICampButtons>.Instance.Init(m_units[Mathf.Clamp(index - 1, 0, m_units.Count - 1)], animate);
        }
    }

    /// <summary>
    /// Applies only below the level at which camp tutorials are done. The checks run in order, so
    /// when both the equip and third-vehicle trackers match, index 3 wins. The middle check forces
    /// the tutorial without choosing an index.
    /// </summary>
    private bool SetTutorialForce() {
        bool forceTutorial = false;
        m_forceTutorialIndex = -1;
        if (StateData.Inst.Level < MapTutorial.CampTutorialsDoneLevel) {
            if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.camp_equip_vehicle") &&
                    !SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.camp_equip_vehicle.done")) {
                m_forceTutorialIndex = 2;
                forceTutorial = true;
            }

            if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.camp_equip_vehicle.done") &&
                    !SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.camp_equip_vehicle.back")) {
                forceTutorial = true;
            }

            if (SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.camp_equip_third_vehicle") &&
                    !SingletonMono<TutorialManager>.Instance.IsTutorialCompleted("mt.tracker.camp_equip_third_vehicle.done")) {
                m_forceTutorialIndex = 3;
                forceTutorial = true;
            }
        }
        return forceTutorial;
    }

    /// <summary>
    /// CamControl may change the selected or current index. Both cases lead to a rebuild so the
    /// unit and buttons match the new snap.
    /// </summary>
    private void Update() {
        if (!m_locator.activeSelf || !m_shown) {
            return;
        }

        int oldIndex = m_selectedIndex;
        CamControl();

        // A rebuild happens only when the selection moved to an index not already built.
        if (m_selectedIndex != oldIndex && m_selectedIndex != m_builtIndex) {
            Cleanup();
            Rebuild(m_selectedIndex, true);
        }
        // Rebuild if needed because of forced tutorial changes
        else if (m_currentIndex != m_builtIndex) {
            Cleanup();
            Rebuild(m_currentIndex, true);
        }

        Blur blur = m_campCamera.GetComponent<Blur>();
        // A culling mask of 0 stops the camp camera drawing anything while the blur is frozen or a
        // pop-up is shown. Otherwise it draws only the camp layer.
        if((blur != null && blur.Freezed) || SingletonMono<UIMap>.Instance.HackIsShowingPopUp) {
            m_campCamera.cullingMask = 0;
        } else {
            m_campCamera.cullingMask = 1 << LayerMask.NameToLayer(UIPaths.LayerCamp);
        }
    }

    /// <summary>
    /// Runs after Update has moved the camera, so icons follow this frame's camera position.
    /// </summary>
    private void LateUpdate() {
        if (!m_locator.activeSelf || Camera.main == null) {
            return;
        }

        // update unit/turret locations
        foreach (var c in m_icons) {
            if (c.icon == null) {
                continue;
            }

            // discover rect
            var rt = c.icon.GetComponent<RectTransform>();
            // set pivot
            rt.pivot = c.pivot;
            // update position
            var pos = Utilities.WorldToHUDPosition(c.container, c.locator.position + c.offset);
            // Health bars keep y at 0 in their container, so only their horizontal position
            // follows the vehicle.
            if (c.container == SingletonMonoUI<UICampButtons>.Instance.Healthbars) {
                pos.y = 0;
            }
            rt.anchoredPosition = pos;
            // active
            c.icon.SetActive(UIShowHide.CurrentLayout == "camp");
        }
    }

    /// <summary>
    /// Thresholds scale with the snap spacing 1/N. With N = 5 the spacing is 0.2, the zig-zag limit
    /// is 0.001, the low pan speed 0.0002 and the high pan speed 0.16. A touch over UI counts as a
    /// release.
    /// </summary>
    private void CamControl() {
        float zigZagVelocityLimit = 1.0f / m_campSettings.NumSnapPoints * 0.005f;
        float panSpeedLow = 1.0f / m_campSettings.NumSnapPoints * 0.001f;
        float panSpeedHigh = 1.0f / m_campSettings.NumSnapPoints * 0.8f;

        if (!Utilities.IsPointerOverUIObject()) {
            if (SingletonMono<CustomInput>.Instance.GetMouseButton(0) || SingletonMono<CustomInput>.Instance.TouchCount > 0) {
                var touchPos = Vector3.zero;
                if (SingletonMono<CustomInput>.Instance.GetMouseButton(0)) {
                    touchPos = SingletonMono<CustomInput>.Instance.MousePosition;
                }
                else {
					touchPos = SingletonMono<CustomInput>.Instance.Touches[0].position;
                }

                // The first frame of a touch records the start position, spline position and time
                // used to classify the gesture on release.
                if (!m_touchDown) {
                    m_touchDown = true;
                    m_previousTouchPos = touchPos;
                    m_panStartPosition = m_splinePos;
                    m_panDirection = PanDirection.Start;
                    m_touchStartTime = Time.time;
                }
                else {
                    var panDiff = m_previousTouchPos.x - touchPos.x;

                    // Moving the finger left gives a positive difference, which adds momentum
                    // toward higher spline positions.
                    m_rotateSpeed += panDiff * Time.deltaTime * 0.002f;
                    m_previousTouchPos = touchPos;

                    // The direction is fixed by the first movement past the zig-zag limit. A later
                    // opposite movement past the low pan speed marks the gesture Mixed.
                    if (m_panDirection == PanDirection.Start) {
                        if (Mathf.Abs(panDiff) > zigZagVelocityLimit) {
                            m_panDirection = (panDiff > 0.0f) ? PanDirection.Right : PanDirection.Left;
                        }
                    }
                    else {
                        var currentDirection = (panDiff > 0.0f) ? PanDirection.Right : PanDirection.Left;

                        if (panDiff > panSpeedLow && currentDirection != m_panDirection) {
                            m_panDirection = PanDirection.Mixed;
                        }
                    }
                }
            }
            else {
                m_touchDown = false;
            }
        }
        else {
            m_touchDown = false;
        }

        // On the frame the touch ends, the gesture is classified as a swipe, a tap or a free drag.
        if (m_prevTouchDown && !m_touchDown) {
            var panDistance = Mathf.Abs(m_panStartPosition - m_splinePos);

            // A one-directional pan longer than the zig-zag limit but shorter than the high pan
            // speed steps one snap. Example with N = 5: a move of 0.05 steps, while a move of 0.3
            // falls through to the nearest-snap choice.
            if (m_panDirection != PanDirection.Mixed && panDistance > zigZagVelocityLimit && panDistance < panSpeedHigh) {
                if (m_splinePos > m_panStartPosition) {
                    m_selectedIndex++;
                }
                else {
                    m_selectedIndex--;
                }
            }
            else {
                var tapTime = Time.time - m_touchStartTime;
                var tapDistance = panDistance;

                // A short tap (under 0.4 s, almost no movement) in the left quarter of the screen
                // steps back, and one in the right quarter steps forward.
                if (tapTime < 0.4f && tapDistance < zigZagVelocityLimit) {
                    if (m_previousTouchPos.x < (Screen.width * 0.25f)) {
						SingletonMono<UIMap>.Instance.ClickSound();
                        m_selectedIndex--;
                    }

                    if (m_previousTouchPos.x > (Screen.width * 0.75f)) {
						SingletonMono<UIMap>.Instance.ClickSound();
                        m_selectedIndex++;
                    }
                }
                else {
                    m_selectedIndex = GetClosestCameraPathPoint();
                }
            }

            // Snaps 0 and N, the ends of the spline, are never selected.
            m_selectedIndex = Mathf.Clamp(m_selectedIndex, 1, m_campSettings.NumSnapPoints - 1);
        }

        m_currentIndex = m_touchDown ? GetClosestCameraPathPoint() : m_selectedIndex;

        // Momentum is applied only while the spline position is within 0..1. Outside that range it
        // is zeroed. It decays by a factor of 1-3·dt, about 0.95 per frame at 60 fps.
        if (Mathf.Abs(m_rotateSpeed) > 0.00005f) {
            bool validSplinePosition = true;

            if (m_splinePos < 0.0f || m_splinePos > 1.0f) {
                validSplinePosition = false;
                m_rotateSpeed = 0.0f;
            }

            if (validSplinePosition) {
                m_splinePos += m_rotateSpeed;
            }

            m_rotateSpeed *= 1.0f - 3.0f * Time.deltaTime;
        }

        // After release, momentum is dropped and the camera eases toward the selected snap.
        // Example with N = 5: 0.1 from the snap gives a curve input of 1.0.
        if (!m_touchDown) {
            m_rotateSpeed = 0.0f;

            var distanceToSnap = Mathf.Abs(m_splinePos - (m_selectedIndex / (float)m_campSettings.NumSnapPoints));
            int selectedSnap = m_selectedIndex;

            var snapSpeed = m_cameraSnapCurve.Evaluate(distanceToSnap * 2.0f / (1.0f / m_campSettings.NumSnapPoints));
            var snapPosition = selectedSnap / (float)m_campSettings.NumSnapPoints;
            var snapDistance = snapSpeed * Time.deltaTime * 1.0f;

            m_splinePos = Mathf.MoveTowards(m_splinePos, snapPosition, snapDistance);
        }

        // The camera sits on one spline and looks at the matching point of the target spline at
        // the same parameter.
        var pos = Mathf.Clamp01(m_splinePos);
        m_campCamera.transform.position = m_campSettings.CameraSpline.point(pos);
        m_campCamera.transform.LookAt(m_campSettings.CameraTargetSpline.point(pos));
        // Kept so the next frame can detect the release edge.
        m_prevTouchDown = m_touchDown;
    }

    /// <summary>
    /// Start lasts until the first significant movement. Mixed means the drag reversed, which
    /// blocks the one-snap swipe step.
    /// </summary>
    public enum PanDirection {
        Start,
        Left,
        Right,
        Mixed
    }

    private float m_panStartPosition;
    private PanDirection m_panDirection;

    /// <summary>
    /// Rounds the spline position to the nearest snap and clamps it to 1..pts.Length-1. Example
    /// with N = 5: position 0.47 gives 2.35, which rounds to 2.
    /// </summary>
    private int GetClosestCameraPathPoint() {
        var pos = Mathf.Clamp01(m_splinePos);
        return Mathf.Clamp(Mathf.RoundToInt(pos * m_campSettings.NumSnapPoints), 1, m_campSettings.CameraSpline.pts.Length - 1);
    }

    /// <summary>
    /// The order of the Add calls fixes the m_units order. Level locks come after the units because
    /// AddLevelLock finds units by locator name. The layer is set last so every new model renders
    /// on the camp layer.
    /// </summary>
    private void InitVehicles() {
        m_locatorsRoot = Utilities.FindNamedChildObject(m_camp.transform, UIPaths.ObjectCampLocators);
        DebugUtils.Assert(m_locatorsRoot != null, UIPaths.ObjectCampLocators);

        var unitsAll = StateGarage.Inst.GetActiveVehicles();
        // Orders vehicles by their configured SortingOrder, which decides which bunker and camp
        // locators they fill.
        unitsAll.Sort(
            (StateVehicle sva, StateVehicle svb) => {
                var ca = ConfigData.Inst.GetVehicle(sva.VehicleID);
                var cb = ConfigData.Inst.GetVehicle(svb.VehicleID);
                if (ca.SortingOrder < cb.SortingOrder) {
                    return -1;
                }
                return ca.SortingOrder == cb.SortingOrder ? 0 : 1;
            }
        );
        var vehicleUnits = unitsAll.FindAll(unit => ConfigManager.Instance.ConfigData.GetVehicle(unit.VehicleID).UnitType == UnitType.Vehicle);
        var bunkerUnits = unitsAll.FindAll(unit => ConfigManager.Instance.ConfigData.GetVehicle(unit.VehicleID).UnitType == UnitType.Bunker);
        var campUnits = unitsAll.FindAll(unit => ConfigManager.Instance.ConfigData.GetVehicle(unit.VehicleID).UnitType == UnitType.Camp);

        // NOTE: Handle HQ camp and bunker
        var hqBunkers = new List<StateVehicle>();
        // Iterating backwards keeps RemoveAt from skipping entries. HQ units move to their own
        // list and locators.
        for (int i = bunkerUnits.Count - 1; i >= 0; --i) {
            var configVehicle = ConfigData.Inst.GetVehicle(bunkerUnits[i].VehicleID);
            DebugUtils.DevAssert(configVehicle != null, "configVehicle null");
            if (configVehicle != null && configVehicle.Class == VehicleClass.Hq) {
                hqBunkers.Add(bunkerUnits[i]);
                bunkerUnits.RemoveAt(i);
            }
        }
        for (int i = campUnits.Count - 1; i >= 0; --i) {
            var configVehicle = ConfigData.Inst.GetVehicle(campUnits[i].VehicleID);
            DebugUtils.DevAssert(configVehicle != null, "configVehicle null");
            if (configVehicle != null && configVehicle.Class == VehicleClass.Hq) {
                hqBunkers.Add(campUnits[i]);
                campUnits.RemoveAt(i);
            }
        }

        AddVehicles(vehicleUnits);
        AddUnits(bunkerUnits, UIPaths.CampBunker);
        AddUnits(campUnits, UIPaths.CampCamp);
        AddUnits(hqBunkers, UIPaths.CampHQ);
        // forceAddBunker is true when no non-HQ bunker remains, which makes AddLevelLocks show the
        // frozen bunker.
        AddLevelLocks(bunkerUnits.Count == 0);

        Utilities.SetLayerRecursively(m_locator.transform, UIPaths.LayerCamp);
    }

    /// <summary>
    /// Convoy drivers fill the vehicle locators in order, skipping null, HQ and turret drivers. A
    /// driver takes a locator even without a vehicle, and any leftover locators become empty units.
    /// </summary>
    private void AddVehicles(List<StateVehicle> units) {
        var locs = Utilities.FindChildObjectsNameStartsWith(m_locatorsRoot, UIPaths.CampVehicle);
        int len = 0;

        int stateDriversLen = StateConvoy.Inst.Drivers.Count;
        var playerLevel = ConfigData.Inst.GetPlayerLevel(StateData.Inst.Level);
        int maxDrivers = playerLevel.MaxDrivers;
        // Stops when drivers, locators or the player level's MaxDrivers run out.
        for (int i = 0; i < stateDriversLen && locs.Count > 0 && len < maxDrivers; ++i) {
            var stateDriver = StateConvoy.Inst.Drivers[i];
            if (stateDriver == null)
                continue;
            if (stateDriver.IsHQ())
                continue;
            if (stateDriver.DriverID.Equals(UIPaths.DriverTurret))    // hack remove turret driver from garage
                continue;
            
            StateVehicle stateVehicle = null;
            ConfigVehicle configVehicle = null;

            var vehicleUID = StateConvoy.Inst.Drivers[i].IDVehicle;

            if (!string.IsNullOrEmpty(vehicleUID)) {
                stateVehicle = StateGarage.Inst.FindByUID(vehicleUID);
                if (stateVehicle != null) {
                    configVehicle = ConfigData.Inst.GetVehicle(stateVehicle.VehicleID);
                }
            }
            
            // The first remaining locator is used and then removed, so each locator takes at most
            // one driver.
            AddUnit(locs[0], stateVehicle, stateDriver, configVehicle, false);
            locs.RemoveFirst();
        }
        for (int i = 0; i < locs.Count; i++) {

            AddUnit(locs[i], null, null, null, false);
        }
        
    }

    /// <summary>
    /// Units with no config entry are skipped and do not use a locator. Any unused locators of this
    /// type become empty units.
    /// </summary>
    private void AddUnits(List<StateVehicle> units, string type) {
        var locs = Utilities.FindChildObjectsNameStartsWith(m_locatorsRoot, type);
        foreach (var unit in units) {
            if (locs.Count == 0) {
                break;
            }
            var configVehicle = ConfigData.Inst.GetVehicle(unit.VehicleID);

            DebugUtils.DevAssert(configVehicle != null, "configVehicle null");
            if (configVehicle != null) {
                AddUnit(locs[0], unit, null, configVehicle, true);
                locs.RemoveFirst();
            }
            
        }
        for (int i = 0; i < locs.Count; i++) {
            AddUnit(locs[i], null, null, null, true);
        }
    }

    /// <summary>
    /// Always adds a CampUnit, and loads a model only when a vehicle is given. The locator shadow
    /// is hidden first and turned back on only for a non-HQ vehicle with a model.
    /// </summary>
    private void AddUnit(Transform locator, StateVehicle stateVehicle, StateDriver stateDriver, ConfigVehicle configVehicle, bool bunker) {
        var unit = new CampUnit();
        unit.stateVehicle = stateVehicle;
        unit.stateDriver = stateDriver;
        unit.locator = locator.name;
        unit.bunker = bunker;

#region HACK FOR SHADOW OF THE HEAVY TRUCK
        var campLoc = locator.GetComponent<UICampLocator>();
        if (campLoc != null && campLoc.Shadow != null) {
            campLoc.Shadow.SetActiveIfNotActive(false);
        }
#endregion
        if (stateVehicle != null) {
            var pos = locator.position;

            // Vehicles load from the vehicle model folder and all other types from the structure
            // folder. The model keeps only the locator's yaw.
            string pfb = (configVehicle.UnitType == UnitType.Vehicle) ? UIPaths.BUNDLED_VEHICLE_MODELS : UIPaths.BUNDLED_STRUCTURE_MODELS;
            var go = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset(
                        "Assets/" + pfb + configVehicle.MeshName + ".fbx",
                        pos,
                        Quaternion.Euler(locator.rotation.eulerAngles.get_0y0()),
                        SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant,
                        AssetBundleManager.AssetType.Silent
                    );

            if (go != null) {
                go.transform.SetParent(m_camp.transform, true);

                ConfigWeapon configWeapon = null;
                var weaponId = stateVehicle.GetEquipedWeapon();
                if (!string.IsNullOrEmpty(weaponId)) {
                    configWeapon = ConfigData.Inst.GetWeapon(weaponId);
                }

                if (configWeapon != null) {
                    // The turret mounts at the named turret location, or failing that at the first
                    // child whose name starts with the turret root name.
                    var turretLoc = Utilities.FindNamedChildObject(go.transform, UIPaths.ObjectLocationTurret);
                    if (turretLoc == null) {
                        turretLoc = Utilities.FindChildObjectNameStartsWith(go.transform, UIPaths.ObjectRootTurret, false, true);
                    }

                    if (turretLoc != null) {
                        var turretGO = SingletonMonoPersistent<GameApplication>.Instance.AssetBundleManager.InstantiateBundledAsset(
                                    "Assets/" + UIPaths.BUNDLED_PREFAB_TURRETS + configWeapon.TurretName + ".prefab",
                                    turretLoc.position,
                                    turretLoc.rotation,
                                    SingletonMonoPersistent<GameApplication>.Instance.AssetBundleVariant,
                                    AssetBundleManager.AssetType.Silent);

                        if (turretGO != null) {
                            turretGO.transform.SetParent(turretLoc, true);
                        }
                    }
                }

                // idx defaults to 1 and is replaced by the number after the first dot in the
                // locator name. Example: a name ending ".3" gives 3, while a name with no dot or a
                // non-numeric suffix keeps 1.
                unit.idx = 1;
                var idxDotIdx = locator.name.IndexOf('.');

                {
                    int outIdx;
                    if (idxDotIdx != -1) {
                        if (int.TryParse(locator.name.Substring(idxDotIdx + 1), out outIdx)) {
                            unit.idx = outIdx;
                        }
                    }
                }

                unit.unit = go;

                // Bunker units are added without a driver, so the driver is looked up by vehicle
                // ID.
                if (bunker) {
                    unit.stateDriver = StateConvoy.Inst.GetDriverForVehicleID(stateVehicle.VehicleID);
                }

                // Health bars are added only for non-HQ vehicles and bunkers with a model. Bunkers
                // show a text label instead of health.
                if (configVehicle.UnitType == UnitType.Vehicle || configVehicle.UnitType == UnitType.Bunker) {
                    if (configVehicle.Class != VehicleClass.Hq) {
                        AddHealthbar(locator, stateVehicle, configVehicle.UnitType == UnitType.Bunker);

#region HACK FOR SHADOW OF THE HEAVY TRUCK
                        if (campLoc != null && campLoc.Shadow != null) {
                            if (configVehicle.UnitType == UnitType.Vehicle) {
                                campLoc.Shadow.SetActiveIfNotActive(true);
                            }
                        }
#endregion
                    }
                }
            }
        }

        m_units.Add(unit);
    }

    /// <summary>
    /// For each vehicle locator i, level rises to the lowest level whose MaxDrivers is at least
    /// i+1. It never resets, since the locators are in ascending order.
    /// </summary>
    private void AddLevelLocks(bool forceAddBunker) {
        var locsVehicle = Utilities.FindChildObjectsNameStartsWith(m_locatorsRoot, UIPaths.CampVehicle);
        var locsBunker = Utilities.FindChildObjectsNameStartsWith(m_locatorsRoot, UIPaths.CampBunker);

        int level = 1;
        for (int i = 0; i < locsVehicle.Count; ++i) {
            // Example: with MaxDrivers 1 at levels 1-2 and 2 at level 3, locator 0 needs level 1
            // and locator 1 needs level 3.
            for (int j = i + 1; j > ConfigData.Inst.GetPlayerLevel(level).MaxDrivers; ++level) ;

            // A slot is locked when the player's level is below the level it needs.
            var current = StateData.Inst.Level < level;

            var frame = locsVehicle[i].GetComponent<UICampLocator>().Frame;
            if (frame != null) {
                // Locked frames are dimmed to alpha 0.13 and unlocked ones use 0.5. An unlocked
                // frame at the current snap (1-based, hence the -1) is green.
                Color color = new Color32(181, 197, 216, 128);
                color.a = current ? 0.13f : 0.5f;
                if (!current && m_currentIndex - 1 == i) {
                    color = new Color(0.0f, 1.0f, 0.0f, 1.0f);
                }
                frame.material.SetColor("_Color", color);
            }

            if (current) {
                AddLevelLock(locsVehicle[i], level, true, false, false);
            }
        }

        var firstTurret = ConfigData.Inst.GetItem(ConfigConsts.Inst.FirstTurret);
        // A bunker lock appears when no bunker exists or the player is below the first turret's
        // level. It is marked locked only in the latter case.
        if (forceAddBunker || StateData.Inst.Level < firstTurret.MinimumLevel) {
            // 2nd lock is for bunker
            if (locsBunker.Count > 0) {
                AddLevelLock(locsBunker[0], firstTurret.MinimumLevel, (StateData.Inst.Level < firstTurret.MinimumLevel), true, forceAddBunker);
            }
        }
    }

    /// <summary>
    /// A CampIcon is added only when the slot is locked or is a bunker. The level badge appears
    /// only when locked. The unit at this locator then records locked and level.
    /// </summary>
    private void AddLevelLock(Transform locator, int level, bool locked, bool bunker, bool forceAddBunker) {
        if (locked || bunker) {
            var icon = new CampIcon();
            m_icons.Add(icon);

            if (locked) {
                var iconLevel = Utilities.InstantiateAsset(UIPaths.MAP_PREFAB_UI + UIPaths.PrefabUICampVehicleLevel, Vector3.zero, Quaternion.identity, true);
                if (iconLevel != null) {
                    var level_gui = iconLevel.GetComponent<UICampVehicleLevel>();
                    DebugUtils.DevAssert(level_gui != null, "levelIcon");
                    if (level_gui != null) {
                        icon.icon = level_gui.gameObject;
                        icon.locator = locator;
                        icon.pivot = new Vector2(0.5f, -2.0f);
                        icon.offset = Vector3.zero;
                        icon.container = m_indicatorsContainer;

                        iconLevel.transform.SetParent(m_indicatorsContainer.gameObject.transform);
                        level_gui.Level.text = level.ToString();
                    }
                }
            }

            // Wheels sit 0.8 units above the locator and bunkers at it, both with a fixed -20
            // degree yaw.
            var pos = bunker ? locator.position : locator.position + (Vector3.up * 0.8f);
            var bunkerModel = forceAddBunker ? m_frozenBunker : m_bunker;

            icon.model = Instantiate((bunker ? bunkerModel : m_wheel), pos, Quaternion.Euler(0.0f, -20.0f, 0.0f)) as GameObject;
            icon.model.transform.SetParent(locator, true);
        }

        // Matches by locator name, so the first unit with that name receives the lock state.
        var u = m_units.Find(_ => _.locator.Equals(locator.name));
        if (u != null) {
            u.locked = locked;
            u.level = level;
        }
    }

    /// <summary>
    /// The bar sits 5 units along the locator's forward direction. It is parented to the camp
    /// buttons' health-bar container, whose y position LateUpdate pins to 0.
    /// </summary>
    private void AddHealthbar(Transform locator, StateVehicle stateVehicle, bool bunker) {
        var icon = new CampIcon();
        m_icons.Add(icon);

        var healthbar = (UICampHealthbar)Instantiate(m_healthbar, Vector3.zero, Quaternion.identity);
        if (healthbar != null && healthbar.gameObject != null) {
            icon.icon = healthbar.gameObject;
            icon.locator = locator;
            icon.pivot = new Vector2(0.5f, 0.5f);
            icon.offset = locator.transform.forward * 5;
            icon.container = SingletonMonoUI<UICampButtons>.Instance.Healthbars;

            healthbar.gameObject.transform.SetParent(SingletonMonoUI<UICampButtons>.Instance.Healthbars);
            if (bunker) {
                healthbar.SetBunkerText(LS.Get("tr.ui.map_button.camp_turret"));
            }
            else {
                healthbar.SetHealth(stateVehicle);
            }
        }
    }

    /// <summary>
    /// Converts an external 0-based index to the 1-based snap. Setting both fields makes Update
    /// rebuild if the index differs from the built one.
    /// </summary>
    public void SetSelected(int index) {
        m_selectedIndex = m_currentIndex = index + 1;
    }
}
