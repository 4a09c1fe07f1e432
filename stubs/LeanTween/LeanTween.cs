// Stand-in for LeanTween: tweens and delayed calls stepped once a frame, from the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class LeanTween
{
	static readonly List<LTDescr> s_tweens = new List<LTDescr>();
	static GameObject s_empty;
	static bool s_hooked;

	/// <summary>The hidden object that object-less delayed calls are attached to.</summary>
	public static GameObject tweenEmpty
	{
		get
		{
			Hook();
			if (s_empty == null)
			{
				s_empty = new GameObject("~LeanTween");
				UnityEngine.Object.DontDestroyOnLoad(s_empty);
			}
			return s_empty;
		}
	}

	public static LTDescr delayedCall(float delayTime, Action callback) { return delayedCall(tweenEmpty, delayTime, callback); }

	public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
	{
		return Add(new LTDescr(gameObject, LTDescr.Kind.Delay, delayTime) { onComplete = callback });
	}

	/// <summary>Drops every tween and delayed call on the object; none of their onComplete runs.</summary>
	public static void cancel(GameObject gameObject)
	{
		foreach (LTDescr d in s_tweens)
			if ((object)d.m_target == gameObject) d.m_done = true;
		s_tweens.RemoveAll(d => d.m_done);
	}

	/// <summary>Drops the one tween with this id on the object.</summary>
	public static void cancel(GameObject gameObject, int id)
	{
		foreach (LTDescr d in s_tweens)
			if ((object)d.m_target == gameObject && d.id == id) d.m_done = true;
		s_tweens.RemoveAll(d => d.m_done);
	}

	public static bool isTweening(GameObject gameObject)
	{
		return s_tweens.Exists(d => !d.m_done && (object)d.m_target == gameObject);
	}

	public static LTDescr alpha(GameObject gameObject, float to, float time) { return To(gameObject, LTDescr.Kind.Alpha, new Vector3(to, 0f, 0f), time); }
	public static LTDescr move(GameObject gameObject, Vector3 to, float time) { return To(gameObject, LTDescr.Kind.Move, to, time); }
	public static LTDescr moveX(GameObject gameObject, float to, float time) { return To(gameObject, LTDescr.Kind.MoveX, new Vector3(to, 0f, 0f), time); }
	public static LTDescr moveY(GameObject gameObject, float to, float time) { return To(gameObject, LTDescr.Kind.MoveY, new Vector3(to, 0f, 0f), time); }
	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) { return To(gameObject, LTDescr.Kind.MoveLocal, to, time); }
	public static LTDescr moveLocalX(GameObject gameObject, float to, float time) { return To(gameObject, LTDescr.Kind.MoveLocalX, new Vector3(to, 0f, 0f), time); }
	public static LTDescr moveLocalY(GameObject gameObject, float to, float time) { return To(gameObject, LTDescr.Kind.MoveLocalY, new Vector3(to, 0f, 0f), time); }
	public static LTDescr scale(GameObject gameObject, Vector3 to, float time) { return To(gameObject, LTDescr.Kind.Scale, to, time); }
	public static LTDescr scaleX(GameObject gameObject, float to, float time) { return To(gameObject, LTDescr.Kind.ScaleX, new Vector3(to, 0f, 0f), time); }
	public static LTDescr scaleY(GameObject gameObject, float to, float time) { return To(gameObject, LTDescr.Kind.ScaleY, new Vector3(to, 0f, 0f), time); }
	public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) { return To(gameObject, LTDescr.Kind.RotateLocal, to, time); }

	/// <summary>Moves along a cubic Bézier path {start, control near end, control near start, end}.</summary>
	public static LTDescr move(GameObject gameObject, Vector3[] path, float time)
	{
		LTDescr d = To(gameObject, LTDescr.Kind.MovePath, path[path.Length - 1], time);
		d.m_path = path;
		return d;
	}

	public static LTDescr value(GameObject gameObject, Action<float> callback, float from, float to, float time)
	{
		LTDescr d = To(gameObject, LTDescr.Kind.Value, new Vector3(to, 0f, 0f), time);
		d.m_onFloat = callback;
		return d.setFrom(new Vector3(from, 0f, 0f));
	}

	public static LTDescr value(GameObject gameObject, Action<Vector2> callback, Vector2 from, Vector2 to, float time)
	{
		LTDescr d = To(gameObject, LTDescr.Kind.Value2, to, time);
		d.m_onVector2 = callback;
		return d.setFrom(from);
	}

	static LTDescr To(GameObject gameObject, LTDescr.Kind kind, Vector3 to, float time)
	{
		return Add(new LTDescr(gameObject, kind, time) { m_to = to });
	}

	static LTDescr Add(LTDescr d)
	{
		Hook();
		s_tweens.Add(d);
		return d;
	}

	static void Hook()
	{
		if (s_hooked) return;
		s_hooked = true;
		Engine.BeforeUpdate += Update;
		Engine.OnReset += () => { s_tweens.Clear(); s_empty = null; };
	}

	/// <summary>Steps the tweens that existed when the frame began; tweens made by callbacks start next frame.</summary>
	static void Update()
	{
		foreach (LTDescr d in s_tweens.ToArray())
		{
			if (d.m_done) continue;
			// A destroyed target drops its tweens silently.
			if (d.m_target == null) { d.m_done = true; continue; }
			// An exception from a step or from onComplete is logged and ends only that tween, and
			// the remaining tweens still run this frame; LeanTween's own update loop does not
			// catch it.
			try
			{
				if (!d.Step()) continue;
				d.m_done = true;
				if (d.onComplete != null) d.onComplete();
			}
			catch (Exception e)
			{
				d.m_done = true;
				Debug.LogException(e);
			}
		}
		s_tweens.RemoveAll(d => d.m_done);
	}

	internal static float GetAlpha(GameObject go)
	{
		SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
		if (sprite != null) return sprite.color.a;
		TextMesh text = go.GetComponent<TextMesh>();
		if (text != null) return text.color.a;
		Renderer renderer = go.GetComponent<Renderer>();
		if (renderer != null) return renderer.material.color.a;
		CanvasGroup group = go.GetComponent<CanvasGroup>();
		if (group != null) return group.alpha;
		Graphic graphic = go.GetComponent<Graphic>();
		return graphic != null ? graphic.color.a : 1f;
	}

	/// <summary>Sets the alpha where the object shows it: sprite, text mesh, material, canvas group or UI graphic.</summary>
	internal static void SetAlpha(GameObject go, float a)
	{
		SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
		if (sprite != null) { Color c = sprite.color; c.a = a; sprite.color = c; return; }
		TextMesh text = go.GetComponent<TextMesh>();
		if (text != null) { Color c = text.color; c.a = a; text.color = c; return; }
		Renderer renderer = go.GetComponent<Renderer>();
		if (renderer != null) { Color c = renderer.material.color; c.a = a; renderer.material.color = c; return; }
		CanvasGroup group = go.GetComponent<CanvasGroup>();
		if (group != null) { group.alpha = a; return; }
		Graphic graphic = go.GetComponent<Graphic>();
		if (graphic != null) { Color c = graphic.color; c.a = a; graphic.color = c; }
	}
}
