/*
 * Runs an incremental A* search over integer grid cells for one CombatUnit and turns the route it
 * finds into a smoothed list of world positions. PositionHashSet is a fixed-size open-addressing
 * set that holds the open and closed lists. m_pathBuffer stores every generated node, linked back
 * to its parent by From and, after FixupToPointers, forward by To. The expected order is
 * SetupSearch, PrepareExecution, then ExecuteSearch until Result leaves Running, then
 * CreatePathResult; after that, RefreshAgentIndex and PathResultBufferAt walk the result as the
 * unit moves. Step costs come from the shared PathGrid, plus avoidance of other agents and a
 * turning penalty.
 */
using UnityEngine;

/// <summary>
/// Has 4096 slots. A slot counts as free when its x equals MagicEmpty, and as a deleted entry when
/// it equals MagicRemoved.
/// </summary>
public class PositionHashSet
{
	const int Shift = 12;
	const int Size = 1 << Shift;
	const int Mask = Size - 1;
	const int Offset = 101;
	const int MaxIterations = 16;

	Position[] m_keys = new Position[Size];
	int MagicEmpty = -99999;
	int MagicRemoved = -99998;

	/// <summary>
	/// The array starts zeroed, so Clear must run first; otherwise the zeroed slots would read as
	/// stored (0,0) positions instead of empty ones.
	/// </summary>
	public PositionHashSet()
	{
		Clear();
	}

	public void Clear()
	{
		for (int i = 0; i < m_keys.Length; ++i)
		{
			m_keys[i].x = MagicEmpty;
		}
	}

	// Returns false only if no free slot was found
	public bool Insert(Position pos)
	{
		for (int k = 0; k < MaxIterations; ++k)
		{
			// The start slot mixes x and z, and each probe steps by 101, masked to 0..4095. For
			// example, (3,5) tries 197, then 298, then 399. Negative coordinates still land in
			// range because the mask keeps only the low 12 bits.
			int i = (pos.x * 64 + pos.z + k * Offset) & Mask;

			if (m_keys[i].x == MagicEmpty)
			{
				m_keys[i].x = pos.x;
				m_keys[i].z = pos.z;
				return true;
			}
			if (m_keys[i] == pos)
			{
				return true;
			}
		}

		// Runs after 16 probes find neither a free slot nor the same position; PathAgent reacts to
		// the false result by calling ClearPath.
		DebugUtils.DevAssert(false, "PositionHashSet size way too small");
		return false;
	}

	// Returns false only if the probe sequence ran out
	public bool Remove(Position pos)
	{
		// Returning true when an empty slot is reached means a position that was never stored
		// counts as removed.
		for (int k = 0; k < MaxIterations; ++k)
		{
			int i = (pos.x * 64 + pos.z + k * Offset) & Mask;

			if (m_keys[i].x == MagicEmpty)
			{
				return true;
			}

			if (m_keys[i] == pos)
			{
				// Marks the slot as removed rather than empty, so entries further along the same
				// probe chain stay reachable; Has and Remove stop at the first empty slot.
				m_keys[i].x = MagicRemoved;
				return true;
			}
		}

		DebugUtils.DevAssert(false, "PositionHashSet size way too small");
		return false;
	}

	public bool Has(Position pos)
	{
		for (int k = 0; k < MaxIterations; ++k)
		{
			int i = (pos.x * 64 + pos.z + k * Offset) & Mask;
			if (m_keys[i].x == MagicEmpty)
			{
				return false;
			}
			if (m_keys[i] == pos)
			{
				return true;
			}
		}

		DebugUtils.DevAssert(false, "PositionHashSet size way too small");
		return false;
	}

}

public struct Position
{
	public int x;
	public int z;

	public Position(int x, int z)
	{
		this.x = x;
		this.z = z;
	}

	public override string ToString()
	{
		return "(" + x + "," + z + ")";
	}

	public Vector3 AsVector3()
	{
		return new Vector3(x, 0, z);
	}

	/// <summary>
	/// Fits sqrt(dsq) with a quadratic around dsq 1. For example, dsq 1 gives 1, dsq 2 gives 1.39
	/// and dsq 4 gives 2.05, so the error grows as distances get larger.
	/// </summary>
	public static float FastDistance(Position p1, Position p2)
	{
		int d1 = (p1.x - p2.x);
		int d2 = (p1.z - p2.z);
		int dsq = (d1 * d1 + d2 * d2);

		// We're using polynomial approximation for sqrt here, meant for small integer distances.
		float dsqf = dsq - 1;
		return 1 + 0.41f * dsqf - 0.02f * dsqf * dsqf;
	}

	public static float Distance(Position p1, Position p2)
	{
		int d1 = (p1.x - p2.x);
		int d2 = (p1.z - p2.z);
		int dsq = (d1 * d1 + d2 * d2);
		return Mathf.Sqrt(dsq);
	}

	public override bool Equals(object obj)
	{
		Position c = (Position)obj;
		return (c.x == x && c.z == z);
	}

	public override int GetHashCode()
	{
		// Packs z into the upper bits. PositionHashSet computes its own slot index and doesn't
		// call this.
		return x + (z << 16);
	}

	public static Position operator +(Position a, Position b)
	{
		return new Position(a.x + b.x, a.z + b.z);
	}

	public static Position operator -(Position a, Position b)
	{
		return new Position(a.x - b.x, a.z - b.z);
	}


	public static bool operator ==(Position a, Position b)
	{
		return (a.x == b.x && a.z == b.z);
	}

	public static bool operator !=(Position a, Position b)
	{
		return (a.x != b.x || a.z != b.z);
	}
}

public struct PathDirection
{
	public Position pos;
	public float length;

	public PathDirection(int x, int z, float len)
	{
		pos.x = x;
		pos.z = z;

		length = len;
	}
}

/// <summary>
/// Represents one search node. From is the index of its parent in the path buffer, To is the index
/// of the next node on the final route, and -1 means none. m_costSoFar is the cost from the start,
/// and m_estimatedTotalCost adds the grid's estimate to the goal.
/// </summary>
public struct PathMove
{
	int m_from;
	int m_to;
	public Position m_pos;	//8 bytes
	public float m_costSoFar;
	public float m_estimatedTotalCost;

	public PathMove(Position pos)
	{
		m_pos = pos;
		m_from = -1;
		m_to = -1;
		m_costSoFar = 0;
		m_estimatedTotalCost = 0;
	}

	public void Init(Position pos)
	{
		m_pos = pos;
		m_from = -1;
		m_to = -1;
		m_costSoFar = 0;
		m_estimatedTotalCost = 0;
	}

	public int From
	{
		get
		{
			return m_from;
		}

		set
		{
			m_from = value;
		}
	}

	public int To
	{
		get
		{
			return m_to;
		}

		set
		{
			m_to = value;
		}
	}

}


public struct PathMoveResult
{
	public Vector3 m_pos;
	public float m_costSoFar;
}

public class PathAgent
{
	public enum AgentAvoidanceType
	{
		None,
		All,
		AllButNearGoal,
		Flying,
	}

	public enum PathResult
	{
		Running,
		Success,
		Failed,
	}

	public static TweakableBool sm_smoothAIPath = new TweakableBool("AI.Smooth AI Path", true);

	public const float BigGridCost = 100.0f;
	public const int BufferSize = 3 * 1024;
	public const int PathSize = 256;
	public const int MaxBlockers = 8;

	public PositionHashSet m_closedMoves = new PositionHashSet();
	public PositionHashSet m_openMoves = new PositionHashSet();

	public PathMove[] DebugPathBuffer { get { return m_pathBuffer; } }
	public int DebugPathBufferLast { get { return m_bufferLast; } }
	int m_bufferLast = 0;

	// This is an array of positions with smoothed directions
	int m_pathResultLength = 0;
	/// <summary>
	/// Counts the result points not yet passed; it is zero once PathReached is true.
	/// </summary>
	public int PathResultCount { get { return m_pathResultLength - m_pathResultIndex; } }

	AgentAvoidanceType m_agentAvoidanceType = AgentAvoidanceType.None;
	bool m_ignoreDirectionCost = false;

	int m_pathResultIndex;

	PathResult m_result;
	public PathResult Result { get { return m_result; } }

	int m_currentSearch;

	Vector3 m_startDir;
	Position m_posGoal;

	public Position DebugTarget { get { return m_posGoal; } }

	CombatUnit m_parent;
	public CombatUnit Parent { get { return m_parent; } }

	PathGrid m_pathGrid;

	PathMove[] m_pathBuffer = new PathMove[BufferSize];
	PathMoveResult[] m_pathResultBuffer = new PathMoveResult[PathSize];

	float m_invSpeedEstimate = 1.0f;

	Vector3 m_parentPosition;
	Vector3 m_parentForward;

	int m_ignoreBlockersCount;

	PathArea[] m_ignoreBlockers = new PathArea[MaxBlockers];

	public bool PathReached { get{ return m_pathResultIndex == m_pathResultLength; } }

	public float Radius { get; set; }
	public bool IsFlying { get; set; }
	public bool CollideWithBreakables { get; set; }

	public float SpeedEstimate
	{
		set
		{
			// Turns a speed into the factor CostToTime uses. For example, speed 5 gives 0.05, so
			// an accumulated cost of 40 maps to an arrival time of 2.
			m_invSpeedEstimate = 0.25f/value;
		}
	}

	public PathAgent(CombatUnit parent)
	{
		DebugUtils.Assert(parent != null, "must have combatUnit");
		DebugUtils.Assert(SingletonMono<PathGrid>.Created, "must have path grid");

		m_parent = parent;
		m_currentSearch = -1;
		m_result = PathResult.Failed;
		m_pathGrid = SingletonMono<PathGrid>.Instance;		
	}

	public void ClearPath()
	{
		m_pathResultIndex = 0;
		m_pathResultLength = 0;
		m_currentSearch = -1;
		m_result = PathResult.Failed;
	}

	/// <summary>
	/// Averages a node with up to two neighbours on each side, following From and To links, with
	/// weights that sum to 1. Where a link is -1 the node itself stands in, so at the start node
	/// the weights 0.1, 0.25 and 0.3 all fall on it. The To links must already be set by
	/// FixupToPointers.
	/// </summary>
	public Vector3 SmoothedPosInternal(int index)
	{
		if (!sm_smoothAIPath.Value)
		{
			return m_pathGrid.GridToVector3(m_pathBuffer[index].m_pos);
		}

		int from = m_pathBuffer[index].From;
		if (from == -1)
		{
			from = index;
		}

		int fromfrom = m_pathBuffer[from].From;
		if (fromfrom == -1)
		{
			fromfrom = from;
		}

		int to = m_pathBuffer[index].To;
		if (to == -1)
		{
			to = index;
		}

		int toto = m_pathBuffer[to].To;
		if (toto == -1)
		{
			toto = to;
		}

		Vector3 vFromFrom =  m_pathGrid.GridToVector3(m_pathBuffer[fromfrom].m_pos);
		Vector3 vFrom = m_pathGrid.GridToVector3(m_pathBuffer[from].m_pos);
		Vector3 vThis = m_pathGrid.GridToVector3(m_pathBuffer[index].m_pos);
		Vector3 vTo = m_pathGrid.GridToVector3(m_pathBuffer[to].m_pos);
		Vector3 vToTo = m_pathGrid.GridToVector3(m_pathBuffer[toto].m_pos);

		// Epic smooth formula
		return (vFromFrom*0.1f + vFrom*0.25f + vThis*0.3f + vTo*0.25f + vToTo*0.1f);
	}

	/// <summary>
	/// Resets both sets and makes the start cell node 0, the only node; the goal is compared by
	/// exact cell in ExecuteSearch.
	/// </summary>
	public void SetupSearch(Position posStart, Vector3 startDir, Position posGoal, AgentAvoidanceType agentAvoidanceType, bool ignoreDirectionCost)
	{
		m_closedMoves.Clear();
		m_openMoves.Clear();

		m_agentAvoidanceType = agentAvoidanceType;
		m_ignoreDirectionCost = ignoreDirectionCost;

		m_ignoreBlockersCount = 0;
		// Areas gathered for the start cell, and for the goal cell with AllButNearGoal, are passed
		// to every later GetGridCost call as areas to ignore.
		m_pathGrid.GetBlockers(ref m_ignoreBlockers, ref m_ignoreBlockersCount, posStart, -0.6f);

		if (agentAvoidanceType == AgentAvoidanceType.AllButNearGoal)
		{
			m_pathGrid.GetBlockers(ref m_ignoreBlockers, ref m_ignoreBlockersCount, posGoal, -0.6f);
		}

		m_startDir = startDir;

		m_posGoal = posGoal;

		m_currentSearch = -1;

		m_pathBuffer[0].Init(posStart);
		SetOpen(m_pathBuffer[0].m_pos);

		m_bufferLast = 1;

		m_result = PathResult.Running;
	}

	/// <summary>
	/// GetPosDir returns these flattened, normalized values, so they reflect the transform only as
	/// of the last call here.
	/// </summary>
	public void PrepareExecution()
	{
		m_parentPosition = m_parent.transform.position;
		m_parentPosition.y = 0;
		m_parentForward = m_parent.transform.forward;
		m_parentForward.y = 0;
		m_parentForward.Normalize();
	}

	public void ExecuteSearch(int steps)
	{
		// Perform A*

		if (m_result != PathResult.Running)
		{
			return;
		}

		// A steps value of -1 runs until success or failure. Otherwise at most steps nodes are
		// expanded, and the next call resumes while Result stays Running.
		for (int i = 0; i < steps || steps == -1; i++)
		{
			m_currentSearch = PopSmallestOpen();

			if (m_currentSearch == -1)
			{
				FixupToPointers();	// We must fix the to pointers, so we can see it in debug
				m_result = PathResult.Failed;
				return;
			}

			if (m_pathBuffer[m_currentSearch].m_pos == m_posGoal)
			{
				FixupToPointers();
				m_result = PathResult.Success;
				return;
			}
			else
			{
				// A false result means the node buffer is full. m_currentSearch is -1 when SetOpen
				// overflowed the hash set and ClearPath ran inside AddMovesToOpen.
				if (!AddMovesToOpen(m_currentSearch, m_posGoal) || m_currentSearch == -1)
				{
					FixupToPointers();
					m_result = PathResult.Failed;
					return;
				}
			}

			// Closes the node only after its neighbours are queued, so later expansions never
			// generate it again.
			SetClosed(m_pathBuffer[m_currentSearch].m_pos);
		}
	}

	/// <summary>
	/// Follows To links from node 0, copying up to 256 smoothed points and their costs. After
	/// Success this runs from the start cell to the goal.
	/// </summary>
	public void CreatePathResult()
	{
		m_pathResultIndex = 0;
		m_pathResultLength = 0;

		int index = 0;
		while (m_pathResultLength < PathSize && index != -1)
		{			
			m_pathResultBuffer[m_pathResultLength].m_pos = SmoothedPosInternal(index);
			m_pathResultBuffer[m_pathResultLength].m_costSoFar = m_pathBuffer[index].m_costSoFar;
			m_pathResultLength++;
			index = m_pathBuffer[index].To;
		}
	}

	public Vector3 PathResultBufferAt(int offset)
	{
		// Offsets past the end are clamped, so they return the last point.
		return m_pathResultBuffer[Mathf.Min(m_pathResultIndex + offset, m_pathResultLength - 1)].m_pos;
	}

	/// <summary>
	/// Walks the From links back from the last popped node to the start, writing each parent's To,
	/// so the route can be read forward from node 0.
	/// </summary>
	void FixupToPointers()
	{
		int index = m_currentSearch;
		if (index == -1)
		{
			return;
		}
		m_pathBuffer[index].To = -1;
		while (true)
		{
			int from = m_pathBuffer[index].From;
			if (from == -1)
			{
				return;
			}
			m_pathBuffer[from].To = index;
			index = from;
		}
	}

	// Moves is array of moves
	// lastMove is the last executed move
	// goal where we are trying to get to
	bool AddMovesToOpen(int move, Position goal)
	{
		// Each cell gets at most one node, because neighbours already open or closed are skipped.
		// The base cost is the cell cost times the step length; avoidance and turning costs are
		// added only when that base stays below BigGridCost.
		for (int i = 0; i < PathGrid.Directions.Length; i++)
		{
			PathDirection v = PathGrid.Directions[i];

			Position nextPos = m_pathBuffer[move].m_pos + v.pos;
			if (IsClosed(nextPos) || IsOpen(nextPos))
			{
				continue;
			}

			float skipThis = m_pathGrid.GetGridCost(nextPos, Radius, m_ignoreBlockers, m_ignoreBlockersCount, CollideWithBreakables) * v.length;

			// Seek other agents (if command)
			if (skipThis < BigGridCost)
			{
				if (m_agentAvoidanceType != AgentAvoidanceType.None)
				{
					float paarrivalTimeToGridPos = CostToTime(m_pathBuffer[move].m_costSoFar + skipThis);

					bool checkAvoidance = true;

					// With AllButNearGoal, avoidance is skipped within 2.5 cells of the goal. For
					// example, offset (2,1) has distance 2.24, which times 4 is 8.94, below 10.
					if (m_agentAvoidanceType == AgentAvoidanceType.AllButNearGoal)
					{
						// part of the formula in GetGridCost()
						if (Position.Distance(nextPos, m_posGoal) * 4 < 10)
						{
							checkAvoidance = false;
						}
					}

					if (checkAvoidance)
					{
						Vector3 gridPosDelta = new Vector3(v.pos.x, 0, v.pos.z);
						gridPosDelta.Normalize();

						skipThis += m_pathGrid.GetAvoidanceCost(nextPos, gridPosDelta, this, paarrivalTimeToGridPos, m_agentAvoidanceType) * v.length;
					}
				}

				if (!m_ignoreDirectionCost)
				{
					// Get bonus from direction traveling
					int fromfrom = m_pathBuffer[move].From;
					Vector3 moveDirection;
					if (fromfrom != -1)
					{
						Vector3 posFrom = m_pathGrid.GridToVector3(m_pathBuffer[fromfrom].m_pos);
						Vector3 posThis = m_pathGrid.GridToVector3(m_pathBuffer[move].m_pos);

						moveDirection = posThis - posFrom;
					}
					else
					{
						moveDirection = m_startDir;		// This was the starting direction, so this moves don't trigger any direction togglecost
					}
					skipThis += GetDirectionCost(moveDirection, v.pos) * v.length;
				}
			}

			float costThis = m_pathBuffer[move].m_costSoFar + skipThis;

			float estCost = costThis + m_pathGrid.EsimateCost(nextPos, goal);
			// The limit equals BufferSize; ExecuteSearch turns the false result into Failed.
			if (m_bufferLast >= 3 * 1024)
			{
				return false;
			}
			m_pathBuffer[m_bufferLast].m_pos = nextPos;
			m_pathBuffer[m_bufferLast].From = move;
			m_pathBuffer[m_bufferLast].m_costSoFar = costThis;
			m_pathBuffer[m_bufferLast].m_estimatedTotalCost = estCost;
			SetOpen(m_pathBuffer[m_bufferLast].m_pos);
			m_bufferLast++;
		}

		return true;
	}

	/// <summary>
	/// Charges 5 when the dot product of the headings is at most 0.342. Straight and 45° steps are
	/// free, while a 90° turn (dot 0) costs 5 times the step length. A zero heading never costs
	/// anything.
	/// </summary>
	float GetDirectionCost(Vector3 currentDir, Position nextDir)
	{
		if (currentDir == Vector3.zero)
		{
			return 0;
		}

		Vector3 posNext = m_pathGrid.GridToVector3(nextDir);
		if (Vector3.Dot(currentDir.normalized, posNext.normalized) > 0.342f) // 20 degree
		{
			// Close to same direction, no extra cost
			return 0;
		}
		else
		{
			// Cost of toggling direction
			return 5f;
		}
	}

	/// <summary>
	/// If the hash set overflows, ClearPath sets Result to Failed and m_currentSearch to -1.
	/// </summary>
	void SetClosed(Position p)
	{
		if (!m_closedMoves.Insert(p))
		{
			ClearPath();
		}
	}

	bool IsClosed(Position p)
	{
		return m_closedMoves.Has(p);
	}

	void SetOpen(Position p)
	{
		if (!m_openMoves.Insert(p))
		{
			ClearPath();
		}
	}

	void RemoveOpen(Position p)
	{
		if (!m_openMoves.Remove(p))
		{
			ClearPath();
		}
	}

	bool IsOpen(Position p)
	{
		return m_openMoves.Has(p);
	}

	/// <summary>
	/// Scans every node linearly for the lowest estimated total among those whose cell is still
	/// open; on ties the earliest index wins. The chosen cell is then removed from the open set.
	/// </summary>
	int PopSmallestOpen()
	{
		int index = -1;
		float smallest = float.MaxValue;
		for (int i = 0; i < m_bufferLast; i++)
		{
			if (IsOpen(m_pathBuffer[i].m_pos) && m_pathBuffer[i].m_estimatedTotalCost < smallest)
			{
				index = i;
				smallest = m_pathBuffer[i].m_estimatedTotalCost;
			}
		}

		if (index != -1)
		{
			RemoveOpen(m_pathBuffer[index].m_pos);
		}
		return index;
	}

	float CostToTime(float cost)
	{
		return cost * m_invSpeedEstimate;
	}

	public void GetPosDir(out Vector3 pos, out Vector3 dir)
	{
		pos = m_parentPosition;
		dir = m_parentForward;
	}

	/// <summary>
	/// Ray normalizes its direction, so dividing the dot product by the segment length gives a
	/// fraction along from→to. For example, with from (0,0,0), to (4,0,0) and the unit at (1,0,0),
	/// the value is 0.25 and the index advances. The index advances by at most one point per call.
	/// </summary>
	public void RefreshAgentIndex()
	{
		if (m_pathResultIndex >= m_pathResultLength - 1)
		{
			return;
		}

		// Comparing to the two locations we are currently trying to move to - for the time being
		Vector3 fromPoint = m_pathResultBuffer[m_pathResultIndex].m_pos;
		Vector3 toPoint = m_pathResultBuffer[m_pathResultIndex + 1].m_pos;

		// Ray from node 1 to node 2
		Ray ray = new Ray();

		Vector3 direction = (toPoint - fromPoint);
		ray.direction = direction;
		ray.origin = fromPoint;

		// Position of unit on 2D plane (Y-axis = 0)
		Vector3 unitPosition = ((Vector3)m_parent.transform.position).x0z();
		// CarPhysics and DronePhysics supply their own route position; when both are present,
		// DronePhysics wins because it is checked last.
		if (m_parent.GetComponent<CarPhysics>() != null)
		{
			unitPosition = m_parent.GetComponent<CarPhysics>().GetRoutePos();
		}
		if (m_parent.GetComponent<DronePhysics>() != null)
		{
			unitPosition = m_parent.GetComponent<DronePhysics>().GetRoutePos();
		}
		// Distance projection of unit onto our ray / distance of ray to node to node
		float unitProjectionOnRoute = Vector3.Dot(ray.direction, (unitPosition - ray.origin)) / direction.magnitude;

		// If the projection is not negative the unit has passed the node
		if (unitProjectionOnRoute >= 0)
		{
			// Moving on to the next node
			m_pathResultIndex++;
		}

		// So we always have the right starting direction if we have to replan.
		m_startDir = m_parent.transform.forward;
		m_startDir.y = 0;
		m_startDir.Normalize();
	}

}
