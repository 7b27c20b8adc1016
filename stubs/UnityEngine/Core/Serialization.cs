// Stand-in for the engine's serialization: Instantiate's copy of serialized fields and the blank scene data.
#pragma warning disable SYSLIB0050 // IsSerializable/IsNotSerialized read [Serializable]/[NonSerialized], as the engine does
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serialized
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		internal static readonly object Keep = new object();
		static readonly Type[] s_coreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject), typeof(object) };

		// The fields the engine would save: public or [SerializeField], not [NonSerialized]; all fields of the engine's own types.
		internal static IEnumerable<FieldInfo> FieldsOf(Type type, bool all)
		{
			for (var t = type; t != null && Array.IndexOf(s_coreTypes, t) < 0; t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
					if ((all && t.Assembly == typeof(Object).Assembly) || (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))))
						yield return f;
		}
		internal static bool IsPlainSerializable(Type t) => t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
			&& !(t.Namespace ?? "").StartsWith("System") && t.GetConstructor(Type.EmptyTypes) != null;
	}

	internal static class Placeholders
	{
		internal static void FillTree(GameObject root)
		{
			foreach (var c in Engine.Tree(root).SelectMany(g => g.m_components).ToArray()) Fill(c, c.gameObject, 0);
		}
		// Each still-null serialized field gets a blank: child objects for GameObject/Component types, new T() for assets,
		// empty arrays/lists, "" for strings, new instances of plain [Serializable] classes.
		internal static void Fill(object target, GameObject owner, int depth)
		{
			if (depth > 3) return;
			foreach (var f in Serialized.FieldsOf(target.GetType(), false))
			{
				if (f.GetValue(target) != null) continue;
				var ft = f.FieldType;
				object v = null;
				if (ft == typeof(string)) v = "";
				else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
				else if (ft == typeof(GameObject)) v = Child(owner, f.Name);
				else if (typeof(Component).IsAssignableFrom(ft))
				{
					if (ft.IsAbstract || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour)) continue;
					var g = Child(owner, f.Name);
					var c = g.GetComponent(ft) ?? g.AddComponent(ft);
					if (c != null && !(c is Transform)) Fill(c, g, depth + 1);
					v = c;
				}
				else if (typeof(Object).IsAssignableFrom(ft))
				{
					if (ft.IsAbstract || ft == typeof(Object) || ft.GetConstructor(Type.EmptyTypes) == null) continue;
					var a = (Object)Activator.CreateInstance(ft == typeof(Texture) ? typeof(Texture2D) : ft);
					a.name = f.Name;
					v = a;
				}
				else if (Serialized.IsPlainSerializable(ft)) { v = Activator.CreateInstance(ft); Fill(v, owner, depth + 1); }
				if (v != null) f.SetValue(target, v);
			}
		}
		static GameObject Child(GameObject owner, string name)
		{
			var g = new GameObject(name);
			g.transform.SetParent(owner.transform, false);
			return g;
		}
	}

	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			var src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null) { var a = original.CloneAsset(); a.name = original.name + "(Clone)"; return a; }
			var map = new Dictionary<Object, Object>();
			GameObject root;
			Engine.s_assetMode++;
			try
			{
				root = Clone(src, map);
				foreach (var kv in map) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0);
				root.name = src.name + "(Clone)";
				var t = root.transform;
				if (parent == null || worldSpace) { t.localPosition = src.transform.position; t.localRotation = src.transform.rotation; t.localScale = src.transform.lossyScale; }
				if (parent != null) t.SetParent(parent, worldSpace);
				if (pos != null) { t.position = pos.Value; t.rotation = rot.Value; }
			}
			finally { Engine.s_assetMode--; }
			root.m_asset = false;
			Engine.Refresh(root);
			return map[original];
		}
		static GameObject Clone(GameObject src, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.name) { layer = src.layer, tag = src.tag, isStatic = src.isStatic };
			g.m_activeSelf = src.m_activeSelf;
			map[src] = g;
			foreach (var c in src.m_components)
			{
				if (c.m_destroyed) continue;
				if (c is Transform st)
				{
					if (st.GetType() != typeof(Transform)) { var nt = (Transform)Activator.CreateInstance(st.GetType()); nt.m_gameObject = g; g.transform.ReplaceWith(nt); }
					g.transform.CopyLocal(st);
					map[c] = g.transform;
					continue;
				}
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_gameObject = g;
				g.m_components.Add(n);
				if (n is Behaviour nb) nb.m_enabled = ((Behaviour)c).m_enabled;
				if (n is MonoBehaviour mb) Engine.s_behaviours.Add(mb);
				map[c] = n;
			}
			foreach (var ch in src.transform.m_children)
			{
				var cg = Clone(ch.gameObject, map);
				cg.transform.m_parent = g.transform;
				g.transform.m_children.Add(cg.transform);
			}
			return g;
		}
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (var f in Serialized.FieldsOf(src.GetType(), true))
			{
				var v = Remap(f.GetValue(src), map, depth);
				if (v != Serialized.Keep) f.SetValue(dst, v);
			}
		}
		// Object references inside the clone point to the clones; arrays, lists and [Serializable] classes are copied.
		static object Remap(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case string _: return v;
				case Delegate _: return Serialized.Keep;
				case Array a:
					var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) { var e = Remap(a.GetValue(i), map, depth); na.SetValue(e == Serialized.Keep ? null : e, i); }
					return na;
			}
			var t = v.GetType();
			if (t.IsValueType) return v;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var e in (IList)v) { var r = Remap(e, map, depth); if (r != Serialized.Keep) nl.Add(r); }
				return nl;
			}
			if (Serialized.IsPlainSerializable(t) && depth < 10)
			{
				var n = Activator.CreateInstance(t);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return t.Assembly == typeof(Object).Assembly ? v : Serialized.Keep;
		}
	}
}
