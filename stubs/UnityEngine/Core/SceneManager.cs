// Stand-in for UnityEngine.SceneManagement: the same host-registered scenes as Application.LoadLevel.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public partial struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
	}

	public static partial class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.QueueLoad(sceneName, mode == LoadSceneMode.Additive);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Engine.QueueLoad(sceneBuildIndex, mode == LoadSceneMode.Additive);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.QueueLoad(sceneName, mode == LoadSceneMode.Additive);
		public static Scene GetActiveScene() => new Scene { name = Engine.s_loadedLevelName, buildIndex = Engine.s_loadedLevel };
	}
}
