/*
 * Once the combat map is built, instantiates each listed prefab as a child of this object and
 * clears the culling mask of any Light on it. About a second later it destroys them one per frame,
 * then destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPrimer : MonoBehaviour
{
	[SerializeField]
	private GameObject[] m_prefabGameObjects;

	private bool m_instantiated;

	private List<GameObject> m_primedGameObjects;

	private float m_killTime;

	private bool m_go;

	private void Start()
	{
		m_primedGameObjects = new List<GameObject>();
	}

	private void Update()
	{
		if (!SingletonMono<CombatBuilder>.Instance.MapBuilt && !m_go)
		{
			return;
		}
		// The first frame with the map built only sets m_go, so instantiation happens on the
		// following Update.
		if (SingletonMono<CombatBuilder>.Instance.MapBuilt && !m_go)
		{
			m_go = true;
		}
		else if (!m_instantiated)
		{
			GameObject[] prefabGameObjects = m_prefabGameObjects;
			foreach (GameObject gameObject in prefabGameObjects)
			{
				GameObject gameObject2 = Object.Instantiate(gameObject, base.transform.position, base.transform.rotation) as GameObject;
				if (!(gameObject2 != null))
				{
					continue;
				}
				m_primedGameObjects.Add(gameObject2);
				Light component = gameObject2.GetComponent<Light>();
				if (component != null)
				{
					// A culling mask of 0 means the light affects no layers.
					component.cullingMask = 0;
				}
				gameObject2.transform.SetParent(base.transform);
			}
			m_instantiated = true;
			m_killTime = Time.unscaledTime + 1f;
		}
		else if (Time.unscaledTime > m_killTime)
		{
			if (m_primedGameObjects.Count > 0)
			{
				Object.Destroy(m_primedGameObjects[0]);
				m_primedGameObjects.RemoveAt(0);
			}
			else
			{
				Object.Destroy(base.gameObject);
			}
		}
	}
}
