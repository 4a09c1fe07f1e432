// Stand-in for Unity's animation (Animator, Animation, AnimationClip, AnimationCurve) and ParticleSystem: state and timing without anything visible.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public struct AnimatorStateInfo
	{
		string m_name;

		internal AnimatorStateInfo(string name, float length)
		{
			m_name = name;
			this.length = length;
		}

		public float length { get; private set; }
		public bool IsName(string name) { return m_name == name; }
	}

	/// <summary>
	/// Holds the current state and the last trigger. With no controller graph, a state's length comes from
	/// SetStateLength (default 1 s) and a trigger changes the state only where SetTransition says so;
	/// both are set up like assets and outlive Engine.Reset.
	/// </summary>
	public sealed class Animator : Behaviour
	{
		static Dictionary<string, float> s_lengths = new Dictionary<string, float>();
		static Dictionary<string, string> s_transitions = new Dictionary<string, string>();

		[SerializeField] string m_State = "";
		string m_lastTrigger;

		/// <summary>Stand-in: the last trigger set and not reset since.</summary>
		public string LastTrigger { get { return m_lastTrigger; } }

		/// <summary>Stand-in: the length every animator reports for the named state.</summary>
		public static void SetStateLength(string stateName, float seconds) { s_lengths[stateName] = seconds; }
		/// <summary>Stand-in: setting this trigger on any animator makes the named state current.</summary>
		public static void SetTransition(string trigger, string stateName) { s_transitions[trigger] = stateName; }

		public void SetTrigger(string name)
		{
			m_lastTrigger = name;
			string state;
			if (s_transitions.TryGetValue(name, out state))
			{
				m_State = state;
			}
		}

		public void ResetTrigger(string name)
		{
			if (m_lastTrigger == name)
			{
				m_lastTrigger = null;
			}
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { m_State = stateName; }
		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { m_State = stateName; }
		public void Update(float deltaTime) { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			float length;
			return new AnimatorStateInfo(m_State, s_lengths.TryGetValue(m_State, out length) ? length : 1f);
		}
	}

	public sealed class AnimationClip : Object
	{
		/// <summary>Settable here so that the scene builders can give each clip its length.</summary>
		public float length { get; set; }
	}

	/// <summary>Legacy animation: plays a clip for its length in game time.</summary>
	public sealed class Animation : Behaviour
	{
		[SerializeField] AnimationClip m_Animation;
		[SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
		[SerializeField] List<string> m_ClipNames = new List<string>();
		string m_playing;
		float m_end;

		public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }
		public bool isPlaying { get { return m_playing != null && Time.time < m_end; } }

		public void AddClip(AnimationClip clip, string newName)
		{
			m_Clips.Add(clip);
			m_ClipNames.Add(newName);
		}

		public bool Play() { return Play(PlayMode.StopSameLayer); }
		public bool Play(PlayMode mode) { return m_Animation != null && Play(m_Animation.name, mode); }

		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			int index = m_ClipNames.IndexOf(animation);
			AnimationClip found = index >= 0 ? m_Clips[index] : (m_Animation != null && m_Animation.name == animation ? m_Animation : null);
			if (found == null)
			{
				return false;
			}
			m_playing = animation;
			m_end = Time.time + found.length;
			return true;
		}

		public bool IsPlaying(string name) { return isPlaying && m_playing == name; }
		public void Stop() { m_playing = null; }
	}

	public struct Keyframe
	{
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}

		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	/// <summary>Cubic Hermite between keys using their tangents; clamped to the end keys outside them.</summary>
	public class AnimationCurve
	{
		[SerializeField] Keyframe[] m_keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_keys.Clone(); }
			set
			{
				m_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				System.Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public float Evaluate(float time)
		{
			if (m_keys.Length == 0)
			{
				return 0f;
			}
			if (time <= m_keys[0].time)
			{
				return m_keys[0].value;
			}
			int i = 1;
			while (i < m_keys.Length && m_keys[i].time < time)
			{
				i++;
			}
			if (i == m_keys.Length)
			{
				return m_keys[i - 1].value;
			}
			Keyframe k0 = m_keys[i - 1];
			Keyframe k1 = m_keys[i];
			float dt = k1.time - k0.time;
			float s = (time - k0.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * dt * k0.outTangent
				+ (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}
	}

	/// <summary>Plays for its duration in game time (forever when looping); no particles are made.</summary>
	public sealed class ParticleSystem : Component
	{
		[SerializeField] float m_Duration = 5f;
		[SerializeField] bool m_Loop = true;
		[SerializeField] Color m_StartColor = Color.white;
		bool m_playing;
		float m_start;

		/// <summary>Settable here so that the scene builders can give each system its duration.</summary>
		public float duration { get { return m_Duration; } set { m_Duration = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
		public bool isPlaying { get { return m_playing && (m_Loop || Time.time - m_start < m_Duration); } }

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				system.m_playing = true;
				system.m_start = Time.time;
			}
		}

		public void Stop(bool withChildren = true)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				system.m_playing = false;
			}
		}

		public void Clear(bool withChildren = true) { }

		/// <summary>This system, and with children the active systems below it.</summary>
		List<ParticleSystem> Systems(bool withChildren)
		{
			List<ParticleSystem> systems = new List<ParticleSystem> { this };
			if (withChildren)
			{
				systems.AddRange(System.Array.FindAll(GetComponentsInChildren<ParticleSystem>(), p => p != this));
			}
			return systems;
		}
	}
}
