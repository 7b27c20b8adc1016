using UnityEngine;

// Asserts log an error and the game keeps running (as in a release build)
public static class DebugUtils
{
	private static string sm_assertString = string.Empty;

	// the failed asserts so far, one a line (shown by UIAssertText)
	public static string AssertString { get { return sm_assertString; } }

	public static void Assert(bool condition, string message)
	{
		if (!condition)
		{
			Fail("ASSERT: " + message);
		}
	}

	public static void DevAssert(bool condition, string message)
	{
		if (!condition)
		{
			Fail("DEV ASSERT: " + message);
		}
	}

	public static void AssertInEditor(bool condition, string message)
	{
		if (!condition && Application.isEditor)
		{
			Fail("EDITOR ASSERT: " + message);
		}
	}

	public static bool FloatAlmostEqual(float a, float b, float epsilon = 0.0001f)
	{
		return Mathf.Abs(a - b) <= epsilon;
	}

	public static bool Vector3X0ZAlmostEqual(Vector3 a, Vector3 b, float epsilon = 0.0001f)
	{
		return FloatAlmostEqual(a.x, b.x, epsilon) && FloatAlmostEqual(a.z, b.z, epsilon);
	}

	private static void Fail(string message)
	{
		sm_assertString += message + "\n";
		Debug.LogError(message);
	}
}
