/*
 * On wake, moves the theme trigger to the spot its parent VisualThemes manager gives it and caches
 * the shared background, light and particles. It also caches this trigger's textures and its
 * before and later colours. When an object carrying a VisualThemeController leaves the trigger, it
 * plays the theme-change sound and asks the controller which case applies. Forward cases blend the
 * background, light, particles, specular and rim towards the later set, and backward cases towards
 * the before set. Cases that reset start the background blend from an end; the others continue
 * from the current blend value.
 */
using UnityEngine;
using System.Collections.Generic;

public class VisualThemeTrigger : MonoBehaviour
{
	private VisualThemes m_visualThemesManager;
	
	private VisualThemeBackground m_background;
	private Texture m_backgroundBlendBaseTexture;
	private Texture m_backgroundBlendToTexture;
	
	private VisualThemeLight m_mainLight;
	private Color m_lightColorBefore;
	private Color m_lightColorLater;
	
	private VisualThemeParticleSystem m_starParticles;
	private List<Color> m_starParticleColorsBefore = new List<Color>();
	private List<Color> m_starParticleColorsLater = new List<Color>();
	
	private Color m_specularColorBefore;
	private Color m_specularColorLater;
	
	private Color m_rimColorBefore;
	private Color m_rimColorLater;	
	
	private void Awake()
	{
		// The parent must carry VisualThemes, since every setter below reads from this reference.
		m_visualThemesManager = transform.parent.GetComponent<VisualThemes>();
		
		// Position and angles come from the manager's transform for this trigger and replace where
		// the trigger was placed.
		transform.position = m_visualThemesManager.GetTriggerTransformBasedOnGate( this ).position;
		transform.localEulerAngles = m_visualThemesManager.GetTriggerTransformBasedOnGate( this ).localEulerAngles;
		
		SetBackground();
		SetLight();
		SetStarParticles();
		SetBackgroundTextures();	
		SetLightColors();
		SetStarParticlesColors();
		SetSpecularColors();
		SetRimColors();
	}

	private void SetBackground()
	{
		m_background = m_visualThemesManager.GetBackground();
	}
	
	private void SetLight()
	{
		m_mainLight = m_visualThemesManager.GetLight();
	}

	private void SetStarParticles()
	{
		m_starParticles = m_visualThemesManager.GetStarParticles();
	}

	private void SetBackgroundTextures()
	{
		// Entry 0 becomes the base texture and entry 1 the blend-to texture passed to Blend.
		List<Texture> backgroundTextures = m_visualThemesManager.GetBackgroundTextures( this );
		m_backgroundBlendBaseTexture = backgroundTextures[ 0 ];
		m_backgroundBlendToTexture = backgroundTextures[ 1 ];
	}

	private void SetLightColors()
	{
		// Entry 0 is used when going back and entry 1 when going forward; the specular and rim
		// lists follow the same layout.
		List<Color> lightColors = m_visualThemesManager.GetLightColors( this );
		m_lightColorBefore = lightColors[ 0 ];
		m_lightColorLater = lightColors[ 1 ];
	}
	
	private void SetStarParticlesColors()
	{
		// Cleared first so each list holds exactly two colours, the pair SetStartColors chooses
		// from.
		m_starParticleColorsBefore.Clear();
		m_starParticleColorsLater.Clear();
		
		// Entries 0 and 1 form the before pair and entries 2 and 3 the later pair, so the list
		// needs at least four colours.
		List<Color> starParticlesColors = m_visualThemesManager.GetParticleSystemColors( this );
		m_starParticleColorsBefore.Add(starParticlesColors[ 0 ]);
		m_starParticleColorsBefore.Add(starParticlesColors[ 1 ]);
		m_starParticleColorsLater.Add(starParticlesColors[ 2 ]);
		m_starParticleColorsLater.Add(starParticlesColors[ 3 ]);
	}
	
	private void SetSpecularColors()
	{
		List<Color> specularColors = m_visualThemesManager.GetSpecularColors( this );
		m_specularColorBefore = specularColors[ 0 ];
		m_specularColorLater = specularColors[ 1 ];
	}

	private void SetRimColors()
	{
		List<Color> rimColors = m_visualThemesManager.GetRimColors( this );
		m_rimColorBefore = rimColors[ 0 ];
		m_rimColorLater = rimColors[ 1 ];
	}

	private void OnTriggerExit(Collider cameraTriggerComponent)
	{
		// Only colliders carrying a VisualThemeController react; any other collider leaving is
		// ignored.
		if (cameraTriggerComponent.GetComponent<VisualThemeController>()) 
		{
			Fabric.EventManager.Instance.PostEvent ("Play/Map/Themes/ThemeChange");

			VisualThemeController visualThemeController = cameraTriggerComponent.GetComponent<VisualThemeController> ();

			// AreWeChangingTexture also stores this trigger as the latest, so the next crossing is
			// compared against it.
			switch (visualThemeController.AreWeChangingTexture (this)) 
			{
			case VisualThemeController.TriggerEnterCases.LaterOnSpline:
				// Crossing a later trigger loads its textures, resets the blend to 0 and runs it
				// up to 1, together with the later colours.
				m_background.Blend( m_backgroundBlendBaseTexture, m_backgroundBlendToTexture, true, true );
				m_mainLight.BlendColor( m_lightColorLater );
				m_starParticles.SetStartColors( m_starParticleColorsLater );
				m_visualThemesManager.BlendSpecularColor( m_specularColorLater );
				m_visualThemesManager.BlendRimColor( m_rimColorLater );
				break;
			case VisualThemeController.TriggerEnterCases.SameAndMovingForward:
				// Crossing the same trigger forward continues from the current blend value, so a
				// half-finished reverse turns around without a jump.
				m_background.Blend( m_backgroundBlendBaseTexture, m_backgroundBlendToTexture, true, false );
				m_mainLight.BlendColor( m_lightColorLater );
				m_starParticles.SetStartColors( m_starParticleColorsLater );
				m_visualThemesManager.BlendSpecularColor( m_specularColorLater );
				m_visualThemesManager.BlendRimColor( m_rimColorLater );
				break;
			case VisualThemeController.TriggerEnterCases.SameAndMovingBack:
				// Going back through the same trigger runs the blend down towards 0 from wherever
				// it is, together with the before colours.
				m_background.Blend( m_backgroundBlendBaseTexture, m_backgroundBlendToTexture, false, false );
				m_mainLight.BlendColor( m_lightColorBefore );
				m_starParticles.SetStartColors( m_starParticleColorsBefore );
				m_visualThemesManager.BlendSpecularColor( m_specularColorBefore );
				m_visualThemesManager.BlendRimColor( m_rimColorBefore );
				break;
			case VisualThemeController.TriggerEnterCases.BeforeOnSpline:
				// Reaching an earlier trigger loads its textures, resets the blend to 1 and runs
				// it down to 0, together with the before colours.
				m_background.Blend( m_backgroundBlendBaseTexture, m_backgroundBlendToTexture, false, true );
				m_mainLight.BlendColor( m_lightColorBefore );
				m_starParticles.SetStartColors( m_starParticleColorsBefore );
				m_visualThemesManager.BlendSpecularColor( m_specularColorBefore );
				m_visualThemesManager.BlendRimColor( m_rimColorBefore );
				break;
			}		
		}
	}
}
