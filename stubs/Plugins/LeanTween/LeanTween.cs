// Stand-in for the LeanTween plug-in (tweening): LeanTween, LTDescr, LeanTweenType as the game calls them.
// Tweens advance in a hidden driver's Update over the frames the host runs and change their targets.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Grouped in threes (in, out, inOut) after linear; Ease relies on that order.
public enum LeanTweenType
{
	linear,
	easeInQuad, easeOutQuad, easeInOutQuad,
	easeInCubic, easeOutCubic, easeInOutCubic,
	easeInSine, easeOutSine, easeInOutSine,
	easeInBounce, easeOutBounce, easeInOutBounce,
	easeInElastic, easeOutElastic, easeInOutElastic,
	easeSpring
}

public static class LeanTween
{
	enum TP { Pos, Local, Scale, Anchored }

	static readonly List<LTDescr> s_tweens = new List<LTDescr>();
	static LeanTweenDriver s_driver;

	public static LTDescr scale(GameObject go, Vector3 to, float time) { return Vec(go, TP.Scale, to, time); }
	public static LTDescr scale(RectTransform rt, Vector3 to, float time) { return Vec(rt.gameObject, TP.Scale, to, time); }
	public static LTDescr scaleX(GameObject go, float to, float time) { return Axis(go, TP.Scale, 0, to, time); }
	public static LTDescr scaleY(GameObject go, float to, float time) { return Axis(go, TP.Scale, 1, to, time); }
	public static LTDescr scaleZ(GameObject go, float to, float time) { return Axis(go, TP.Scale, 2, to, time); }
	public static LTDescr move(GameObject go, Vector3 to, float time) { return Vec(go, TP.Pos, to, time); }
	public static LTDescr moveX(GameObject go, float to, float time) { return Axis(go, TP.Pos, 0, to, time); }
	public static LTDescr moveY(GameObject go, float to, float time) { return Axis(go, TP.Pos, 1, to, time); }
	public static LTDescr moveZ(GameObject go, float to, float time) { return Axis(go, TP.Pos, 2, to, time); }
	public static LTDescr moveLocalX(GameObject go, float to, float time) { return Axis(go, TP.Local, 0, to, time); }
	public static LTDescr moveLocalY(GameObject go, float to, float time) { return Axis(go, TP.Local, 1, to, time); }
	public static LTDescr moveLocalZ(GameObject go, float to, float time) { return Axis(go, TP.Local, 2, to, time); }

	// On a RectTransform the move is of its anchored position (the callers pass anchored positions).
	public static LTDescr move(RectTransform rt, Vector3 to, float time) { return Vec(rt.gameObject, TP.Anchored, to, time); }

	public static LTDescr rotateZ(GameObject go, float to, float time)
	{
		return Add(go, time, () => V(go.transform.localEulerAngles.z), v => {
			Vector3 e = go.transform.localEulerAngles;
			go.transform.localEulerAngles = new Vector3(e.x, e.y, v.x);
		}, V(to));
	}

	public static LTDescr alpha(GameObject go, float to, float time) { return Col(go, go.GetComponent<Graphic>(), V(to), time, true); }
	public static LTDescr alpha(RectTransform rt, float to, float time) { return Col(rt.gameObject, rt.GetComponent<Graphic>(), V(to), time, true); }
	public static LTDescr textAlpha(RectTransform rt, float to, float time) { return Col(rt.gameObject, rt.GetComponent<Text>(), V(to), time, true); }
	public static LTDescr color(GameObject go, Color to, float time) { return Col(go, go.GetComponent<Graphic>(), V(to.r, to.g, to.b, to.a), time, false); }
	public static LTDescr color(RectTransform rt, Color to, float time) { return Col(rt.gameObject, rt.GetComponent<Graphic>(), V(to.r, to.g, to.b, to.a), time, false); }

	public static LTDescr alpha(CanvasGroup cg, float to, float time)
	{
		return Add(cg.gameObject, time, () => V(cg.alpha), v => cg.alpha = v.x, V(to));
	}

	public static LTDescr value(GameObject go, Action<float> onUpdate, float from, float to, float time)
	{
		return Add(go, time, () => V(from), v => onUpdate(v.x), V(to));
	}

	public static void cancel(GameObject go)
	{
		foreach (LTDescr t in s_tweens)
			if ((object)t.go == go)
				t.done = true;
	}

	public static void cancelAll(bool callComplete)
	{
		foreach (LTDescr t in s_tweens.ToArray()) {
			if (t.done)
				continue;
			t.done = true;
			if (callComplete && t.onComplete != null)
				t.onComplete();
		}
	}

	internal static void Tick()
	{
		s_tweens.RemoveAll(t => t.done);
		foreach (LTDescr t in s_tweens.ToArray())
			t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
		s_tweens.RemoveAll(t => t.done);
	}

	static LTDescr Add(GameObject go, float time, Func<Vector4> get, Action<Vector4> set, Vector4 to)
	{
		if (s_driver == null) {
			// No driver yet, or the engine destroyed it (a reset) along with the objects the old tweens had.
			s_tweens.Clear();
			GameObject host = new GameObject("~LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(host);
			s_driver = host.AddComponent<LeanTweenDriver>();
		}
		LTDescr d = new LTDescr(go, time, get, set, to);
		s_tweens.Add(d);
		return d;
	}

	static LTDescr Vec(GameObject go, TP p, Vector3 to, float time)
	{
		return Add(go, time, () => { Vector3 v = Get(go.transform, p); return V(v.x, v.y, v.z); }, v => Set(go.transform, p, new Vector3(v.x, v.y, v.z)), V(to.x, to.y, to.z));
	}

	static LTDescr Axis(GameObject go, TP p, int axis, float to, float time)
	{
		return Add(go, time, () => { Vector3 v = Get(go.transform, p); return V(axis == 0 ? v.x : axis == 1 ? v.y : v.z); }, a => {
			Vector3 v = Get(go.transform, p);
			if (axis == 0) v.x = a.x; else if (axis == 1) v.y = a.x; else v.z = a.x;
			Set(go.transform, p, v);
		}, V(to));
	}

	static Vector3 Get(Transform t, TP p)
	{
		return p == TP.Pos ? t.position : p == TP.Local ? t.localPosition : p == TP.Scale ? t.localScale : ((RectTransform)t).anchoredPosition3D;
	}

	static void Set(Transform t, TP p, Vector3 v)
	{
		if (p == TP.Pos) t.position = v;
		else if (p == TP.Local) t.localPosition = v;
		else if (p == TP.Scale) t.localScale = v;
		else ((RectTransform)t).anchoredPosition3D = v;
	}

	// The color changed is the UI Graphic's when there is one, else the Renderer's material's; alphaOnly tweens x into its alpha.
	static LTDescr Col(GameObject go, Graphic g, Vector4 to, float time, bool alphaOnly)
	{
		Renderer r = g == null ? go.GetComponent<Renderer>() : null;
		Func<Color> get = () => g != null ? g.color : r != null ? r.material.color : Color.white;
		Action<Color> set = c => { if (g != null) g.color = c; else if (r != null) r.material.color = c; };
		if (alphaOnly)
			return Add(go, time, () => V(get().a), v => { Color c = get(); c.a = v.x; set(c); }, to);
		return Add(go, time, () => { Color c = get(); return V(c.r, c.g, c.b, c.a); }, v => set(new Color(v.x, v.y, v.z, v.w)), to);
	}

	static Vector4 V(float x, float y = 0f, float z = 0f, float w = 0f) { return new Vector4(x, y, z, w); }

	internal static float Ease(LeanTweenType e, float t)
	{
		if (e == LeanTweenType.linear)
			return t;
		if (e == LeanTweenType.easeSpring) // overshoots, then settles with a fading wobble
			return 1f - Mathf.Cos(t * Mathf.PI * 2.5f) * (1f - t) * (1f - t);
		int family = ((int)e - 1) / 3, mode = ((int)e - 1) % 3;
		if (mode == 0) return In(family, t);
		if (mode == 1) return 1f - In(family, 1f - t);
		return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
	}

	static float In(int family, float t)
	{
		switch (family) {
			case 0: return t * t;
			case 1: return t * t * t;
			case 2: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
			case 3: return 1f - BounceOut(1f - t);
			default: return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((10f * t - 10.75f) * Mathf.PI * 2f / 3f);
		}
	}

	// Four falling arcs, each bounce lower: 1, 3/4 .. 1, 15/16 .. 1, 63/64 .. 1.
	static float BounceOut(float t)
	{
		const float k = 7.5625f, d = 2.75f;
		if (t < 1f / d) return k * t * t;
		if (t < 2f / d) { t -= 1.5f / d; return k * t * t + 0.75f; }
		if (t < 2.5f / d) { t -= 2.25f / d; return k * t * t + 0.9375f; }
		t -= 2.625f / d;
		return k * t * t + 0.984375f;
	}
}

// One tween: values are carried as four floats (a float in x, a vector in xyz, a color in xyzw).
public class LTDescr
{
	internal readonly GameObject go;
	internal bool done, unscaled;
	internal Action onComplete;
	readonly float time;
	readonly Func<Vector4> get;
	readonly Action<Vector4> set;
	Vector4 from, to;
	float delay, elapsed;
	LeanTweenType ease = LeanTweenType.linear;
	int loops = 1; // cycles (a leg, or a there-and-back when ping-pong); <= 0 forever
	bool pingPong, hasFrom, started, destroyOnComplete;

	internal LTDescr(GameObject go, float time, Func<Vector4> get, Action<Vector4> set, Vector4 to)
	{
		this.go = go; this.time = time; this.get = get; this.set = set; this.to = to;
	}

	public LTDescr setEase(LeanTweenType e) { ease = e; return this; }
	public LTDescr setDelay(float d) { delay = d; return this; }
	public LTDescr setOnComplete(Action a) { onComplete = a; return this; }
	public LTDescr setFrom(float f) { from = new Vector4(f, 0f, 0f, 0f); hasFrom = true; return this; }
	public LTDescr setFrom(Vector3 v) { from = new Vector4(v.x, v.y, v.z, 0f); hasFrom = true; return this; }
	public LTDescr setIgnoreTimeScale(bool b) { unscaled = b; return this; }
	public LTDescr setDestroyOnComplete(bool b) { destroyOnComplete = b; return this; }
	public LTDescr setRepeat(int n) { loops = n; return this; }
	public LTDescr setLoopClamp(int n) { pingPong = false; loops = n; return this; }
	public LTDescr setLoopPingPong(int n = -1) { pingPong = true; loops = n; return this; }

	internal void Step(float dt)
	{
		if (go == null) { done = true; return; } // the target was destroyed: dropped
		if (delay > 0f) {
			delay -= dt;
			if (delay > 0f) return;
			dt = -delay;
		}
		if (!started) {
			started = true;
			if (!hasFrom) from = get();
		}
		elapsed += dt;
		int legs = loops <= 0 ? -1 : pingPong ? 2 * loops : loops;
		if (time <= 0f || (legs > 0 && elapsed >= legs * time)) {
			done = true;
			set(pingPong ? from : to);
			if (onComplete != null) onComplete();
			if (destroyOnComplete && go != null) UnityEngine.Object.Destroy(go);
			return;
		}
		if (legs < 0) elapsed %= pingPong ? 2f * time : time;
		int leg = (int)(elapsed / time);
		float f = elapsed / time - leg;
		if (pingPong && leg % 2 == 1) f = 1f - f;
		float e = LeanTween.Ease(ease, f);
		set(from + (to - from) * e);
	}
}

sealed class LeanTweenDriver : MonoBehaviour
{
	void Update() { LeanTween.Tick(); }
}
