using UnityEngine;
using Xunit;

public class AITests : GameTest
{
	static PathClient Client(Vector3 start)
	{
		new GameObject("Path", typeof(PathGrid), typeof(PathManager), typeof(ObjectPoolManager), typeof(CombatUnitManager));
		GameObject unit = new GameObject("Unit", typeof(BoxCollider), typeof(CombatUnit));
		unit.transform.position = start;
		unit.transform.forward = Vector3.right;
		return PathManager.Instance.RegisterClient(unit.GetComponent<CombatUnit>(), 10f, 2f, false, false, false);
	}

	static PathArea Wall(float x, float z, float halfWidth, float halfHeight)
	{
		PathArea area = new GameObject("Wall", typeof(PathArea)).GetComponent<PathArea>();
		area.transform.position = new Vector3(x, 0, z);
		area.Width = halfWidth;
		area.Height = halfHeight;
		area.UpdatePosition();
		return area;
	}

	static PathAgent.PathResult Search(PathClient pc, Vector3 goal)
	{
		pc.SetupSearch(goal);
		Assert.True(EngineHost.RunUntil(() => pc.Result != PathAgent.PathResult.Running, 20f, realTime: false));
		return pc.Result;
	}

	[Fact]
	public void PathFindingDrivesRoundAWall()
	{
		PathClient pc = Client(new Vector3(40, 0, 100));
		PathArea wall = Wall(80, 100, 2, 24);
		Vector3 goal = new Vector3(120, 0, 100);

		Assert.Equal(PathAgent.PathResult.Success, Search(pc, goal));
		bool round = false;
		for (int i = 0; i < pc.PathResultCount; i++)
		{
			Vector3 p = pc.PathResultBufferAt(i);
			Assert.False(wall.Contains(p), "path crosses the wall at " + p);
			round |= Mathf.Abs(p.z - 100) > 24;
		}
		Assert.True(round);
		Assert.True(pc.PathResultBufferAt(pc.PathResultCount).XZDistance(goal) < 2f);
	}

	[Fact]
	public void PathFindingReportsNoneIntoAWalledYard()
	{
		PathClient pc = Client(new Vector3(40, 0, 100));
		Wall(100, 80, 20, 2);
		Wall(100, 120, 20, 2);
		Wall(80, 100, 2, 20);
		Wall(120, 100, 2, 20);

		Assert.Equal(PathAgent.PathResult.Failed, Search(pc, new Vector3(100, 0, 100)));
		Assert.Equal(0, pc.PathResultCount);
	}
}
