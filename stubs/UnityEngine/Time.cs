// Stand-in for Unity's Time: a fixed 1/60 s frame, scaled and unscaled clocks, fixed steps of fixedDeltaTime; nothing sleeps.
namespace UnityEngine
{
	public sealed class Time
	{
		internal const float FrameSeconds = 1f / 60f;

		internal static double s_time, s_unscaledTime, s_fixedTime;
		static float s_deltaTime, s_timeScale;
		static int s_frameCount;

		static Time() { Reset(); }

		public static float deltaTime { get { return s_deltaTime; } }
		public static float unscaledDeltaTime { get { return FrameSeconds; } }
		public static float time { get { return (float)s_time; } }
		public static float unscaledTime { get { return (float)s_unscaledTime; } }
		/// <summary>
		/// Counts simulated frames at 1/60 s each, unlike Unity, which reads the real clock, so it
		/// does not advance within a frame.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_unscaledTime; } }
		public static float fixedTime { get { return (float)s_fixedTime; } }
		public static int frameCount { get { return s_frameCount; } }
		public static float fixedDeltaTime { get; set; }
		public static float timeScale { get { return s_timeScale; } set { s_timeScale = Mathf.Max(0f, value); } }

		internal static void Reset()
		{
			s_time = s_unscaledTime = s_fixedTime = 0;
			s_timeScale = 1f;
			s_deltaTime = FrameSeconds;
			s_frameCount = 0;
			fixedDeltaTime = 0.02f;
		}

		/// <summary>Starts a frame; returns how many fixed steps fall in it.</summary>
		internal static int Advance()
		{
			s_frameCount++;
			s_deltaTime = FrameSeconds * s_timeScale;
			s_time += s_deltaTime;
			s_unscaledTime += FrameSeconds;
			int steps = 0;
			while (fixedDeltaTime > 0f && s_fixedTime + fixedDeltaTime <= s_time + 1e-9)
			{
				s_fixedTime += fixedDeltaTime;
				steps++;
			}
			return steps;
		}
	}
}
