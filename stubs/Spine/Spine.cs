// Stand-in for the Spine runtime: the skeleton, bone and curve types the game's RotateTimeline uses.
using System;

namespace Spine
{
	/// <summary>A growable list whose backing array is open to callers; Items may be longer than Count.</summary>
	public class ExposedList<T>
	{
		public T[] Items;
		public int Count;

		public ExposedList(int capacity = 4)
		{
			Items = new T[capacity];
		}

		public void Add(T item)
		{
			if (Count == Items.Length) Array.Resize(ref Items, Math.Max(4, Count * 2));
			Items[Count++] = item;
		}
	}

	/// <summary>A keyed event fired by an animation; the rotate timeline fires none.</summary>
	public class Event
	{
	}

	/// <summary>A bone's setup pose.</summary>
	public class BoneData
	{
		public float rotation;
	}

	/// <summary>A posed bone: rotation starts at the setup rotation and is changed by timelines.</summary>
	public class Bone
	{
		public BoneData data;
		public float rotation;

		public Bone(BoneData data)
		{
			this.data = data;
			rotation = data.rotation;
		}
	}

	public class Skeleton
	{
		public ExposedList<Bone> bones = new ExposedList<Bone>();
		public float A = 1f;
	}

	public class Animation
	{
		/// <summary>
		/// Index of the first frame whose time (values[i], every step entries) is past target; the
		/// caller makes sure target is before the last frame.
		/// </summary>
		public static int binarySearch(float[] values, float target, int step)
		{
			int low = 0, high = values.Length / step - 1;
			while (low < high)
			{
				int mid = (low + high) / 2;
				if (values[mid * step] > target) high = mid;
				else low = mid + 1;
			}
			return low * step;
		}
	}

	/// <summary>A timeline whose segment between each frame and the next is linear, stepped or a Bézier curve.</summary>
	public abstract class CurveTimeline
	{
		const int LINEAR = 0, STEPPED = 1, BEZIER = 2;

		readonly int[] m_types;
		readonly float[] m_controls; // cx1, cy1, cx2, cy2 per segment

		protected CurveTimeline(int frameCount)
		{
			m_types = new int[Math.Max(0, frameCount - 1)];
			m_controls = new float[m_types.Length * 4];
		}

		public void SetLinear(int frameIndex) { m_types[frameIndex] = LINEAR; }
		public void SetStepped(int frameIndex) { m_types[frameIndex] = STEPPED; }

		/// <summary>Control points of the segment's unit curve from (0,0) to (1,1).</summary>
		public void SetCurve(int frameIndex, float cx1, float cy1, float cx2, float cy2)
		{
			m_types[frameIndex] = BEZIER;
			int i = frameIndex * 4;
			m_controls[i] = cx1; m_controls[i + 1] = cy1; m_controls[i + 2] = cx2; m_controls[i + 3] = cy2;
		}

		/// <summary>Maps the linear fraction of a segment (0..1) through that segment's curve.</summary>
		public float GetCurvePercent(int frameIndex, float percent)
		{
			switch (m_types[frameIndex])
			{
				case STEPPED: return 0f;
				case BEZIER: break;
				default: return percent;
			}
			int i = frameIndex * 4;
			float x1 = m_controls[i], y1 = m_controls[i + 1], x2 = m_controls[i + 2], y2 = m_controls[i + 3];
			// Finds the curve parameter whose x is percent by bisection (x grows with the parameter), then returns its y.
			float lo = 0f, hi = 1f, s = percent;
			for (int n = 0; n < 30; n++)
			{
				s = (lo + hi) / 2f;
				if (Cubic(x1, x2, s) < percent) lo = s;
				else hi = s;
			}
			return Cubic(y1, y2, s);
		}

		static float Cubic(float c1, float c2, float s)
		{
			float u = 1f - s;
			return 3f * u * u * s * c1 + 3f * u * s * s * c2 + s * s * s;
		}

		public abstract void Apply(Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha);
	}
}
