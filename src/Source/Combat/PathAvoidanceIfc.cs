using UnityEngine;

// What a unit tells the path avoidance: where it stands and faces, its size, and where it wants to go
public interface PathAvoidanceIfc
{
	Vector3 Pos { get; }
	Vector3 Dir { get; }
	float Radius { get; }
	bool WantedPos(out Vector3 pos, out Vector3 dir, out bool reverse);
}
