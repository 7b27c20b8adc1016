using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles all functionality of the in-game convoy.
/// </summary>
public class MapConvoy : SingletonMono<MapConvoy>
{
	#region general

	/// <summary>
	/// Position of the helper ring.
	/// </summary>
	[SerializeField] private GameObject m_helperRing;

	/// <summary>
	/// Ambush prefab.
	/// </summary>
	[SerializeField] private GameObject m_prefabAmbushExplosion;

	/// <summary>
	/// Treasure object.
	/// </summary>
	[SerializeField] private GameObject m_prefabTreasureExplosion;

	/// <summary>
	/// Cost of the whole route.
	/// </summary>
	private int m_routeCost;

	/// <summary>
	/// Gets the route cost.
	/// </summary>
	public int RouteCost { get { return m_routeCost; } }

	/// <summary>
	/// Progress between the current and the next node.
	/// </summary>
	private float m_moveDelta;

	/// <summary>
	/// Gets the move delta.
	/// </summary>
	public float MoveDelta { get { return m_moveDelta; } }

	/// <summary>
	/// Layer mask cache for the terrain.
	/// </summary>
	private int m_terrainLayerMask;

	/// <summary>
	/// Whether the convoy is moving or not.
	/// </summary>
	private bool m_moving;

	#endregion general

	#region route drawing

	/// <summary>
	/// List of nodes inside the route.
	/// </summary>
	private List<string> m_route = new List<string>();

	/// <summary>
	/// Smooth map route line object.
	/// </summary>
	private MapRouteLine m_mapRouteLine;

	/// <summary>
	/// List of points inside the route line.
	/// </summary>
	private List<Vector3> m_rlPoints = new List<Vector3>();

	/// <summary>
	/// Index at which we start eating up the dashes.
	/// </summary>
	private int m_rlStart;

	#endregion route drawing

	/// <summary>
	/// Position of the convoy in 2D (xz plane)
	/// </summary>
	public Vector3 Position2D
	{
		get
		{
			return transform.position.x0z();
		}
	}

	/// <summary>
	/// Whether we are about to arrive at the last node
	/// </summary>
	private bool m_aboutToArrive;

	public bool IsMoving { get { return m_moving; } }

	private bool m_initialArrival;

	/// <summary>
	/// Visual representation of the convoy in the world.
	/// </summary>
	private GameObject m_convoy;
	private string m_convoyVehicleID = string.Empty;
	private string m_convoyWeaponID = string.Empty;

	protected override void Awake()
	{
		base.Awake();
		m_mapRouteLine = Utilities.InstantiateDynamicAsset(UIPaths.MAP_PREFABS + UIPaths.PrefabMapRouteLine, Vector3.zero, Quaternion.identity).GetComponent<MapRouteLine>();

		DebugUtils.Assert(m_helperRing != null, "m_helperRing is null");
		DebugUtils.Assert(m_prefabAmbushExplosion != null, "m_prefabAmbushExplosion");
		DebugUtils.Assert(m_prefabTreasureExplosion != null, "m_prefabTreasureExplosion");

		// make the helper ring bigger if we run on iPad
		if (SingletonMonoPersistent<GameApplication>.Created && SingletonMonoPersistent<GameApplication>.Instance.IsiPadPro == true)
		{
			m_helperRing.transform.localScale = m_helperRing.transform.localScale * 1.5f;
		}
	}

	protected void OnEnable()
	{
		m_pendingPath = null;
		m_pendingDestination = null;

		UIMapEvents.OnSettingsChanged += OnSettingsChanged;
	}

	protected void OnDisable()
	{
		UIMapEvents.OnSettingsChanged -= OnSettingsChanged;
	}

	/// <summary>
	/// Index 0 is the node the convoy stands on, or the one it is leaving while moving.
	/// Out-of-range indices throw.
	/// </summary>
	public string GetRoute(int index)
	{
		return m_route[index];
	}

	/// <summary>
	/// Never empty after Start, because ClearRoute and RemoveFirstRoute always keep entry 0.
	/// </summary>
	public string GetLastRoute()
	{
		return m_route.Last();
	}

	public int GetRouteCount()
	{
		return m_route.Count;
	}

	/// <summary>
	/// Resets to the single entry at index 0, zeroes the cost, hides the route line, and puts the
	/// ring back under the convoy without gray.
	/// </summary>
	private void ClearRoute()
	{
		SetHelperRingPosition(transform.position);
		m_helperRing.GetComponent<Renderer>().material.SetFloat("_GrayScale", 0.0f);
		m_routeCost = 0;

		m_mapRouteLine.gameObject.SetActive(false);

		// keep current node (to-be current node if moving) in our path
		if (m_route.Count > 1)
		{
			m_route.RemoveRange(1, m_route.Count - 1);
		}
	}

	/// <summary>
	/// route length in world units
	/// </summary>
	public float RouteLength()
	{
		// Sums XZ distances between consecutive route nodes. A route with zero or one entry gives
		// 0.
		float length = 0.0f;
		if (m_route.Count > 0)
		{
			MapNode prevNode = MapNodeManager.Instance.FindNode(m_route[0]);
			for (int i = 1; i < m_route.Count; i++)
			{
				MapNode node = MapNodeManager.Instance.FindNode(m_route[i]);
				length += prevNode.transform.position.XZDistance(node.transform.position);

				prevNode = node;
			}
		}
		return length;
	}

	/// <summary>
	/// Remove first route, does not remove if route count is 1
	/// </summary>
	public void RemoveFirstRoute()
	{
		// Keeps the list from becoming empty, so GetRoute(0) stays valid.
		if (m_route.Count > 1)
		{
			m_route.RemoveAt(0);
		}
	}

	/// <summary>
	/// Use this for initialization
	/// </summary>
	protected void Start()
	{
		DebugUtils.Assert(MapNodeManager.Created, "map node manager not creaded");

		// add current node to our path, place ourselves on it
		m_route.Add(StateConvoy.Inst.CurrentNode);


		GameObject node = GameObject.Find(StateConvoy.Inst.CurrentNode);
		DebugUtils.Assert(node != null, "game object for convoy current node is null: " + StateConvoy.Inst.CurrentNode);
		transform.position = node.transform.position;

		// cache the layer
		m_terrainLayerMask = 1 << LayerMask.NameToLayer(UIPaths.LayerTerrain);

		RaycastHit hit;
		// The ray starts 50 units above and reaches 100 down, so ground up to 50 units above or
		// below is found. On a miss the node position is kept.
		if (Physics.Raycast(new Ray(transform.position + Vector3.up * 50.0f, Vector3.down), out hit, 100.0f, m_terrainLayerMask))
		{
			transform.position = hit.point;
		}

		ExhaustSmoke(false);

		// The ring pulses to 1.15x its scale and back, 0.7 s each way, forever.
		LeanTween.scale(m_helperRing, m_helperRing.transform.localScale * 1.15f, 0.7f).setEase(LeanTweenType.easeInOutSine).setRepeat(-1).setLoopPingPong();

		OnSettingsChanged();
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	protected void Update()
	{
		// trigger the end immediately since we don't have to be at the first node
		if (!m_initialArrival)
		{
			// Fires once, on the first frame, for the start node, with the flag set to true.
			UIMapEvents.NotifyAboutToArriveAtNode(GetRoute(0), true);
			m_initialArrival = true;
		}

		// create the convoy vehicle and refresh it every few frames
		if (m_convoy == null || (Time.frameCount & 0xf) == 0)
		{
			// Runs when the vehicle is missing, or every 16th frame (frameCount & 0xf == 0). The
			// current object and both ids are passed in for reuse.
			m_convoy = AssetLoader.InstantiateConvoyVehicle(m_convoy, ref m_convoyVehicleID, ref m_convoyWeaponID);
		}


		Move();
	}

	public void OnSettingsChanged()
	{
		// ugly, we update outline shader here, usually the object wouldn't have it, but we do since 3.3, and we need it for the clicking
		var allRenderers = GetComponentsInChildren<Renderer>();
		foreach (var renderer in allRenderers)
		{
			var allMaterials = renderer.materials;
			foreach (var material in allMaterials)
			{
				if (material.shader.name.Contains("Outline"))
				{
					// Width scales linearly with SelectRadius. At 18 it is 0.0004; at 36 it is
					// 0.0008.
					material.SetFloat("_Outline", 0.0004f * SingletonMonoPersistent<GameApplication>.Instance.SelectRadius / 18);
				}
			}
		}
	}

	/// <summary>
	/// Performs the actual movement of the convoy between the nodes.
	/// </summary>
	private void Move()
	{
		MapNode curNode = MapNodeManager.Instance.FindNode(GetRoute(0));

		// While idle, entry 0 is resynced to the stored current node, but only when the command
		// queue is empty. The convoy then snaps to that node on the ground.
		if (!m_moving)
		{
			//if we're not moving, we can disregard the route. Just move us back to where we are.
			if (m_route[0] != StateConvoy.Inst.CurrentNode && !GameCommandQueue.Instance.HasCommands())
			{
				// Sometimes the convoy and the path we're drawing, but not moving, don't match with the current node, so we force it.
				m_route[0] = StateConvoy.Inst.CurrentNode;
			}

			transform.position = curNode.Position2D;
			RaycastHit hit;
			if (Physics.Raycast(new Ray(transform.position + Vector3.up * 50.0f, Vector3.down), out hit, 100.0f, m_terrainLayerMask))
			{
				transform.position = hit.point;
			}

			ExhaustSmoke(false);

			SetHelperRingPosition(transform.position);
			m_moveDelta = 0;
		
			return;
		}

		// Movement needs at least two route entries. When only one remains after arrival, StopMove
		// clears m_moving.
		MapNode nextNode = MapNodeManager.Instance.FindNode(GetRoute(1));

		DebugUtils.Assert(nextNode != null, "this shouldn't happen, no next");
		MapNodeConnection route = MapNodeManager.Instance.FindConnection(GetRoute(0), GetRoute(1));
		DebugUtils.Assert(route != null, "this shouldn't happen! no route: " + GetRoute(0) + " -> " + GetRoute(1));

		// get the position
		Vector3 newPos;
		Vector3 dir;
		// m_moveDelta runs from 0 to 1 along the spline, measured from curNode.
		route.Spline.GetPosDir(curNode.ID, m_moveDelta, out newPos, out dir);
		RaycastHit rayHit;
		if (Physics.Raycast(new Ray(newPos + Vector3.up * 50.0f, Vector3.down), out rayHit, 100.0f, m_terrainLayerMask))
		{
			newPos.y = rayHit.point.y;
		}

		transform.position = newPos;

		// always look in the direction we're heading
		Quaternion dirRot = Quaternion.LookRotation(dir);
		// Turning is capped at BigMapConvoyRotSpeed degrees per second.
		transform.rotation = Quaternion.RotateTowards(transform.rotation, dirRot, ConfigConsts.Inst.BigMapConvoyRotSpeed * Time.deltaTime);

		// don't move forward if turning too much
		float distance = (nextNode.Position2D - curNode.Position2D).magnitude;

		// The speed factor falls from 1 towards 0 as the heading error grows from 10 to 90
		// degrees. Clamp01 keeps it within range.
		float angleSpeedReduction = MathUtils.LerpTo(10.0f, 90.0f, Vector3.Angle(transform.forward, dir), 1.0f, 0.0f);
		angleSpeedReduction = Mathf.Clamp01(angleSpeedReduction);
		// Dividing by segment length makes the crossing time proportional to that length. With a
		// speed of 5 and a distance of 20, delta grows 0.25 per second, so the segment takes 4 s.
		float speedMult = ConfigConsts.Inst.BigMapConvoySpeed / distance * angleSpeedReduction;

		// check if we will hit an ambush and stop a bit earlier if needed
		bool isAmbush = false;
		if (GetRouteCount() > 1)
		{
			ConfigNode configNode = ConfigMap.Inst.GetNode(GetRoute(1));
			if (configNode != null)
			{
				if (configNode.NodeType == NodeType.Ambush)
				{
					isAmbush = true;
				}
			}
		}

		// Scaling by the fraction left slows the approach to an ambush node. At 0.9 done, speed is
		// 10%.
		if (isAmbush && GameCommandQueue.Instance.HasCommands())
		{
			// when on a command queue, make it a little bit slower by multiplying by fraction left
			speedMult *= (1 - m_moveDelta);
		}

		// increment the move delta
		m_moveDelta += Time.deltaTime * speedMult;

		// An ambush or treasure only triggers when no commands are queued. The route is trimmed
		// and delta reset, so the arrival check below does not fire again.
		if (isAmbush && (!GameCommandQueue.Instance.HasCommands()) && m_moveDelta >= 1.0f)
		{
			// check if we arrived at an ambush or a treasure
			StatePOI statePOI = StatePointsOfInterest.Inst.FindByNode(GetRoute(1));
			if (statePOI != null)
			{
				if (statePOI.POIType == POIType.ambush)
				{
					RemoveFirstRoute();
					m_moveDelta = 0f;
					StopMove();
					StartCoroutine(Ambush());
				}

				if (statePOI.POIType == POIType.treasure)
				{
					RemoveFirstRoute();
					m_moveDelta = 0f;
					StopMove();
					StartCoroutine(Treasure());
				}
			}
		}

		// Reaching the next node drops the old one. The move stops once only the destination
		// remains.
		if (m_moveDelta >= 1.0f)
		{
			RemoveFirstRoute();
			m_moveDelta = 0;

			if (GetRouteCount() == 1)
			{
				StopMove();
			}
		}

		EatRoute();

		// notify near end point that we're about to arrive
		if (m_route.Count <= 3 && !m_aboutToArrive)
		{
			// Fires once per move, when three or fewer entries remain. StartMove resets the flag.
			m_aboutToArrive = true;
			UIMapEvents.NotifyAboutToArriveAtNode(GetLastRoute(), false);
		}

		ExhaustSmoke(true);
	}
	

	/// <summary>
	/// After 1 s, the popup opens only if the current node still has a point of interest.
	/// </summary>
	private System.Collections.IEnumerator Ambush()
	{
		// get our explosion and then stop the route
		Utilities.InstantiateDynamicObject(m_prefabAmbushExplosion, transform.position, Quaternion.identity);
		SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.Ambush, 1.0f);
		yield return new WaitForSeconds(1.0f);
		if (StatePointsOfInterest.Inst.FindByNode(StateConvoy.Inst.CurrentNode) != null)
		{
			UIShowHide.AuxChangeLayout("ambushPopUp", true);
		}
	}

	private System.Collections.IEnumerator Treasure()
	{
		// get our explosion and then stop the route
		Utilities.InstantiateDynamicObject(m_prefabTreasureExplosion, transform.position, Quaternion.identity);
		SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.UI, AudioID.Treasure, 1.0f);
		yield return new WaitForSeconds(1.0f);
		if(StatePointsOfInterest.Inst.FindByNode(StateConvoy.Inst.CurrentNode) != null)
		{
			UIShowHide.AuxChangeLayout("treasureRewardPopUp", true);
		}
	}

	/// <summary>
	/// Checks consecutive route pairs in either direction.
	/// </summary>
	public bool IsInRoute(string nodeA, string nodeB)
	{
		for (int i = 0; i < GetRouteCount() - 1; ++i)
		{
			if (GetRoute(i) == nodeA && (GetRoute(i + 1) == nodeB))
			{
				return true;
			}
			else if (GetRoute(i) == nodeB && (GetRoute(i + 1) == nodeA))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Matches only the segment being driven, in either direction.
	/// </summary>
	public bool IsFirstRoute(string nodeA, string nodeB)
	{
		if(GetRouteCount() < 2)
		{
			return false;
		}
		if ((GetRoute(0) == nodeA && GetRoute(1) == nodeB))
		{
			return true;
		}
		else if ((GetRoute(0) == nodeB && GetRoute(1) == nodeA))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Sets the route.
	/// This will cache the route line points as well.
	/// </summary>
	/// <param name="path">Path.</param>
	/// <param name="cost">Cost.</param>
	public void SetRoute(List<MapNode> path, int cost)
	{
		// path[0] is taken to be the convoy's node. It is skipped, and the convoy's own position
		// becomes the first line point.
		m_rlPoints.Clear();
		m_rlStart = 0;

		ClearRoute();

		m_routeCost = cost;
		if (path == null || path.Count == 0)
		{
			// we may have just cleared path
			return;
		}

		// cache the xy position of the player and push it as first entry
		m_rlPoints.Add(transform.position);

		// start with the second one, or else the route might get funny
		for (int i = 1; i < path.Count; ++i)
		{
			MapNode node = path[i];
			m_route.Add(node.ID);

			// clamp the spline so it doesn't have little weird knobs
			int start, end;
			// A connection between consecutive path nodes is assumed to exist.
			MapNodeConnection connection = MapNodeManager.Instance.FindConnection(path[i - 1].ID, node.ID);
			// If the connection runs toward this node, its points are walked forward, dropping
			// both end points. Otherwise they are walked backward: the end point is kept only on
			// the first segment, and point 0 only on the last segment.
			if (connection.NodeB == node.ID)
			{
				start = 1;
				end = connection.Spline.LinePoints.Count - 1;
				for (int k = start; k < end; ++k)
				{
					m_rlPoints.Add(connection.Spline.LinePoints[k]);
				}
			}
			else
			{
				start = (i == 1) ? connection.Spline.LinePoints.Count - 1 : connection.Spline.LinePoints.Count - 2;
				end = (i == (path.Count - 1)) ? 0 : 1;
				for (int k = start; k >= end; --k)
				{
					m_rlPoints.Add(connection.Spline.LinePoints[k]);
				}
			}
		}

		m_mapRouteLine.SetHeightOffset(0.1f);
		m_mapRouteLine.CreateLine(m_rlPoints);
		m_mapRouteLine.UpdateLine(0);
		m_mapRouteLine.gameObject.SetActive(true);

		// The line and ring turn gray only when the cost exceeds fuel and the convoy is not
		// moving.
		if (cost > StateManager.Instance.StateData.Convoy.Fuel && !m_moving)
		{
			m_mapRouteLine.GetComponent<Renderer>().material.SetFloat("_GrayScale", 1f);
			m_helperRing.GetComponent<Renderer>().material.SetFloat("_GrayScale", 1f);
		}
		else
		{
			m_mapRouteLine.GetComponent<Renderer>().material.SetFloat("_GrayScale", 0f);
			m_helperRing.GetComponent<Renderer>().material.SetFloat("_GrayScale", 0f);
		}
	}

	/// <summary>
	/// Eats up the route which the convoy drove past
	/// </summary>
	private void EatRoute()
	{
		// Scanning starts at m_rlStart. Each point within 0.5 units advances the start, and the
		// scan stops once distances begin to grow, so m_rlStart only increases.
		float minDist = float.MaxValue;
		for (int i = m_rlStart; i < m_rlPoints.Count; ++i)
		{
			float distance = transform.position.XZDistance(m_rlPoints[i]);
			if (distance < 0.5f)
			{
				m_rlStart++;
			}

			if (distance > minDist)
			{
				break;
			}
			minDist = distance;
		}

		m_mapRouteLine.UpdateLine(m_rlStart);
	}

	private List<MapNode> m_pendingPath;
	private int m_pendingCost;
	private MapNode m_pendingDestination;

	/// <summary>
	/// Starts the movement towards a target path. This will check for fuel level.
	/// </summary>
	/// <returns><c>true</c>, if move was started, <c>false</c> otherwise.</returns>
	/// <param name="path">Path.</param>
	/// <param name="cost">Cost.</param>
	public bool StartMove(List<MapNode> path, int cost)
	{
		// The destination is kept even when the move succeeds. An empty path stores null.
		m_pendingDestination = (path.Count > 0) ? path.Last() : null;

		// If fuel is short, the path is stored for TryCompletePendingMove, the route is cleared
		// and the popup shown. No command is issued.
		if (cost > StateManager.Instance.StateData.Convoy.Fuel)
		{
			m_pendingPath = path;
			m_pendingCost = cost;

			ClearRoute();

			AnalyticsHub.LogTutorialCompleted("track.fuel_popup.convoy_out_of_fuel");
			UIShowHide.AuxChangeLayout("outOfFuel", true);
			return false;
		}

		GameMoveConvoyCommand.DoIt(path, cost);

		m_aboutToArrive = false;

		m_moving = true;
		return true;
	}

	/// <summary>
	/// A stored path is used as-is once fuel covers it. Otherwise a new path is planned from the
	/// current node to the stored destination.
	/// </summary>
	public void TryCompletePendingMove()
	{
		if (m_pendingPath != null && m_pendingCost <= StateManager.Instance.StateData.Convoy.Fuel)
		{
			// we can start a new move, hooray!
			if (StartMove(m_pendingPath, m_pendingCost))
			{
				SetRoute(m_pendingPath, m_pendingCost);
			}

			m_pendingPath = null;
		}
		else if (m_pendingDestination != null)
		{
			// recalculate the route from the current node to the pending destination
			int routeCost;
			List<MapNode> route = MapNodeManager.Instance.GetPath(MapNodeManager.Instance.FindNode(StateConvoy.Inst.CurrentNode), m_pendingDestination, out routeCost);
			if (route != null && route.Count > 1)
			{
				// A route with fewer than two nodes is not started.
				if (!StartMove(route, routeCost))
				{
					// this basically got blocked again, set the destination to nil
					m_pendingDestination = null;
				}
				else
				{
					SetRoute(route, routeCost);
				}
				// set the ring AFTER SetRoute to ensure it isn't broken.
				SetHelperRingPosition(route.Last().transform.position);
			}
		}
	}

	/// <summary>
	/// Sets the helper ring position. This is used as a target ring indicator on the field
	/// </summary>
	public void SetHelperRingPosition(Vector3 pos)
	{
		// Runs on every call, before the position is set.
		Utilities.ConvertToDynamicObject(m_helperRing);
		m_helperRing.transform.position = pos;
	}

	/// <summary>
	/// Sets the helper ring gray scale.
	/// </summary>
	/// <param name="gray">Gray.</param>
	public void SetHelperRingGrayScale(float gray)
	{
		m_helperRing.GetComponent<Renderer>().material.SetFloat("_GrayScale", gray);
	}

	/// <summary>
	/// Stops the move.
	/// </summary>
	public void StopMove()
	{
		// The route is cleared with the moving flag already off.
		m_moving = false;

		ClearRoute();
	}

	private void ExhaustSmoke(bool enable)
	{
	}
}
