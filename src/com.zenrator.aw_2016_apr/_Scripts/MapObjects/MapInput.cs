using System.Collections.Generic;

using UnityEngine;

public class MapInput : SingletonMono<MapInput>
{
	private enum FingerState
	{
		None,
		Dragging,
		CameraDragging
	}

	/// <summary>
	/// Map line prefab.
	/// </summary>
	[SerializeField] private GameObject m_mapLinePrefab;

	/// <summary>
	/// Finger state.
	/// </summary>
	private FingerState m_fingerState;

	private Vector3 m_touchOffset;

	/// <summary>
	/// Path that we're dragging. If null, there is no path.
	/// </summary>
	private List<MapNode> m_path;
	private int m_pathCost = -1;

	/// <summary>
	/// Map line object.
	/// </summary>
	private MapLine m_mapLine;

	/// <summary>
	/// Whether the convoy is being dragged.
	/// </summary>
	public bool DraggingConvoy
	{
		get
		{
			return m_fingerState == FingerState.Dragging;
		}
	}

	/// <summary>
	/// Default radius is 4, tweakable between 1 and 6.
	/// </summary>
	private static TweakableFloat sm_tweakableClickableRadius = new TweakableFloat("Map.Select Radius", 4.0f, 1.0f, 6.0f);

	/// <summary>
	/// Opacity of the line between source and dummy
	/// </summary>
	private float m_mapLineAlpha = 1.0f;

	protected override void Awake()
	{
		base.Awake();

		DebugUtils.Assert(m_mapLinePrefab != null, "MapLine prefab not linked");

		// create the map line and store it as reference
		GameObject mapLine = Utilities.InstantiateDynamicObject(m_mapLinePrefab, Vector3.zero);
		m_mapLine = mapLine.GetComponent<MapLine>();
		DebugUtils.Assert(m_mapLine != null, "MapLine not found");
	}

	protected void Start()
	{
		DebugUtils.Assert(MapNodeManager.Created, "map node manager not created");
	}

	protected void Update()
	{
		if (Camera.main == null)
		{
			return;
		}
		// While a popup shows, input is dropped and the finger state reset, so no drag carries
		// over.
		if (SingletonMono<UIMap>.Created && SingletonMono<UIMap>.Instance.HackIsShowingPopUp)
		{
			m_fingerState = FingerState.None;
			return;
		}

		const int fingerIndex = 0;
		Vector3 touchPos = MathUtils.TouchToGroundPlane(Camera.main.ScreenToViewportPoint(SingletonMono<CustomInput>.Instance.MousePosition));

		if (SingletonMono<CustomInput>.Instance.GetMouseButtonDown(fingerIndex))
		{
			HandleTouchStart(touchPos);
		}
		else if (SingletonMono<CustomInput>.Instance.GetMouseButtonUp(fingerIndex))
		{
			HandleTouchEnd(touchPos);
		}
		else if (SingletonMono<CustomInput>.Instance.GetMouseButton(fingerIndex))
		{
			HandleTouchMove(touchPos);
		}
	}

	private float m_touchStartTime;

	private void HandleTouchStart(Vector3 touchPos)
	{
		float clickableRadius = sm_tweakableClickableRadius.Value;
		// Squared comparison: a radius of 4 accepts touches within squared distance 16.
		if ((touchPos - SingletonMono<MapConvoy>.Instance.Position2D).sqrMagnitude < clickableRadius * clickableRadius)
		{
			CancelInvoke();

			MapMain.Instance.ClickSound();
			// When clicking the convoy, we can't have a target location
			m_fingerState = FingerState.Dragging;
			// The offset keeps the dragged point where the finger first grabbed the convoy.
			m_touchOffset = MapConvoy.Instance.Position2D - touchPos;
			m_touchStartTime = Time.unscaledTime;

		}
		else
		{
			m_fingerState = FingerState.None;
		}
	}

	public void HandleTouchMove(Vector3 pos)
	{
		// Dragging does nothing while the convoy is moving.
		if (m_fingerState == FingerState.Dragging)
		{
			if (MapConvoy.Instance.IsMoving)
			{
				return;
			}

			ConfigNode node = ConfigMap.Inst.GetNode(StateConvoy.Inst.CurrentNode);
			if (node == null)
			{
				return;
			}

			StatePOI statePOI = StatePointsOfInterest.Inst.FindByNode(StateConvoy.Inst.CurrentNode);
			if (statePOI != null)
			{
				// clicking a place where there's an ambush/treasure popup triggers it again (even if we dealt with it already)
				if (statePOI.POIType == POIType.ambush)
				{
					DebugUtils.Assert(node.NodeType == NodeType.Ambush, "node should be ambush");

					UIShowHide.AuxChangeLayout("ambushPopUp", true);

					MapConvoy.Instance.SetHelperRingGrayScale(1f);

					return;
				}
				else if (node.NodeType == NodeType.Ambush && statePOI.POIType == POIType.treasure)
				{
					UIShowHide.AuxChangeLayout("treasureRewardPopUp", true);

					MapConvoy.Instance.SetHelperRingGrayScale(1f);

					return;
				}
			}

			MapConvoy.Instance.SetHelperRingGrayScale(0f);

			MapNode start = MapNodeManager.Instance.FindNode(MapConvoy.Instance.GetRoute(0));
			// Closest valid node within 5 units of the dragged point.
			MapNode node2 = MapNodeManager.Instance.GetClosestValidNode(pos + m_touchOffset, 5f);
			Vector3 endpos = pos + m_touchOffset;

			if (start == node2)
			{
				m_path = null;
				MapConvoy.Instance.StopMove();
				m_mapLine.gameObject.SetActive(false);

				// oh, its us
				endpos = MapConvoy.Instance.transform.position;
				MapConvoy.Instance.SetHelperRingPosition(MapConvoy.Instance.transform.position);
			}
			else if (node2 == null)
			{
				m_path = null;
				MapConvoy.Instance.StopMove();
				m_mapLine.gameObject.SetActive(true);

				MapConvoy.Instance.SetHelperRingPosition(MapConvoy.Instance.transform.position);
			}
			else
			{
				m_mapLine.gameObject.SetActive(true);
				// A new path is computed only when the end node changes, not every frame.
				if (m_path == null || m_path.Last() != node2)
				{
					MapConvoy.Instance.StopMove();
					m_path = MapNodeManager.Instance.GetPath(start, node2, out m_pathCost);
				}
			}

			if (m_path != null && m_path.Count > 1)
			{
				MapConvoy.Instance.SetRoute(m_path, m_pathCost);
				endpos = m_path.Last().transform.position;
			} 
			else
			{
				MapConvoy.Instance.StopMove();
			}

			if (m_path != null && m_path.Count > 1)
			{
				// start fading when we have a valid path
				MapConvoy.Instance.SetHelperRingPosition(endpos);

				// Alpha drops 2 per second, so the line fades out 0.5 s after a valid path
				// appears.
				m_mapLineAlpha = Mathf.Max(0f, m_mapLineAlpha - 2f * Time.deltaTime);
			}
			else
			{
				m_mapLineAlpha = 1f;
			}

			m_mapLine.DrawLine(start.gameObject.transform.position, endpos, m_mapLineAlpha);

			// Within 0.2 of the screen edge the camera moves toward the finger. The step is capped
			// at 0.06 * 5.
			float scrollAmount = SingletonMono<CameraManager>.Instance.PositionNearEdge(pos, 0.2f);
			if (scrollAmount > 0f)
			{
				SingletonMono<CameraManager>.Instance.MoveTowards(pos, 0.06f * Mathf.Min(scrollAmount, 5f));
			}
		}
	}

	private void HandleTouchEnd(Vector3 touchPos)
	{
		float clickMaxTime = 0.4f;

		if (m_fingerState == FingerState.Dragging)
		{
			if (m_path == null || m_path.Count == 0)
			{
				// check if we have a pop that we need to deal with... or if maybe we're almost starting to drag, and we want to trigger a convoy select click event
				if (Time.unscaledTime - m_touchStartTime < clickMaxTime) // clicking here does not take into account touch move
				{
					ConvoyClicked();
				}
			}
		}


		// Releasing with a path of two or more nodes starts the move. A refused move is still
		// stored by StartMove.
		if (m_path != null && m_path.Count > 1)
		{
			MapMain.Instance.ClickSound();
			if (!MapConvoy.Instance.StartMove(m_path, m_pathCost))
			{
				// we're out of gas... get to a starting point
				MapConvoy.Instance.SetHelperRingPosition(MapConvoy.Instance.transform.position);
				m_mapLine.gameObject.SetActive(false);
			}
			else
			{
				MapConvoy.Instance.SetRoute(m_path, m_pathCost);
			}

			// Runs after both branches, so the ring ends at the path's last node even when the
			// move was refused.
			MapConvoy.Instance.SetHelperRingPosition(m_path.Last().transform.position);

			m_path = null;
		}

		m_fingerState = FingerState.None;
		// Equal points give zero dashes, so this only clears the mesh.
		m_mapLine.DrawLine(Vector3.zero, Vector3.zero, 1.0f);
	}

	private void DisableTargetRing()
	{
		// The target is only hidden when no finger is down.
		if (m_fingerState == FingerState.None)
		{
			m_mapLine.ShowTarget(Vector3.zero, false, true);
		}
	}

	/// <summary>
	/// Convoy was clicked - can use select stuff now
	/// </summary>
	private void ConvoyClicked()
	{
		// Ignored while moving. Otherwise the click goes to the node at route index 0.
		if (!MapConvoy.Instance.IsMoving)
		{
			MapMain.Instance.ClickSound();

			MapNode node = MapNodeManager.Instance.FindNode(MapConvoy.Instance.GetRoute(0));
			node.ItemClicked();
		}
	}
}
