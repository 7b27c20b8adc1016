// Stand-in for the engine's player loop: messages, activation, coroutines, Invoke, Destroy and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static partial class Engine
	{
		internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
		static readonly List<(string name, bool additive, AsyncOperation op)> s_loads = new List<(string, bool, AsyncOperation)>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
		// While > 0, new GameObjects are assets (not in the scene) and activation is not propagated.
		internal static int s_assetMode;

		internal sealed class InvokeEntry { public MonoBehaviour Owner; public string Method; public float Time, Repeat; }

		internal static void Clear()
		{
			foreach (var go in s_gameObjects.ToArray()) { go.m_destroyed = true; foreach (var c in go.m_components) c.m_destroyed = true; }
			s_gameObjects.Clear(); s_behaviours.Clear(); s_invokes.Clear(); s_coroutines.Clear(); s_destroys.Clear(); s_loads.Clear();
			s_assetMode = 0;
		}

		// Messages: looked up by name on any access level, the most derived declaration first.
		internal static MethodInfo FindMethod(Type type, string name, int args)
		{
			var key = (type, name, args);
			if (s_methods.TryGetValue(key, out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.ContainsGenericParameters);
			return s_methods[key] = m;
		}
		internal static bool Message(MonoBehaviour mb, string name, params object[] args)
		{
			var m = FindMethod(mb.GetType(), name, args.Length);
			if (m == null) return false;
			try
			{
				var r = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null);
				if (r is IEnumerator e && !mb.m_destroyed) StartCoroutine(mb, e, null);
			}
			catch (Exception ex) { Debug.LogException(ex); }
			return true;
		}
		// SendMessage/Invoke: a method without a parameter, or with one taking the value.
		internal static bool Call(MonoBehaviour mb, string name, object value, bool allowArg)
		{
			if (allowArg && FindMethod(mb.GetType(), name, 1) != null && (value != null || FindMethod(mb.GetType(), name, 0) == null))
				return Message(mb, name, value);
			return Message(mb, name);
		}
		internal static void SendToTree(GameObject go, string name)
		{
			foreach (var mb in Tree(go).SelectMany(g => g.m_components.OfType<MonoBehaviour>()).ToArray())
				if (mb.m_onEnabled && !mb.m_destroyed) Message(mb, name);
		}
		internal static List<GameObject> Tree(GameObject go)
		{
			var list = new List<GameObject> { go };
			for (int i = 0; i < list.Count; i++) foreach (var c in list[i].transform.m_children) list.Add(c.gameObject);
			return list;
		}
		internal static List<Transform> Roots() => s_gameObjects.Where(g => g.transform.m_parent == null && !g.m_asset).Select(g => g.transform).ToList();

		// Brings a component's Awake/OnEnable/OnDisable in line with its object's state.
		internal static void Refresh(GameObject go)
		{
			if (s_assetMode > 0) return;
			foreach (var g in Tree(go)) foreach (var c in g.m_components.ToArray()) Refresh(c);
		}
		internal static void Refresh(Component c)
		{
			if (s_assetMode > 0 || !(c is MonoBehaviour mb) || mb.m_destroyed) return;
			bool live = mb.gameObject.Live;
			if (live && !mb.m_awoken) { mb.m_awoken = true; Message(mb, "Awake"); }
			live = mb.gameObject.Live;
			bool want = live && mb.m_enabled && !mb.m_destroyed;
			if (want && !mb.m_onEnabled) { mb.m_onEnabled = true; Message(mb, "OnEnable"); }
			else if (!want && mb.m_onEnabled) { mb.m_onEnabled = false; Message(mb, "OnDisable"); }
			if (!live) StopCoroutines(mb, k => true);
		}

		// Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!mb.gameObject.Live) { Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!"); return null; }
			var c = new Coroutine { m_owner = mb, m_routine = routine, m_methodName = methodName };
			s_coroutines.Add(c);
			Step(c);
			return c;
		}
		internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> which)
		{
			foreach (var c in s_coroutines.Where(k => k.m_owner == mb && which(k)).ToArray()) { c.m_done = true; s_coroutines.Remove(c); }
		}
		static void Step(Coroutine c)
		{
			while (!c.m_done)
			{
				bool more;
				try { more = c.m_routine.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); more = false; }
				if (!more) { Finish(c); return; }
				var y = c.m_routine.Current;
				c.m_frame = Time.frameCount;
				c.m_wait = y;
				if (y is WaitForSeconds w) c.m_until = Time.time + w.m_seconds;
				else if (y is IEnumerator e) c.m_wait = StartCoroutine(c.m_owner, e, null);
				return;
			}
		}
		static void Finish(Coroutine c)
		{
			c.m_done = true;
			s_coroutines.Remove(c);
			foreach (var w in s_coroutines.Where(k => k.m_wait == c).ToArray()) Step(w);
		}
		enum Phase { Update, Fixed, EndOfFrame }
		static bool Ready(Coroutine c, Phase p)
		{
			var y = c.m_wait;
			if (y is WaitForEndOfFrame) return p == Phase.EndOfFrame;
			if (y is WaitForFixedUpdate) return p == Phase.Fixed;
			if (p != Phase.Update) return false;
			if (y is WWW www) return www.isDone;
			if (y is AsyncOperation op) return op.isDone;
			if (Time.frameCount <= c.m_frame) return false;
			if (y is Coroutine k) return k.m_done;
			if (y is WaitForSeconds) return Time.time >= c.m_until;
			return true;
		}
		static void RunCoroutines(Phase p)
		{
			foreach (var c in s_coroutines.ToArray())
			{
				if (c.m_done) continue;
				if (c.m_owner.m_destroyed || !c.m_owner.gameObject.Live) { c.m_done = true; s_coroutines.Remove(c); }
				else if (Ready(c, p)) Step(c);
			}
		}

		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
			=> s_invokes.Add(new InvokeEntry { Owner = mb, Method = method, Time = Time.time + time, Repeat = repeat });
		static void RunInvokes()
		{
			foreach (var i in s_invokes.ToArray())
			{
				if (i.Owner.m_destroyed) { s_invokes.Remove(i); continue; }
				if (Time.time < i.Time || !s_invokes.Contains(i)) continue;
				if (i.Repeat < 0f) s_invokes.Remove(i); else i.Time = Math.Max(i.Time + i.Repeat, Time.time + 1e-4f);
				if (!Call(i.Owner, i.Method, null, false)) Debug.LogError("Trying to Invoke method: " + i.Owner.GetType().Name + "." + i.Method + " couldn't be called.");
			}
		}

		// Destroy
		internal static void ScheduleDestroy(Object obj, float t) => s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(t, 0f)));
		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			if (obj is GameObject go)
			{
				var tree = Tree(go);
				var behaviours = tree.SelectMany(g => g.m_components.OfType<MonoBehaviour>()).ToArray();
				foreach (var mb in behaviours) Disable(mb); // the whole tree is disabled before any of it is destroyed
				foreach (var mb in behaviours) DestroyBehaviour(mb);
				go.transform.m_parent?.m_children.Remove(go.transform);
				go.transform.m_parent = null;
				foreach (var g in tree)
				{
					g.m_destroyed = true;
					foreach (var c in g.m_components) c.m_destroyed = true;
					s_gameObjects.Remove(g);
				}
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb) DestroyBehaviour(mb);
				c.m_destroyed = true;
				c.gameObject.m_components.Remove(c);
			}
			else obj.m_destroyed = true;
		}
		static void Disable(MonoBehaviour mb)
		{
			if (!mb.m_destroyed && mb.m_onEnabled) { mb.m_onEnabled = false; Message(mb, "OnDisable"); }
		}
		static void DestroyBehaviour(MonoBehaviour mb)
		{
			if (mb.m_destroyed) return;
			Disable(mb);
			if (mb.m_awoken) Message(mb, "OnDestroy");
			mb.m_destroyed = true;
			s_behaviours.Remove(mb);
			s_invokes.RemoveAll(i => i.Owner == mb);
			StopCoroutines(mb, k => true);
		}

		// The frame, in the engine's order.
		internal static void Frame(float dt)
		{
			Time.Advance(dt);
			foreach (var mb in s_behaviours.ToArray())
				if (!mb.m_started && mb.m_onEnabled && !mb.m_destroyed) { mb.m_started = true; Message(mb, "Start"); }
			// At most a third of a second of fixed steps per frame, as the engine's maximum delta time.
			for (int n = (int)(0.34f / Time.fixedDeltaTime); Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time; n--)
			{
				if (n <= 0) { Time.s_fixedTime = Time.s_time; break; }
				Time.s_fixedTime += Time.fixedDeltaTime;
				Time.s_inFixed = true;
				try
				{
					Broadcast("FixedUpdate");
					Physics.Simulate();
					Physics.Triggers();
					RunCoroutines(Phase.Fixed);
				}
				finally { Time.s_inFixed = false; }
			}
			Broadcast("Update");
			RunInvokes();
			RunCoroutines(Phase.Update);
			Broadcast("LateUpdate");
			RunCoroutines(Phase.EndOfFrame);
			DestroyDue();
			while (s_loads.Count > 0)
			{
				var l = s_loads[0];
				s_loads.RemoveAt(0);
				LoadScene(l.name, l.additive);
				if (l.op != null) { l.op.isDone = true; l.op.progress = 1f; }
				DestroyDue(); // what the new scene's Awake destroyed goes before the next frame, as between Unity's frames
			}
			Input.EndFrame();
		}
		static void DestroyDue()
		{
			foreach (var d in s_destroys.ToArray())
				if (d.Value <= Time.s_time) { s_destroys.Remove(d); DestroyNow(d.Key); }
		}
		static void Broadcast(string name)
		{
			foreach (var mb in s_behaviours.ToArray())
				if (mb.m_started && mb.m_onEnabled && !mb.m_destroyed) Message(mb, name);
		}
		internal static void BroadcastAll(string name, params object[] args)
		{
			foreach (var mb in s_behaviours.ToArray())
				if (mb.m_onEnabled && !mb.m_destroyed) Message(mb, name, args);
		}

		// Scenes: the host registers them; a load happens at the end of the frame.
		internal static readonly List<(string name, EngineHost.SceneObject[] objects)> s_scenes = new List<(string, EngineHost.SceneObject[])>();
		internal static string s_loadedLevelName = "";
		internal static int s_loadedLevel = -1;
		internal static AsyncOperation QueueLoad(string name, bool additive)
		{
			var op = new AsyncOperation { isDone = false, progress = 0f };
			s_loads.Add((name, additive, op));
			return op;
		}
		internal static AsyncOperation QueueLoad(int index, bool additive)
			=> QueueLoad(index >= 0 && index < s_scenes.Count ? s_scenes[index].name : "#" + index, additive);
		internal static void LoadScene(string name, bool additive)
		{
			int index = s_scenes.FindLastIndex(s => s.name == name);
			if (index < 0) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered by the host."); return; }
			if (!additive)
				foreach (var root in Roots().Select(t => t.gameObject).ToArray())
					if (!root.m_dontDestroy) DestroyNow(root);
			var made = new List<GameObject>();
			s_assetMode++;
			try
			{
				var setups = new List<Action>();
				foreach (var so in s_scenes[index].objects) made.Add(Build(so, null, setups));
				foreach (var a in setups) a();
				foreach (var go in made) Placeholders.FillTree(go);
			}
			finally { s_assetMode--; }
			foreach (var go in made) go.m_asset = false; // the whole scene is there before any of it wakes
			foreach (var go in made) Refresh(go);
			if (!additive) { s_loadedLevelName = name; s_loadedLevel = index; }
			BroadcastAll("OnLevelWasLoaded", index);
		}
		static GameObject Build(EngineHost.SceneObject so, Transform parent, List<Action> setups)
		{
			var go = new GameObject(so.Name ?? "GameObject");
			if (so.Tag != null) go.tag = so.Tag;
			if (!so.Active) go.m_activeSelf = false;
			if (parent != null) go.transform.SetParent(parent, false);
			foreach (var t in so.Components ?? Type.EmptyTypes) if (go.GetComponent(t) == null) go.AddComponent(t);
			foreach (var ch in so.Children ?? new EngineHost.SceneObject[0]) Build(ch, go.transform, setups);
			if (so.Setup != null) setups.Add(() => so.Setup(go));
			return go;
		}
	}
}
