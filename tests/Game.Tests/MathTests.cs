using UnityEngine;
using Xunit;

public class MathTests : GameTest
{
	[Fact]
	public void DeltaAngleTakesTheShortWayRound()
	{
		Assert.Equal(20f, MathUtils.DeltaAngle(170f, -170f), 3);
		Assert.Equal(-20f, MathUtils.DeltaAngle(-170f, 170f), 3);
	}
}
