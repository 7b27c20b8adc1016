using UnityEngine;

// Base of the scene's single components: Instance is the one that woke up, else the one found in the scene
public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T sm_instance;

	public static T Instance
	{
		get
		{
			if (sm_instance == null)
			{
				sm_instance = FindObjectOfType<T>();
			}
			return sm_instance;
		}
	}

	public static bool Created { get { return Instance != null; } }

	protected virtual void Awake()
	{
		DebugUtils.Assert(sm_instance == null || sm_instance == this, "second " + typeof(T).Name + " created");
		sm_instance = this as T;
	}

	protected virtual void OnDestroy()
	{
		if (sm_instance == this)
		{
			sm_instance = null;
		}
	}
}
