// Stand-in for Unity's audio (AudioSource, AudioListener, AudioClip): plays nothing; a source counts as playing for its clip's length in game time.
namespace UnityEngine
{
	public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
	public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

	public sealed class AudioClip : Object
	{
		/// <summary>Settable here so that a clip can be given a length.</summary>
		public float length { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] bool m_Loop;
		bool m_playing;
		float m_start;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool isPlaying { get { return m_playing && m_Clip != null && (m_Loop || Time.time - m_start < m_Clip.length); } }

		public void Play()
		{
			m_playing = true;
			m_start = Time.time;
		}

		public void Stop() { m_playing = false; }

		/// <summary>Silence: every band is zero.</summary>
		public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { System.Array.Clear(samples, 0, samples.Length); }
	}

	public sealed class AudioListener : Behaviour
	{
		static float s_volume = 1f;

		static AudioListener()
		{
			Engine.OnReset += () => s_volume = 1f;
		}

		public static float volume { get { return s_volume; } set { s_volume = value; } }
	}
}
