// Stand-in for UnityEngine.Time: fed by EngineHost.Frame.
namespace UnityEngine
{
	public partial class Time
	{
		internal static float s_time, s_fixedTime, s_unscaledTime, s_deltaTime, s_unscaledDeltaTime, s_fixedDeltaTime = 0.02f;
		internal static bool s_inFixed;
		static float s_timeScale = 1f;

		public static float time => s_inFixed ? s_fixedTime : s_time;
		public static float deltaTime => s_inFixed ? s_fixedDeltaTime : s_deltaTime;
		public static float unscaledTime => s_unscaledTime;
		public static float unscaledDeltaTime => s_unscaledDeltaTime;
		public static float realtimeSinceStartup => s_unscaledTime;
		public static int frameCount { get; private set; }
		public static float timeScale { get => s_timeScale; set => s_timeScale = value < 0f ? 0f : value; }
		public static float fixedDeltaTime { get => s_fixedDeltaTime; set => s_fixedDeltaTime = value < 1e-4f ? 1e-4f : value; }

		internal static void Advance(float dt)
		{
			s_unscaledDeltaTime = dt;
			s_unscaledTime += dt;
			s_deltaTime = dt * s_timeScale;
			s_time += s_deltaTime;
			frameCount++;
		}
		internal static void Reset()
		{
			s_time = s_fixedTime = s_unscaledTime = s_deltaTime = s_unscaledDeltaTime = 0f;
			s_fixedDeltaTime = 0.02f; s_timeScale = 1f; s_inFixed = false; frameCount = 0;
		}
	}
}
