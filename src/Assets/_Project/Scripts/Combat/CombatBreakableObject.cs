/*
 * An obstacle that vehicles can break. On Start it registers a pathfinding cost area, or takes
 * over an existing PathArea, and resizes its capsule collider. A combo host gives every linked
 * object one shared list. GetCollisionDelay scales a delay by vehicle size. CollisionEffect plays
 * particles and sound and removes path areas, and OnDestroy removes whatever path area is left.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatBreakableObject : MonoBehaviour
{
	public enum BOSoundEffect
	{
		Swoosh,
		Klonk
	}

	public enum BOType
	{
		Tree,
		ComboHost,
		Other
	}

	[SerializeField]
	private float m_collisionDelay;

	[SerializeField]
	private GameObject m_destructionPS;

	[SerializeField]
	private BOSoundEffect m_soundEffect;

	[SerializeField]
	private List<GameObject> m_combo;

	private bool m_collided;

	private GameObject m_pathAreaGO;

	[SerializeField]
	private float m_sizeFactorMultiplier = 1f;

	[SerializeField]
	private bool m_pathArea = true;

	[SerializeField]
	private BOType m_type = BOType.Other;

	public List<GameObject> Combo
	{
		get
		{
			return m_combo;
		}
		set
		{
			m_combo = value;
		}
	}

	public bool Collided
	{
		get
		{
			return m_collided;
		}
		set
		{
			m_collided = value;
		}
	}

	public GameObject PathAreaGO
	{
		get
		{
			return m_pathAreaGO;
		}
	}

	/// <summary>
	/// Creates a separate PathArea object at this position with cost 500 and radius 4, and caps the
	/// capsule radius at 1.5.
	/// </summary>
	private void Start()
	{
		if (m_pathArea)
		{
			m_pathAreaGO = Utilities.EmptyDynamicObject("BO_PathArea");
			PathArea pathArea = m_pathAreaGO.AddComponent<PathArea>();
			if (pathArea != null)
			{
				pathArea.transform.position = base.transform.position;
				pathArea.UpdatePosition();
				pathArea.Cost = 500f;
				pathArea.Radius = 4f;
				pathArea.Type = PathArea.PathAreaType.BreakableObject;
				CapsuleCollider component = GetComponent<CapsuleCollider>();
				if (component != null && component.radius > 1.5f)
				{
					component.radius = 1.5f;
				}
			}
		}
		else
		{
			PathArea component2 = base.gameObject.GetComponent<PathArea>();
			if (component2 != null)
			{
				m_pathAreaGO = component2.gameObject;
			}
		}
		if (m_type == BOType.Tree)
		{
			CapsuleCollider component3 = GetComponent<CapsuleCollider>();
			if (component3 != null)
			{
				// The local radius is 2 divided by the length of the horizontal scale. For
				// example, a scale of (1,1,1) gives 2/1.414, about 1.41.
				component3.radius = 2f / base.transform.lossyScale.x0z().magnitude;
			}
		}
		// The host adds itself to its list and gives that same list instance to each member.
		// Breaking any member therefore clears every member's path area. The assert flags a member
		// that already had its own combo.
		if (m_combo != null && m_combo.Count != 0 && m_type == BOType.ComboHost)
		{
			m_combo.Add(base.gameObject);
			foreach (GameObject item in m_combo)
			{
				if (item != base.gameObject && item != null)
				{
					CombatBreakableObject component4 = item.GetComponent<CombatBreakableObject>();
					if (component4 != null)
					{
						DebugUtils.DevAssert(component4.Combo == null || component4.Combo.Count == 0, "can't link breakable objects: " + base.name);
						component4.Combo = m_combo;
					}
				}
			}
		}
	}

	/// <summary>
	/// Example: a delay of 0.5, multiplier 1 and SizeFactor 40 give 0.5 + 1 × (1 − 0.4) = 1.1. A
	/// SizeFactor above 100 lowers the result below the base delay.
	/// </summary>
	public float GetCollisionDelay(CombatUnit unit)
	{
		return m_collisionDelay + m_sizeFactorMultiplier * (1f - (float)unit.ConfigVehicle.SizeFactor / 100f);
	}

	private void OnDestroy()
	{
		if (m_pathAreaGO != null)
		{
			UnityEngine.Object.Destroy(m_pathAreaGO);
			return;
		}
		PathArea component = base.gameObject.GetComponent<PathArea>();
		if (component != null)
		{
			UnityEngine.Object.Destroy(component);
		}
	}

	public void CollisionEffect()
	{
		// Trees with no particle set load a snow puff once and keep it in the field.
		if (m_destructionPS == null && m_type == BOType.Tree)
		{
			m_destructionPS = (GameObject)Utilities.GetAsset(UIPaths.COMBAT_PREFAB_PARTICLES + UIPaths.ParticlesSnowPuff, true);
		}
		if (m_destructionPS != null)
		{
			Vector3 position = base.transform.position;
			position.y += 5f;
			Utilities.InstantiateDynamicObject(m_destructionPS, position);
		}
		if (m_soundEffect == BOSoundEffect.Swoosh)
		{
			SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Others, AudioID.BreakableObjCollision, 0.4f);
		}
		else
		{
			SingletonMonoPersistent<AudioController>.Instance.PlayClip(AudioGroupID.Others, AudioID.CorpseCollision, 0.4f);
		}
		// Destroys the path area of every combo member, including the host, since it is in the
		// list. Without a combo, only this object's own path area is destroyed.
		if (m_combo != null && m_combo.Count > 0)
		{
			foreach (GameObject item in m_combo)
			{
				if (item != null)
				{
					CombatBreakableObject component = item.GetComponent<CombatBreakableObject>();
					if (component != null)
					{
						GameObject pathAreaGO = component.PathAreaGO;
						if (pathAreaGO != null)
						{
							UnityEngine.Object.Destroy(pathAreaGO);
						}
					}
				}
			}
		}
		else if (m_pathAreaGO != null)
		{
			UnityEngine.Object.Destroy(m_pathAreaGO);
		}
	}
}
