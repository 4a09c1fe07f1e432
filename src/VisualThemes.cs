/*
 * Picks and blends the scene's visual theme from the player's progress. Awake splits the
 * GameManager level list into episodes at gate levels and gives each level element its own
 * material copy. Start picks a level and applies the matching theme: background, main light, star
 * particles, and specular and rim colors blended on those copies by coroutines over one second.
 * The trigger lookups use a trigger's list position to return from/to pairs taken from the theme
 * before it and its own theme, and to find the map level where its gate sits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Triggers are looked up by list position: position k pairs with theme k and with the k-th gate
/// level; position 0 stands for the start of the map.
/// </summary>
public class VisualThemes : MonoBehaviour 
{
	/* Collective visual elements */
	[SerializeField]
	private List<VisualThemeTrigger> m_visualThemeTriggers;

	[Header("Theme related elements")]
	
	/* Background sphere */
	[SerializeField]
	[Header("Background sphere")]
	private VisualThemeBackground m_background;

	/* Stars particle  */
	[SerializeField]
	[Header("Stars background particles")]
	private VisualThemeParticleSystem m_starParticles;
	
	/* Sun light */
	[SerializeField]
	[Header("Scene main light")]
	private VisualThemeLight m_mainLight;

	[SerializeField]
	[Header("Modifiable Elements with Shared Materials")]
	private List<GameObject> m_levelElements;

	/// <summary>
	/// Theme i is used for levels from m_gates[i] up to, but not including, m_gates[i + 1]; the
	/// lookups below read indices up to m_gates.Count - 1.
	/// </summary>
	[SerializeField]
	[Header("Visual Themes ( in order they should appear )")]
	private List<VisualTheme> m_themes;

	/// <summary>
	/// Holds 0 and then every gate level index in ascending order, so consecutive entries bound an
	/// episode; gates at levels 5 and 12 give [0, 5, 12]: levels 0–4 are episode 0, 5–11 episode 1,
	/// and 12 onward episode 2.
	/// </summary>
	private List<int> m_gates = new List<int>();

	/* Local variables */
	private List<Material> m_sharedMaterials;
	/// <summary>
	/// Colors read when a blend starts; every element lerps from them.
	/// </summary>
	private Color m_specularColor;
	private Color m_rimColor;

	/* Methods */
	void Awake()
	{
		m_gates.Clear();
		m_gates.Add(0);

		for ( int i = 0; i < SingletonMonoBehaviour<GameManager>.Instance.m_levels.Count; ++i )
		{
			LevelData levelData = SingletonMonoBehaviour<GameManager>.Instance.m_levels[i];

			if ( levelData.IsGate )
			{
				m_gates.Add(i);
			}
		}

		m_sharedMaterials = new List<Material>();

		for ( int i = 0; i < m_levelElements.Count; ++i )
		{
			// Reading renderer.material gives the renderer its own copy of the material, so theme
			// colors touch only these elements; copies are stored in the same order as
			// m_levelElements, so index i matches in both lists.
			Material instantiatedMaterial = m_levelElements[i].renderer.material;
			m_sharedMaterials.Add(instantiatedMaterial);
		}
	}
	
	void Start() 
	{
		// Shows the theme of the level after the last one played, except after the last level,
		// which has no next one; with a gate at 5, last played 4 selects level 5 and so theme 1.
		int lastPlayedLevel = SingletonMonoBehaviour<GameManager>.Instance.LastPlayedLevelIndex;

		if ( SingletonMonoBehaviour<GameManager>.Instance.IsLastLevel(lastPlayedLevel) )
		{
			SetThemeBasedOnLastPlayedLevel(lastPlayedLevel);
		}
		else
		{
			SetThemeBasedOnLastPlayedLevel(lastPlayedLevel + 1);
		}
	}

	void OnDestroy()
	{
		for ( int i = 0; i < m_sharedMaterials.Count; ++i )
		{
			// Material copies made through renderer.material are not released with their objects,
			// so they are destroyed here.
			Object.Destroy(m_sharedMaterials[i]);
		}
	}

	public void SetThemeBasedOnLastPlayedLevel(int lastPlayedLevel)
	{
		// Every gate pair is checked and each match calls SetTheme; with gates [0, 5, 12] and
		// level 7, i = 0 hits the second branch and i = 1 the first, both applying theme 1. With
		// no gate levels m_gates is [0] and nothing is applied.
		for ( int i = 0; i < m_gates.Count - 1; ++i )
		{
			if ( lastPlayedLevel >= m_gates[i] && lastPlayedLevel < m_gates[i + 1] )
			{
				// Both texture arguments are the theme's blend-to texture.
				SetTheme(m_themes[i].GetBackgroundBlendToTexture(), 
					m_themes[i].GetBackgroundBlendToTexture(),  
					m_themes[i].GetLightColor(), 
					m_themes[i].GetStarParticlesStartColor(),
					m_themes[i].GetSpecularColor(),
					m_themes[i].GetRimColor());
			}
			else if ( lastPlayedLevel >= m_gates[i + 1] )
			{
				SetTheme(m_themes[i + 1].GetBackgroundBlendToTexture(), 
					m_themes[i + 1].GetBackgroundBlendToTexture(),  
					m_themes[i + 1].GetLightColor(), 
					m_themes[i + 1].GetStarParticlesStartColor(),
					m_themes[i + 1].GetSpecularColor(),
					m_themes[i + 1].GetRimColor());
			}
		}
	}

	/// <summary>
	/// Same scan as above, keeping the last match: gates [0, 5, 12] and level 13 give 1 and then 2,
	/// so 2 is returned; level 3 gives 0; with no gate levels the result stays 0.
	/// </summary>
	public int GetEpisodeBasedOnLastPlayedLevel(int lastPlayerLevelIndex)
	{
		int returnValue = 0;

		for ( int i = 0; i < m_gates.Count - 1; ++i )
		{
			if ( lastPlayerLevelIndex >= m_gates[i] && lastPlayerLevelIndex < m_gates[i + 1] )
			{
				returnValue = i;
			}
			else if ( lastPlayerLevelIndex >= m_gates[i + 1] )
			{
				returnValue = i + 1;
			}
		}

		return returnValue;
	}
	
	private void SetTheme(Texture backgroundBlendBaseTexture, Texture backgroundBlendToTexture, Color lightColor, Color particleColor, Color specColor, Color rimColor)
	{
		m_background.Blend(backgroundBlendBaseTexture, backgroundBlendToTexture, true, true);

		m_mainLight.BlendColor(lightColor);
		
		// The same color is added twice so both start color entries show it.
		List<Color> startColors = new List<Color>();
		startColors.Add(particleColor);
		startColors.Add(particleColor);

		m_starParticles.SetStartColors(startColors);

		// Specular and rim run as separate coroutines, each over one second.
		BlendSpecularColor(specColor);
		BlendRimColor(rimColor);
	}

	public VisualThemeBackground GetBackground()
	{
		return m_background;
	}

	public VisualThemeLight GetLight()
	{
		return m_mainLight;
	}

	public VisualThemeParticleSystem GetStarParticles()
	{
		return m_starParticles;
	}

	public Texture GetLevelBaseElementTexture(int levelIndex)
	{
		// Theme 0 is kept when no gate pair matches, as when m_gates holds only 0.
		Texture returnValue = m_themes[0].GetLevelBaseElementTexture();

		for ( int i = 0; i < m_gates.Count - 1; ++i )
		{
			if ( levelIndex >= m_gates[i] && levelIndex < m_gates[i + 1] )
			{
				returnValue = m_themes[i].GetLevelBaseElementTexture();
			}
			else if ( levelIndex >=  m_gates[i + 1] )
			{
				returnValue = m_themes[i + 1].GetLevelBaseElementTexture();
			}
		}

		return returnValue;
	}

	public Transform GetTriggerTransformBasedOnGate(VisualThemeTrigger visualTrigger)
	{
		Transform returnTransform = null;
		int gatesIndex = m_visualThemeTriggers.IndexOf(visualTrigger);

		if ( gatesIndex == 0 )
		{
			returnTransform = SingletonMonoBehaviour<MapManager>.Instance.SelectableLevels[0].transform;
		}
		else
		{
			// Counts gate levels in level order: trigger 2 resolves to the second gate level and
			// the SelectableLevels entry at that level's index. A trigger not in the list gives -2
			// here, which never matches, so null is returned.
			int triggerGateIndex = gatesIndex - 1;
			int iteratedGateTriggersNumber = 0; 
			
			for ( int i = 0; i < SingletonMonoBehaviour<GameManager>.Instance.m_levels.Count; ++i )
			{
				LevelData levelData = SingletonMonoBehaviour<GameManager>.Instance.m_levels[i];
				
				if ( levelData.IsGate )
				{
					if ( iteratedGateTriggersNumber == triggerGateIndex )
					{
						returnTransform = SingletonMonoBehaviour<MapManager>.Instance.SelectableLevels[i].transform;
					}

					++iteratedGateTriggersNumber;
				}
			}
		}

		return returnTransform;
	}
	
	public List<Color> GetParticleSystemColors(VisualThemeTrigger visualTrigger)
	{
		List<Color> colors = new List<Color>();
		
		int indexVisualTrigger = m_visualThemeTriggers.IndexOf(visualTrigger);

		// The result is the earlier theme's start and end colors followed by this theme's; trigger
		// 0 has no earlier theme, so theme 0's pair is repeated.
		if ( indexVisualTrigger == 0 )
		{
			colors.Add(m_themes[indexVisualTrigger].GetStarParticlesStartColor());
			colors.Add(m_themes[indexVisualTrigger].GetStarParticlesEndColor());
			colors.Add(m_themes[indexVisualTrigger].GetStarParticlesStartColor());
			colors.Add(m_themes[indexVisualTrigger].GetStarParticlesEndColor());
		}
		else
		{
			colors.Add(m_themes[indexVisualTrigger - 1].GetStarParticlesStartColor());
			colors.Add(m_themes[indexVisualTrigger - 1].GetStarParticlesEndColor());
			colors.Add(m_themes[indexVisualTrigger].GetStarParticlesStartColor());
			colors.Add(m_themes[indexVisualTrigger].GetStarParticlesEndColor());
		}
		
		return colors;
	}
	
	public List<Texture> GetBackgroundTextures(VisualThemeTrigger visualTrigger)
	{
		List<Texture> textures = new List<Texture>();
	
		int indexVisualTrigger = m_visualThemeTriggers.IndexOf(visualTrigger);

		// Returns [from, to]; trigger 0 gets its own texture twice.
		if ( indexVisualTrigger == 0 )
		{
			textures.Add(m_themes[indexVisualTrigger].GetBackgroundBlendToTexture());
			textures.Add(m_themes[indexVisualTrigger].GetBackgroundBlendToTexture());
		}
		else
		{
			textures.Add(m_themes[indexVisualTrigger - 1].GetBackgroundBlendToTexture());
			textures.Add(m_themes[indexVisualTrigger].GetBackgroundBlendToTexture());
		}

		return textures;
	}
	
	public List<Color> GetLightColors(VisualThemeTrigger visualTrigger)
	{
		List<Color> colors = new List<Color>();

		int indexVisualTrigger = m_visualThemeTriggers.IndexOf(visualTrigger);

		// Returns [from, to] light colors, as for the background textures.
		if ( indexVisualTrigger == 0 )
		{
			colors.Add(m_themes[indexVisualTrigger].GetLightColor());
			colors.Add(m_themes[indexVisualTrigger].GetLightColor());
		}
		else
		{
			colors.Add(m_themes[indexVisualTrigger - 1].GetLightColor());
			colors.Add(m_themes[indexVisualTrigger].GetLightColor());
		}
		
		return colors;
	}

	public List<Color> GetSpecularColors(VisualThemeTrigger visualTrigger)
	{
		List<Color> colors = new List<Color>();
		
		int indexVisualTrigger = m_visualThemeTriggers.IndexOf(visualTrigger);
		
		// Returns [from, to] specular colors; trigger 0 repeats its own.
		if ( indexVisualTrigger == 0 )
		{
			colors.Add(m_themes[indexVisualTrigger].GetSpecularColor());
			colors.Add(m_themes[indexVisualTrigger].GetSpecularColor());
		}
		else
		{
			colors.Add(m_themes[indexVisualTrigger - 1].GetSpecularColor());
			colors.Add(m_themes[indexVisualTrigger].GetSpecularColor());
		}

		return colors;
	}

	public List<Color> GetRimColors(VisualThemeTrigger visualTrigger)
	{
		List<Color> colors = new List<Color>();
		
		int indexVisualTrigger = m_visualThemeTriggers.IndexOf(visualTrigger);
		
		// Returns [from, to] rim colors; trigger 0 repeats its own.
		if ( indexVisualTrigger == 0 )
		{
			colors.Add(m_themes[indexVisualTrigger].GetRimColor());
			colors.Add(m_themes[indexVisualTrigger].GetRimColor());
		}
		else
		{
			colors.Add(m_themes[indexVisualTrigger - 1].GetRimColor());
			colors.Add(m_themes[indexVisualTrigger].GetRimColor());
		}
		
		return colors;
	}

	public void BlendSpecularColor(Color newColor)
	{
		// The first copy's current color is the start for every element, so m_sharedMaterials must
		// hold at least one material.
		m_specularColor = m_sharedMaterials[0].GetColor("_SpecColor");
		StartCoroutine(UpdateSpecularColor(1.0f, newColor));
	}
	
	public void BlendRimColor(Color newColor)
	{
		m_rimColor = m_sharedMaterials[0].GetColor("_RimColor");
		StartCoroutine(UpdateRimColor(1.0f, newColor));
	}

	private IEnumerator UpdateSpecularColor(float duration, Color colorTo)
	{
		// t grows by frame time over duration: with duration 1 at 60 frames per second, about 60
		// steps. Each step writes the same lerped color into every copy and assigns that copy back
		// to its renderer.
		float t = 0.0f;
		while (t < 1.0f)
		{
			for ( int i = 0; i < m_levelElements.Count; ++i )
			{
				Color temp = Color.Lerp(m_specularColor, colorTo, t);
				
				m_sharedMaterials[i].SetColor("_SpecColor", temp);

				m_levelElements[i].renderer.sharedMaterial = m_sharedMaterials[i];
			}
			
			yield return null;
			
			// t advances after the yield, so the first frame writes the start color exactly.
			t += Time.deltaTime / duration;
		}
	}

	private IEnumerator UpdateRimColor(float duration, Color colorTo)
	{
		float t = 0.0f;
		while (t < 1.0f)
		{
			for ( int i = 0; i < m_levelElements.Count; ++i )
			{
				Color temp = Color.Lerp(m_rimColor, colorTo, t);
				
				m_sharedMaterials[i].SetColor("_RimColor", temp);
				
				m_levelElements[i].renderer.sharedMaterial = m_sharedMaterials[i];
			}
			
			yield return null;
			
			t += Time.deltaTime / duration;
		}
	}
}
