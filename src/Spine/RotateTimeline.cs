/*
 * Animates one bone's rotation from keyframes stored flat as time, angle pairs. Apply finds the
 * pair of keyframes around the given time, eases between them with the curve from CurveTimeline,
 * and moves the bone's current rotation toward bone.data.rotation plus the keyed angle by the
 * fraction alpha. Every angle difference is wrapped into -180 to 180 degrees, so the bone turns
 * the shorter way.
 */
namespace Spine {
	public class RotateTimeline : CurveTimeline {
		/// <summary>
		/// Offsets within frames: -2 steps from a frame's time back to the previous frame's time,
		/// and 1 steps from a time to its angle.
		/// </summary>
		protected const int PREV_FRAME_TIME = -2;
		protected const int FRAME_VALUE = 1;

		internal int boneIndex;
		internal float[] frames; // time, angle, ...

		public RotateTimeline (int frameCount) : base(frameCount) {
			// Two floats per frame, so 3 frames take 6 slots.
			frames = new float[frameCount << 1];
		}

		public int BoneIndex { get { return boneIndex; } set { boneIndex = value; } }
		public float[] Frames { get { return frames; } set { frames = value; } }

		/** @param frameIndex between 0 and <= frameCount, inclusive. */
		public void SetFrame (int frameIndex, float time, float angle) {
			// Frame 2 becomes slot 4 for the time and slot 5 for the angle.
			frameIndex <<= 1;
			frames[frameIndex] = time;
			frames[frameIndex + FRAME_VALUE] = angle;
		}

		override public void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha) {
			float[] frames = this.frames;
			if (time < frames[0]) return; // Time is before first frame.

			Bone bone = skeleton.bones.Items[boneIndex];

			// Past the last key, the bone is held at the last angle.
			if (time >= frames[frames.Length - 2]) { // Time is after last frame.
				float amount = bone.data.rotation + frames[frames.Length - 1] - bone.rotation;
				// Wrapping makes 350 become -10, so the bone turns 10 degrees back instead of 350
				// forward.
				while (amount > 180)
					amount -= 360;
				while (amount < -180)
					amount += 360;
				bone.rotation += amount * alpha;
				return;
			}

			// Interpolate between the previous frame and the current frame.
			int frameIndex = Animation.binarySearch(frames, time, 2);
			float prevFrameValue = frames[frameIndex - 1];
			float frameTime = frames[frameIndex];
			// With a previous time of 1, a frame time of 2 and time 1.25, percent is 1 - (-0.75 /
			// -1) = 0.25.
			float percent = 1 - (time - frameTime) / (frames[frameIndex + PREV_FRAME_TIME] - frameTime);
			// The curve index is the pair's number, so frameIndex 4 uses curve 1; percent is
			// clamped to 0 to 1 first.
			percent = GetCurvePercent((frameIndex >> 1) - 1, percent < 0 ? 0 : (percent > 1 ? 1 : percent));

			// From 170 to -170 the raw difference is -340, which wraps to +20, so the angle passes
			// through 180.
			float amount2 = frames[frameIndex + FRAME_VALUE] - prevFrameValue;
			while (amount2 > 180)
				amount2 -= 360;
			while (amount2 < -180)
				amount2 += 360;
			amount2 = bone.data.rotation + (prevFrameValue + amount2 * percent) - bone.rotation;
			while (amount2 > 180)
				amount2 -= 360;
			while (amount2 < -180)
				amount2 += 360;
			bone.rotation += amount2 * alpha;
		}
	}
}
