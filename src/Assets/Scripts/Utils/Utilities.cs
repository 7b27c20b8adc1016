using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Helpers for assets (loaded from Resources), child objects, time, pause and HUD positions
public static class Utilities
{
	private const float SlowMoScale = 0.25f;

	private static GameObject sm_dynamicRoot;
	private static bool sm_paused = false;
	private static bool sm_slowMo = false;

	#region assets
	public static UnityEngine.Object GetAsset(string path, bool mandatory = false)
	{
		UnityEngine.Object asset = Resources.Load(path);
		DebugUtils.DevAssert(!mandatory || asset != null, "asset not found: " + path);
		return asset;
	}

	public static Sprite GetSpriteAsset(string path)
	{
		Sprite sprite = Resources.Load(path, typeof(Sprite)) as Sprite;
		DebugUtils.DevAssert(sprite != null, "sprite not found: " + path);
		return sprite;
	}

	public static GameObject InstantiateAsset(string path, Vector3 position, Quaternion rotation, bool mandatory = false)
	{
		GameObject prefab = GetAsset(path, mandatory) as GameObject;
		DebugUtils.DevAssert(prefab != null, "prefab not found: " + path);
		return prefab == null ? null : (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
	}

	// dynamic objects live under one root of the scene, so they go with it
	public static GameObject InstantiateDynamicAsset(string path, Vector3 position, Quaternion rotation)
	{
		GameObject go = InstantiateAsset(path, position, rotation);
		ConvertToDynamicObject(go);
		return go;
	}

	public static GameObject InstantiateDynamicObject(GameObject prefab, Vector3 position)
	{
		return InstantiateDynamicObject(prefab, position, prefab.transform.rotation);
	}

	public static GameObject InstantiateDynamicObject(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
		ConvertToDynamicObject(go);
		return go;
	}

	public static GameObject EmptyDynamicObject(string name)
	{
		GameObject go = new GameObject(name);
		ConvertToDynamicObject(go);
		return go;
	}

	public static void ConvertToDynamicObject(this GameObject go)
	{
		if (go != null)
		{
			ConvertToDynamicObject(go.transform);
		}
	}

	public static void ConvertToDynamicObject(this Transform t)
	{
		if (t == null)
		{
			return;
		}
		if (sm_dynamicRoot == null)
		{
			sm_dynamicRoot = new GameObject("DynamicObjects");
		}
		t.SetParent(sm_dynamicRoot.transform, true);
	}

	public static GameObject InstantiateUIAsset(string path, Transform parent, bool resetScale = false)
	{
		GameObject prefab = GetAsset(path, true) as GameObject;
		return prefab == null ? null : InstantiateUIPrefab(prefab, parent, resetScale);
	}

	public static GameObject InstantiateUIPrefab(GameObject prefab, Transform parent, bool resetScale = false)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, parent, false);
		if (resetScale)
		{
			go.transform.localScale = Vector3.one;
		}
		return go;
	}

	// materials from asset bundles lose their shaders: look each one up again by name
	public static void FixUnityMaterialLinkingBug(GameObject go)
	{
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
		{
			foreach (Material m in r.sharedMaterials)
			{
				if (m != null && m.shader != null)
				{
					Shader shader = Shader.Find(m.shader.name);
					if (shader != null)
					{
						m.shader = shader;
					}
				}
			}
		}
	}

	public static void ReplaceShaders(GameObject root, Shader shader, bool receiveShadows)
	{
		foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
		{
			foreach (Material m in r.materials)
			{
				m.shader = shader;
			}
			r.receiveShadows = receiveShadows;
		}
	}
	#endregion

	#region child objects
	public static Transform FindNamedChildObject(this Transform root, string name, bool includeInactive = false)
	{
		List<Transform> found = FindChildren(root, t => t.name == name, includeInactive, true, true);
		return found.Count > 0 ? found[0] : null;
	}

	public static List<Transform> FindNamedChildObjects(Transform root, string name, bool includeInactive = false)
	{
		return FindChildren(root, t => t.name == name, includeInactive, true, false);
	}

	public static Transform FindChildObjectNameStartsWith(this Transform root, string prefix, bool includeInactive = false, bool recursive = true)
	{
		List<Transform> found = FindChildren(root, t => t.name.StartsWith(prefix), includeInactive, recursive, true);
		return found.Count > 0 ? found[0] : null;
	}

	public static Transform FindChildObjectNameStartsWithAndContains(Transform root, string prefix, string part)
	{
		List<Transform> found = FindChildren(root, t => t.name.StartsWith(prefix) && t.name.Contains(part), false, true, true);
		return found.Count > 0 ? found[0] : null;
	}

	public static List<Transform> FindChildObjectsNameStartsWith(Transform root, string prefix, bool includeInactive = false)
	{
		return FindChildren(root, t => t.name.StartsWith(prefix), includeInactive, true, false);
	}

	public static List<Transform> FindChildrenWithShader(Transform root, Shader shader)
	{
		return FindChildren(root, t =>
		{
			Renderer r = t.GetComponent<Renderer>();
			return r != null && r.sharedMaterial != null && r.sharedMaterial.shader == shader;
		}, true, true, false);
	}

	// depth first below root (root excluded); inactive children are skipped unless asked for
	private static List<Transform> FindChildren(Transform root, Predicate<Transform> match, bool includeInactive, bool recursive, bool firstOnly)
	{
		List<Transform> found = new List<Transform>();
		Stack<Transform> open = new Stack<Transform>();
		open.Push(root);
		while (open.Count > 0)
		{
			Transform t = open.Pop();
			for (int i = t.childCount - 1; i >= 0; --i)
			{
				Transform child = t.GetChild(i);
				if (!includeInactive && !child.gameObject.activeSelf)
				{
					continue;
				}
				if (recursive)
				{
					open.Push(child);
				}
			}
			if (t != root && match(t))
			{
				found.Add(t);
				if (firstOnly)
				{
					break;
				}
			}
		}
		return found;
	}

	public static List<GameObject> FindGameObjectsWithLayer(int layer)
	{
		List<GameObject> found = new List<GameObject>();
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
		{
			if (go.layer == layer)
			{
				found.Add(go);
			}
		}
		return found;
	}

	public static string GetGameObjectPath(GameObject go)
	{
		string path = "/" + go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent)
		{
			path = "/" + t.name + path;
		}
		return path;
	}

	public static void DeleteAllChildObjects(this Transform t)
	{
		for (int i = t.childCount - 1; i >= 0; --i)
		{
			Transform child = t.GetChild(i);
			child.SetParent(null, false);
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	public static void DestroyAllChildren(Transform t)
	{
		DeleteAllChildObjects(t);
	}

	public static void DeleteNamedChildObjects(Transform t, string name)
	{
		foreach (Transform child in FindNamedChildObjects(t, name, true))
		{
			child.SetParent(null, false);
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	public static void RemoveLight(Transform t)
	{
		foreach (Light light in t.GetComponentsInChildren<Light>(true))
		{
			UnityEngine.Object.Destroy(light);
		}
	}

	public static void SetActiveRecursively(Transform t, bool active)
	{
		t.gameObject.SetActive(active);
		for (int i = 0; i < t.childCount; ++i)
		{
			SetActiveRecursively(t.GetChild(i), active);
		}
	}

	public static void SetLayerRecursively(this Transform t, string layerName)
	{
		SetLayerRecursively(t, LayerMask.NameToLayer(layerName));
	}

	public static void SetLayerRecursively(List<Transform> list, string layerName)
	{
		foreach (Transform t in list)
		{
			SetLayerRecursively(t, LayerMask.NameToLayer(layerName));
		}
	}

	private static void SetLayerRecursively(Transform t, int layer)
	{
		t.gameObject.layer = layer;
		for (int i = 0; i < t.childCount; ++i)
		{
			SetLayerRecursively(t.GetChild(i), layer);
		}
	}

	public static void SetMeshRenderersActive(MeshRenderer[] renderers, bool active)
	{
		foreach (MeshRenderer r in renderers)
		{
			r.enabled = active;
		}
	}

	public static void SetUIAlpha(Graphic graphic, float alpha)
	{
		Color c = graphic.color;
		c.a = alpha;
		graphic.color = c;
	}

	public static Bounds CalculateBounds(GameObject go)
	{
		Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
		if (renderers.Length == 0)
		{
			return new Bounds(go.transform.position, Vector3.zero);
		}
		Bounds bounds = renderers[0].bounds;
		foreach (Renderer r in renderers)
		{
			bounds.Encapsulate(r.bounds);
		}
		return bounds;
	}

	// bounds of the meshes in go's own space; center is their middle
	public static Bounds CalculateMeshFilterBounds(GameObject go, out Vector3 center)
	{
		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		bool first = true;
		foreach (MeshFilter mf in go.GetComponentsInChildren<MeshFilter>())
		{
			if (mf.sharedMesh == null)
			{
				continue;
			}
			Bounds mb = mf.sharedMesh.bounds;
			for (int c = 0; c < 8; c++)
			{
				Vector3 corner = go.transform.InverseTransformPoint(mf.transform.TransformPoint(new Vector3((c & 1) == 0 ? mb.min.x : mb.max.x, (c & 2) == 0 ? mb.min.y : mb.max.y, (c & 4) == 0 ? mb.min.z : mb.max.z)));
				if (first)
				{
					bounds = new Bounds(corner, Vector3.zero);
					first = false;
				}
				bounds.Encapsulate(corner);
			}
		}
		center = bounds.center;
		return bounds;
	}
	#endregion

	#region time and state
	public static bool Paused { get { return sm_paused; } }

	public static void Pause(bool pause)
	{
		sm_paused = pause;
		UpdateTimeScale();
	}

	public static void SetSlowMo()
	{
		sm_slowMo = true;
		UpdateTimeScale();
	}

	public static void ClearSlowMo()
	{
		sm_slowMo = false;
		UpdateTimeScale();
	}

	public static void ResetSlowMo()
	{
		ClearSlowMo();
	}

	// at the start of a combat: not paused, normal speed
	public static void ResetState()
	{
		sm_paused = false;
		sm_slowMo = false;
		UpdateTimeScale();
	}

	private static void UpdateTimeScale()
	{
		Time.timeScale = sm_paused ? 0.0f : (sm_slowMo ? SlowMoScale : 1.0f);
	}

	// "1:02:03" or "2:03"
	public static string TimeToString(int seconds)
	{
		seconds = Mathf.Max(0, seconds);
		int h = seconds / 3600;
		int m = (seconds % 3600) / 60;
		int s = seconds % 60;
		return h > 0 ? string.Format("{0}:{1:00}:{2:00}", h, m, s) : string.Format("{0}:{1:00}", m, s);
	}

	// hours and minutes, or (showSeconds, under an hour) minutes and seconds, in the player's language
	public static string TimeToLocalizedString(int seconds, bool showSeconds = false)
	{
		seconds = Mathf.Max(0, seconds);
		string key = (showSeconds && seconds < 3600) ? "tr.ui.node_popup_0m_1s" : "tr.ui.node_popup_0h_1m";
		if (!LS.IsValidKey(key))
		{
			return TimeToString(seconds);
		}
		return key == "tr.ui.node_popup_0m_1s" ? LS.Format(key, seconds / 60, seconds % 60) : LS.Format(key, seconds / 3600, (seconds % 3600) / 60);
	}

	public static T EnumParse<T>(string value)
	{
		return (T)Enum.Parse(typeof(T), value, true);
	}

	public static string StringsToJSONArray(List<string> strings)
	{
		StringBuilder sb = new StringBuilder("[");
		for (int i = 0; i < strings.Count; ++i)
		{
			sb.Append(i > 0 ? ",\"" : "\"").Append(strings[i].Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
		}
		return sb.Append(']').ToString();
	}
	#endregion

	#region maths and screen
	public static Vector3 RandomUnitVector3()
	{
		return UnityEngine.Random.onUnitSphere;
	}

	// degrees, counter-clockwise from the x axis
	public static float GetAngleFromAtoB(Vector2 a, Vector2 b)
	{
		return Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg;
	}

	// degrees, clockwise from the y axis (up)
	public static float GetAngleFromPointXY(Vector2 from, Vector2 to)
	{
		return Mathf.Atan2(to.x - from.x, to.y - from.y) * Mathf.Rad2Deg;
	}

	// the point of segment a-b closest to p
	public static Vector3 FindPointOnSegment(Vector3 p, Vector3 a, Vector3 b)
	{
		Vector3 ab = b - a;
		float sqrLength = ab.sqrMagnitude;
		if (sqrLength < 0.000001f)
		{
			return a;
		}
		return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / sqrLength);
	}

	// launch velocity from 'from' that reaches targetPos at the given speed under gravity (high arc when highArc > 0)
	public static bool SearchTrajectory(CombatUnit unit, Transform from, float speed, float highArc, CombatUnit target, Vector3 targetPos, out Vector3 trajectory, out float timeRequired)
	{
		trajectory = Vector3.zero;
		timeRequired = 0.0f;
		Vector3 delta = targetPos - from.position;
		Vector3 flat = new Vector3(delta.x, 0.0f, delta.z);
		float x = flat.magnitude;
		float y = delta.y;
		float g = -Physics.gravity.y;
		float v2 = speed * speed;
		float root = v2 * v2 - g * (g * x * x + 2.0f * y * v2);
		if (g <= 0.0f || x < 0.001f || root < 0.0f)
		{
			return false;
		}
		float angle = Mathf.Atan((v2 + (highArc > 0.0f ? 1.0f : -1.0f) * Mathf.Sqrt(root)) / (g * x));
		float cos = Mathf.Cos(angle);
		trajectory = flat.normalized * (speed * cos) + Vector3.up * (speed * Mathf.Sin(angle));
		timeRequired = x / (speed * cos);
		return true;
	}

	// steady green while arming, then red blinking faster as the explosion nears
	public static Color LED(float timeToArmed, float timeToExplode)
	{
		if (timeToArmed > 0.0f)
		{
			return Color.green;
		}
		float rate = Mathf.Lerp(8.0f, 1.0f, Mathf.Clamp01(timeToExplode / 5.0f));
		return (Time.time * rate) % 1.0f < 0.5f ? Color.red : Color.black;
	}

	public static bool PositionVisible(Vector3 worldPos, float margin)
	{
		Camera cam = Camera.main;
		if (cam == null)
		{
			return false;
		}
		Vector3 v = cam.WorldToViewportPoint(worldPos);
		return v.z > 0.0f && v.x >= margin && v.x <= 1.0f - margin && v.y >= margin && v.y <= 1.0f - margin;
	}

	// a world position in the HUD's local space (as an anchored position)
	public static Vector2 WorldToHUDPosition(RectTransform hud, Vector3 worldPos)
	{
		Camera cam = Camera.main;
		if (cam == null)
		{
			return Vector2.zero;
		}
		Vector3 v = cam.WorldToViewportPoint(worldPos);
		Rect r = hud.rect;
		return new Vector2(v.x * r.width + r.x, v.y * r.height + r.y);
	}

	public static void KeepRTInsideParent(RectTransform parent, RectTransform rt)
	{
		Rect p = parent.rect;
		Rect r = rt.rect;
		Vector2 pos = rt.anchoredPosition;
		pos.x = Mathf.Clamp(pos.x, p.xMin - r.xMin, Mathf.Max(p.xMin - r.xMin, p.xMax - r.xMax));
		pos.y = Mathf.Clamp(pos.y, p.yMin - r.yMin, Mathf.Max(p.yMin - r.yMin, p.yMax - r.yMax));
		rt.anchoredPosition = pos;
	}

	public static bool IsPointerOverUIObject()
	{
		return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
	}
	#endregion
}
