// Stand-in for LeanTween's LeanTweenType: the easing curves the game's scripts name, and their formulas.
using System;

/// <summary>
/// The names match LeanTween's, but the set is smaller and the numeric values differ, since
/// LeanTween's enum starts with notUsed before linear, so only the names carry over.
/// </summary>
public enum LeanTweenType
{
	linear,
	easeInSine,
	easeOutSine,
	easeInOutSine,
	easeOutQuad,
	easeInOutQuad,
	easeInCubic,
	easeOutCubic,
	easeInOutCubic,
	easeOutQuart,
	easeInExpo,
	easeOutExpo,
	easeInBack,
	easeOutBack,
	easeInOutBack,
	easeOutElastic,
	easeOutBounce,
}

static class LeanTweenEase
{
	const float s_back = 1.70158f;

	/// <summary>Maps the linear progress t (0..1) through the ease; back and elastic overshoot 0..1.</summary>
	public static float Evaluate(LeanTweenType type, float t)
	{
		switch (type)
		{
			case LeanTweenType.easeInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
			case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
			case LeanTweenType.easeInOutSine: return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
			case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
			case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case LeanTweenType.easeInCubic: return t * t * t;
			case LeanTweenType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
			case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
			case LeanTweenType.easeOutQuart: return 1f - (float)Math.Pow(1f - t, 4);
			case LeanTweenType.easeInExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * t - 10);
			case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
			case LeanTweenType.easeInBack: return t * t * ((s_back + 1f) * t - s_back);
			case LeanTweenType.easeOutBack: { float u = t - 1f; return 1f + u * u * ((s_back + 1f) * u + s_back); }
			case LeanTweenType.easeInOutBack:
			{
				// Same overshoot on both halves, with the back constant scaled by 1.525.
				float s = s_back * 1.525f;
				float u = 2f * t;
				if (u < 1f) return 0.5f * u * u * ((s + 1f) * u - s);
				u -= 2f;
				return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
			}
			case LeanTweenType.easeOutElastic:
				if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
				return (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * (2 * Math.PI / 3)) + 1);
			case LeanTweenType.easeOutBounce: return Bounce(t);
			default: return t;
		}
	}

	static float Bounce(float t)
	{
		const float n = 7.5625f, d = 2.75f;
		if (t < 1f / d) return n * t * t;
		if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
		if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
		t -= 2.625f / d;
		return n * t * t + 0.984375f;
	}
}
