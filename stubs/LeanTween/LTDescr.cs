// Stand-in for LeanTween's LTDescr: one tween or delayed call, its settings and its per-frame step.
using System;
using UnityEngine;

public class LTDescr
{
	internal enum Kind { Delay, Move, MoveX, MoveY, MoveLocal, MoveLocalX, MoveLocalY, MovePath, Scale, ScaleX, ScaleY, RotateLocal, Alpha, Value, Value2 }

	public LeanTweenType tweenType = LeanTweenType.linear;
	public Action onComplete;

	static int s_nextId;

	internal readonly GameObject m_target;
	internal readonly Kind m_kind;
	internal bool m_done;
	internal Vector3 m_from;
	internal Vector3 m_to;
	internal Vector3[] m_path;
	internal Action<float> m_onFloat;
	internal Action<Vector2> m_onVector2;
	readonly float m_time;
	float m_delay;
	float m_passed;
	bool m_started;
	bool m_fromSet;
	bool m_estimated;
	bool m_pingPong;
	bool m_backwards;
	int m_loops;
	AnimationCurve m_curve;

	internal LTDescr(GameObject target, Kind kind, float time)
	{
		id = ++s_nextId;
		m_target = target;
		m_kind = kind;
		m_time = time;
	}

	public int id { get; private set; }

	public LTDescr setEase(LeanTweenType ease) { tweenType = ease; m_curve = null; return this; }
	public LTDescr setEase(AnimationCurve curve) { m_curve = curve; return this; }
	public LTDescr setOnComplete(Action action) { onComplete = action; return this; }
	public LTDescr setDelay(float delay) { m_delay = delay; return this; }
	public LTDescr setUseEstimatedTime(bool useEstimatedTime) { m_estimated = useEstimatedTime; return this; }
	public LTDescr setFrom(Vector3 from) { m_from = from; m_fromSet = true; return this; }

	/// <summary>Each leg (there or back) counts as one loop; without a count it goes on forever.</summary>
	public LTDescr setLoopPingPong() { m_pingPong = true; if (m_loops == 0) m_loops = -1; return this; }
	public LTDescr setLoopCount(int count) { m_loops = count; return this; }
	public LTDescr setRepeat(int count) { m_loops = count; return this; }

	/// <summary>Drops this tween without calling onComplete.</summary>
	public LTDescr cancel() { m_done = true; return this; }

	/// <summary>Advances by one frame; returns true when the tween has finished (onComplete is then due).</summary>
	internal bool Step()
	{
		float dt = m_estimated ? Time.unscaledDeltaTime : Time.deltaTime;
		if (m_delay > 0f)
		{
			m_delay -= dt;
			if (m_delay > 0f) return false;
			dt = -m_delay;
		}
		if (!m_started)
		{
			m_started = true;
			if (!m_fromSet) m_from = Current();
		}
		m_passed += dt;
		// A small tolerance keeps a tween of n frames' length from needing an extra frame to rounding.
		bool legEnd = m_passed >= m_time - 1e-5f;
		float ratio = legEnd ? 1f : m_passed / m_time;
		Apply(m_backwards ? 1f - ratio : ratio);
		if (!legEnd) return false;
		if (m_loops > 0) m_loops--;
		if (m_loops == 0) return true;
		m_passed = Math.Max(0f, m_passed - m_time);
		if (m_pingPong) m_backwards = !m_backwards;
		return false;
	}

	Vector3 Current()
	{
		Transform t = m_target.transform;
		switch (m_kind)
		{
			case Kind.Move: return t.position;
			case Kind.MoveX: return new Vector3(t.position.x, 0f, 0f);
			case Kind.MoveY: return new Vector3(t.position.y, 0f, 0f);
			case Kind.MoveLocal: return t.localPosition;
			case Kind.MoveLocalX: return new Vector3(t.localPosition.x, 0f, 0f);
			case Kind.MoveLocalY: return new Vector3(t.localPosition.y, 0f, 0f);
			case Kind.Scale: return t.localScale;
			case Kind.ScaleX: return new Vector3(t.localScale.x, 0f, 0f);
			case Kind.ScaleY: return new Vector3(t.localScale.y, 0f, 0f);
			case Kind.RotateLocal: return t.localEulerAngles;
			case Kind.Alpha: return new Vector3(LeanTween.GetAlpha(m_target), 0f, 0f);
			default: return m_from;
		}
	}

	void Apply(float ratio)
	{
		float e = m_curve != null ? m_curve.Evaluate(ratio) : LeanTweenEase.Evaluate(tweenType, ratio);
		Vector3 v = m_from + (m_to - m_from) * e;
		Transform t = m_target.transform;
		switch (m_kind)
		{
			case Kind.Move: t.position = v; break;
			case Kind.MoveX: t.position = new Vector3(v.x, t.position.y, t.position.z); break;
			case Kind.MoveY: t.position = new Vector3(t.position.x, v.x, t.position.z); break;
			case Kind.MoveLocal: t.localPosition = v; break;
			case Kind.MoveLocalX: t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z); break;
			case Kind.MoveLocalY: t.localPosition = new Vector3(t.localPosition.x, v.x, t.localPosition.z); break;
			case Kind.MovePath: t.position = Bezier(e); break;
			case Kind.Scale: t.localScale = v; break;
			case Kind.ScaleX: t.localScale = new Vector3(v.x, t.localScale.y, t.localScale.z); break;
			case Kind.ScaleY: t.localScale = new Vector3(t.localScale.x, v.x, t.localScale.z); break;
			case Kind.RotateLocal: t.localEulerAngles = v; break;
			case Kind.Alpha: LeanTween.SetAlpha(m_target, v.x); break;
			case Kind.Value: m_onFloat(v.x); break;
			case Kind.Value2: m_onVector2(new Vector2(v.x, v.y)); break;
		}
	}

	/// <summary>Cubic Bézier through path points given as {start, control near end, control near start, end}.</summary>
	Vector3 Bezier(float s)
	{
		float u = 1f - s;
		// Only the first four path points shape the curve here, while LeanTween chains each
		// further group of four into one longer path.
		return m_path[0] * (u * u * u) + m_path[2] * (3f * u * u * s) + m_path[1] * (3f * u * s * s) + m_path[3] * (s * s * s);
	}
}
