using UnityEngine;

// Single component that survives scene loads; a later copy (e.g. from a reloaded scene) destroys itself
public class SingletonMonoPersistent<T> : MonoBehaviour where T : MonoBehaviour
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
		if (sm_instance != null && sm_instance != this)
		{
			Destroy(gameObject);
			return;
		}
		sm_instance = this as T;
		DontDestroyOnLoad(gameObject);
	}

	protected virtual void OnDisable()
	{
	}

	protected virtual void OnDestroy()
	{
		if (sm_instance == this)
		{
			sm_instance = null;
		}
	}
}
