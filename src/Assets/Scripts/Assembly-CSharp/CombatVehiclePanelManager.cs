/*
 * A singleton that builds one pooled CombatVehiclePanel per friendly vehicle, stacks the panels
 * top-down in a container, and keeps that container sized to fit. It listens for selection and
 * destruction events, forwarding highlights to the matching panel and greying out a destroyed
 * vehicle's panel. Init fills the list and parks the whole block off-screen; ShowPanel slides it
 * in or out. A flag set after a pause makes the next Update refresh every panel's vehicle image.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CombatVehiclePanelManager:SingletonMono<CombatVehiclePanelManager> {
	#region Private Components
	[SerializeField] float					m_separation;
	[SerializeField] RectTransform			m_panelContainer;
	[SerializeField] CombatVehiclePanel		m_vehiclePanelRef;
    [SerializeField] Material               m_grayScaleMaterial;

	private ObjectPoolManager				m_poolManager;
	private int								m_poolID;
	private List<CombatVehiclePanel>		m_panels = null;
	private float							m_panelHeight;
	private RectTransform					m_rectTransform;
    private Vector2                         m_rtOriginalPos;
    private Vector2                         m_rtHidePos;
    private Material                        m_matUnitDestroyed;
    private bool m_updateVehicleImagesAfterPause;
    #endregion
    #region Properties
    private int PanelCount {
		get {
			return m_panels == null ? 0 : m_panels.Count;
		}
	}
	#endregion
	#region Unity Functions
	protected void Awake() {
		base.Awake();
		DebugUtils.Assert(m_panelContainer != null, "m_panelContainer");
		DebugUtils.Assert(m_vehiclePanelRef != null, "m_vehiclePanelRef");

		m_panels = new List<CombatVehiclePanel>();
		m_poolManager = SingletonMono<ObjectPoolManager>.Instance;
		// All panels come from one pool keyed by the template panel, and the template's height
		// sets the stacking step.
		m_poolID = m_poolManager.GetPoolID(m_vehiclePanelRef.gameObject, null);
		m_panelHeight = m_vehiclePanelRef.gameObject.GetComponent<RectTransform>().rect.height;

		m_rectTransform = GetComponent<RectTransform>();
		DebugUtils.Assert(m_rectTransform != null, "m_rectTransform");
		m_rtOriginalPos = m_rectTransform.anchoredPosition;
        // The hidden position is 400 units to the right of the position set in the scene.
        m_rtHidePos = m_rtOriginalPos + new Vector2(400, 0);

        // A shared grayscale copy of the material, applied to a panel's images when its vehicle
        // dies.
        m_matUnitDestroyed = new Material(m_grayScaleMaterial);
        m_matUnitDestroyed.SetFloat("_GrayScale", 1.0f);
        m_matUnitDestroyed.SetColor("_Color", new Color32(128, 128, 128, 255));
	}

	protected void OnEnable() {
		UICombatEvents.OnVehicleSelected += OnVehicleSelected;
        UICombatEvents.OnUnitDestroyed += OnUnitDestroyed;
	}

    void OnVehicleSelected(CombatVehicle vehicle, bool selected) {
        foreach(var panel in m_panels) {
            if (vehicle == panel.VehicleReference) {
                panel.OnVehicleSelected(selected);
            }
        }
    }

    void OnUnitDestroyed(CombatUnit unit) {
        foreach (var panel in m_panels) {
            // Only vehicle units have panels. Every Image and RawImage under the matching panel
            // switches to the grey material, and the search stops at the first match.
            if(unit.Type == UnitType.Vehicle && unit == panel.VehicleReference) {
                Image[] images = panel.gameObject.GetComponentsInChildren<Image>();
                foreach(var image in images) {
                    image.material = m_matUnitDestroyed;
                }
				RawImage[] rawImages = panel.gameObject.GetComponentsInChildren<RawImage> ();
				foreach(var image in rawImages) {
					image.material = m_matUnitDestroyed;
				}
                break;
            }
        }
    }

	protected void OnDisable() {
        UICombatEvents.OnUnitDestroyed -= OnUnitDestroyed;
        UICombatEvents.OnVehicleSelected -= OnVehicleSelected;
    }
	#endregion

	#region Public Functions
	public void Init() {
		// Get the vehicles from the CombatUnitManager.
		foreach(var unit in SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles) {
			AddPanel(unit);
		}

		// Hide the panels until we're ready to show them.
		m_rectTransform.anchoredPosition = m_rtHidePos;
    }

	private void Update() {
		// The refresh runs once, on the next Update after UpdateVehicleImagesAfterPause sets the
		// flag.
		if(m_updateVehicleImagesAfterPause) {
			if(m_panels != null) {
				for(int i = 0; i < m_panels.Count; i++) {
					if(m_panels[i] != null) {
						m_panels[i].UpdateVehicleImage();
					}
				}
			}
			m_updateVehicleImagesAfterPause = false;
		}
	}

	public void UpdateVehicleImagesAfterPause() {
		m_updateVehicleImagesAfterPause = true;
	}

	public CombatVehiclePanel CreatePanel(CombatVehicle vehicleRef) {
		GameObject newPanelGO = m_poolManager.GetPoolObject(m_poolID);
		DebugUtils.Assert(newPanelGO != null, "newPanelGO");
		DebugUtils.Assert(newPanelGO.GetComponent<RectTransform>() != null, "transform is null");
		DebugUtils.Assert(m_panelContainer != null, "m_panelContainer");
		// worldPositionStays false keeps the panel's local layout relative to the container.
		newPanelGO.GetComponent<RectTransform>().SetParent(m_panelContainer, false);

		CombatVehiclePanel vehiclePanel = newPanelGO.GetComponent<CombatVehiclePanel>();
		vehiclePanel.Init(vehicleRef);

		return vehiclePanel;
	}
		
	public void AddPanel(CombatVehicle vehicleRef) {
		AddPanel(CreatePanel(vehicleRef));
	}

	public void AddPanel(CombatVehiclePanel vehiclePanel) {

		// A panel already in the list is not repositioned, but the container is resized anyway.
		if(!m_panels.Contains(vehiclePanel)) {
			// Stacks downward: with height 100 and separation 10, the third panel (two already
			// listed) goes to y = -200 - 20 = -220.
			float yOffset = -1*PanelCount*m_panelHeight - PanelCount*m_separation;
			m_panels.Add(vehiclePanel);
			RectTransform panelRT = vehiclePanel.GetComponent<RectTransform>();
			panelRT.anchoredPosition = new Vector2(0,  yOffset);
		}

		ResizeContainer();
	}

	private void ArrangePanels() {
		for(int i = 0; i < m_panels.Count; i++) {
			// Applies the same stacking formula as AddPanel to every panel, by list index.
			float yOffset = -1*i*m_panelHeight - i*m_separation;
			RectTransform panelRT = m_panels[i].GetComponent<RectTransform>();
			panelRT.anchoredPosition = new Vector2(0,  yOffset);
		}
	}

	private void ResizeContainer() {
		// The height covers every panel plus the gaps between them: three 100-high panels with
		// separation 10 give 300 + 20 = 320.
		m_panelContainer.sizeDelta = new Vector2(m_panelContainer.rect.width, PanelCount*m_panelHeight + (PanelCount-1)*m_separation);
	}

    public void VehicleSelected(CombatVehicle vehicle) {
        // Dead vehicles can't be selected. Otherwise every friendly vehicle is deselected before
        // the given one is highlighted, so only one stays selected.
        if(vehicle.UnState == CombatUnit.UnitState.Alive) {
            foreach(var v in SingletonMono<CombatUnitManager>.Instance.FriendlyVehicles) {
                OnVehicleSelected(v, false);
                v.ShowAsSelected(false);
            }
            OnVehicleSelected(vehicle, true);
            vehicle.ShowAsSelected(true);
        }
    }

    public void ShowPanel(bool show) {
        // Cancelling first stops an earlier slide from fighting this one. Ignoring time scale lets
        // the 0.8 s slide run while the game is paused.
        LeanTween.cancel(m_rectTransform.gameObject);
        LeanTween.move(m_rectTransform, show ? m_rtOriginalPos : m_rtHidePos, 0.8f).setEase(LeanTweenType.easeOutQuad).setIgnoreTimeScale(true);
    }

	#endregion
}
