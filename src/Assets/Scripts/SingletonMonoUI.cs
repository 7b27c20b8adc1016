using UnityEngine;

// Single UI panel: like SingletonMono, but the panel is also found while it is inactive (never woken)
public class SingletonMonoUI<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T sm_instance;

	public static T Instance
	{
		get
		{
			if (sm_instance == null)
			{
				foreach (Transform t in FindObjectsOfType<Transform>())
				{
					if (t.parent == null && (sm_instance = t.GetComponentInChildren<T>(true)) != null)
					{
						break;
					}
				}
			}
			return sm_instance;
		}
	}

	public static bool Created { get { return Instance != null; } }

	protected virtual void Awake()
	{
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
