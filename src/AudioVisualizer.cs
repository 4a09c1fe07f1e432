/*
 * Drives a pulsing, colour-cycling sprite visualizer from an AudioSource's spectrum. Awake takes
 * every child of the root as a scaling pivot and finds each pivot's "Sprite" child, and Start
 * gives all sprites one shared material copy, so a single SetColor tints them together. Each frame
 * Update either runs an alpha fade or swings the tint between two colours, looks up an audio
 * source once if none is assigned, then scales the root from the low-band average and every
 * pivot's x from one mid-band sample. FadeIn, FadeOut and FadeInInit start fades by setting a
 * target alpha and speed.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioVisualizer : MonoBehaviour
{
	[SerializeField]
	private Material m_spriteMaterial;
	private Material m_spriteMatInstance;
	[SerializeField]
	private Color m_startColor;
	[SerializeField]
	private Color m_endColor;
	[SerializeField]
	private AudioSource m_audioSource;
	[SerializeField]
	private GameObject m_audioVisualizerRoot;
	[SerializeField]
	private List<GameObject> m_scalerPivots;
	[SerializeField]
	private List<GameObject> m_sprites;
	
	private float m_averageLowValue;
	private float[] m_spectrum;
	
	// Audio Source + Colour changing variables
	[SerializeField]
	private float m_colorChangeTimeMultiplier = 2.0f;
	[SerializeField]
	private float m_rootScaleMultiplier = 1.0f;
	[SerializeField]
	private float m_spriteScaleMultiplier = 100.0f;
	
	// Audio Source Triggering Variables
	private bool m_audioSourceSet = false;
	
	// Fading In/Out variables
	[SerializeField]
	private bool m_fading;
	private float m_fadeToValue;
	private Color m_fadeColor;
	[SerializeField]
	private float m_fadingMultiplier = 5.0f;
	
	void Awake()
	{
		// A copy is tinted so the shared asset stays unchanged on disk and for other users.
		m_spriteMatInstance = Instantiate(m_spriteMaterial) as Material;
		foreach (Transform transform in m_audioVisualizerRoot.transform)
		{
			m_scalerPivots.Add(transform.gameObject);
		}
		
		for (int i = 0; i < m_scalerPivots.Count; i++)
		{
			m_sprites.Add(m_scalerPivots[i].transform.FindChild("Sprite").gameObject);
		}
		
		// GetSpectrumData needs a power-of-two length between 64 and 8192; 512 bins are sampled
		// below up to index 225.
		m_spectrum = new float[512];
	}
	
	void Start()
	{
		m_spriteMatInstance.SetColor("_TintColor", m_startColor);
		for (int i = 0; i < m_sprites.Count; i++)
		{
			m_sprites[i].renderer.material = m_spriteMatInstance;
		}
		
		FadeInInit();
	}
	
	void Update()
	{
		if (m_fading)
		{
			// Lerping by deltaTime times a factor approaches the target exponentially and never
			// lands exactly, hence the 0.01 tolerance below.
			m_fadeColor.a = Mathf.Lerp(m_fadeColor.a, m_fadeToValue, Time.deltaTime * m_fadingMultiplier);
			m_spriteMatInstance.SetColor("_TintColor", m_fadeColor);
			// Only fades toward a positive alpha end; after FadeOut m_fading stays true, so the
			// colour cycle does not resume and the sprites stay transparent.
			if (m_fadeToValue > 0.0f)
			{
				if (Mathf.Abs(m_fadeToValue - m_fadeColor.a) < 0.01f)
				{
					m_fading = false;
				}
			}
		}
		else
		{
			// Sin is mapped from -1..1 to 0..1; with the multiplier at 2 one full start-end-start
			// cycle takes pi seconds, about 3.14.
			m_spriteMatInstance.SetColor("_TintColor", Color.Lerp(m_startColor, m_endColor, (Mathf.Sin(Time.time * m_colorChangeTimeMultiplier) + 1) * 0.5f));
		}
		
		// m_audioSourceSet ends the search after the first hit, so a source found and later
		// destroyed is not looked up again.
		if (m_audioSource == null && !m_audioSourceSet)
		{
			GameObject findObject = GameObject.Find("AudioSourcePool");
			if (findObject != null)
			{
				m_audioSource = findObject.transform.GetChild(1).GetComponent<AudioSource>();
				m_audioSourceSet = true;
			}
		}
		
		if (m_audioSource)
		{
			m_audioSource.GetSpectrumData(m_spectrum, 0, FFTWindow.Blackman);
			// Starting at 1 keeps the root at unit scale in silence; 64 bins of 0.02 each give
			// 1.02.
			m_averageLowValue = 1;
			
			const int ballSizeAverageSamples = 64;
			float ballSizeAverageSamplesInverse = 1.0f / ballSizeAverageSamples;
			for (int i = 0; i < ballSizeAverageSamples; i++)
			{
				m_averageLowValue += m_spectrum[i] * ballSizeAverageSamplesInverse;
			}
			
			// With integer arguments Random.Range excludes the maximum, so each factor is 1; only
			// z gets the root multiplier.
			m_audioVisualizerRoot.transform.localScale = new Vector3(m_averageLowValue * Random.Range(1, 2), m_averageLowValue * Random.Range(1, 2), m_averageLowValue * Random.Range(1, 2) * m_rootScaleMultiplier);
			
			// 512 * 0.41 = 209.92 truncates to 209, so bins 193, 209 and 225 are summed.
			int averageScaleSampleIndex = (int)(m_spectrum.Length * 0.41f);
			float averageScale = 1.0f + (m_spectrum[averageScaleSampleIndex] + m_spectrum[averageScaleSampleIndex - 16] + m_spectrum[averageScaleSampleIndex + 16]) * m_spriteScaleMultiplier;
			// Once the centre bin times the multiplier reaches 4 the scale snaps to 5; e.g. 0.05 *
			// 100 = 5 gives 5.
			averageScale = m_spectrum[averageScaleSampleIndex] * m_spriteScaleMultiplier < 4.0f ? averageScale : 5.0f;
			for (int x = 0; x < m_scalerPivots.Count; x++)
			{
				m_scalerPivots[x].transform.localScale = new Vector3(averageScale, 1f, 1f);
			}
		}
	}
	
	public void FadeIn()
	{
		// Fades start from the current tint, so a fade begun mid-cycle keeps that colour's RGB.
		m_fadeColor = m_spriteMatInstance.GetColor("_TintColor");
		m_fadingMultiplier = 2.0f;
		m_fadeToValue = 1.0f;
		m_fading = true;
	}
	
	public void FadeOut()
	{
		m_fadeColor = m_spriteMatInstance.GetColor("_TintColor");
		m_fadingMultiplier = 5.0f;
		m_fadeToValue = 0.0f;
		m_fading = true;
	}
	
	public void FadeInInit()
	{
		m_fadeColor = m_spriteMatInstance.GetColor("_TintColor");
		// Alpha is zeroed and applied at once so the first frame is invisible, then a slow 0.1
		// speed fades in.
		m_fadeColor.a = 0.0f;
		m_spriteMatInstance.SetColor("_TintColor", m_fadeColor);
		m_fadingMultiplier = 0.1f;
		m_fadeToValue = 1.0f;
		m_fading = true;
	}
}
