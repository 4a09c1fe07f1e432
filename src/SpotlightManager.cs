using UnityEngine;

/// <summary>
/// Swings one stage spotlight between off and on poses with LeanTween and blinks an extra light
/// while it moves.
/// </summary>
public class SpotlightManager : MonoBehaviour 
{
    [SerializeField] bool m_iAmLeftLight = false;
    [SerializeField] GameObject m_spotlightSupport = null;
    [SerializeField] GameObject m_spotlightLight = null;
    [SerializeField] GameObject m_spotlightLightcone;
    [SerializeField] GameObject m_spotlightLightconeParticles;
    [SerializeField] Material m_spotlightOff = null;
    [SerializeField] Material m_spotlightOn = null;
	[SerializeField] GameObject m_spotlightExtraLightPivot;
	[SerializeField] GameObject m_spotlightExtraLight;
	/// <summary>
	/// Scale targets for the cone and extra light; Awake and ResetSpotlight snap to the off values,
	/// and the tweens move between off and on.
	/// </summary>
	Vector3 m_spotLightLightconeLocalscaleWhenOff = new Vector3(0.25f, 0.1f, 0.25f);
	Vector3 m_spotLightLightconeLocalscaleWhenOn = new Vector3(1.2f, 4f, 1.2f);
	Vector3 m_spotLightExtraLightLocalscaleWhenOff = new Vector3(0.01f, 0.01f, 0.01f);
	Vector3 m_spotLightExtraLightLocalscaleWhenOn = new Vector3(1f, 1f, 1f);
	Material m_spotlightExtraLightMat;
	Color m_tintColorForExtraLightOriginal;
	Color m_tintColorForExtraLight;
	float m_tintColorForExtraLightOrigAlpha = 0;
	float m_blinkAmplitude = 0.5f;
	float m_blinkBaseValue = 0.0f;
	float m_blinkFreqPerSec = 20f;
	float m_blinkAmplitudeStartPhase = 0f;
	bool m_blinkLights = false;
    bool m_lightShown = false;
	
    void Awake()
    {
        m_spotlightLight.renderer.material = m_spotlightOff;
		m_spotlightLightcone.transform.localScale = m_spotLightLightconeLocalscaleWhenOff;
		m_spotlightExtraLightPivot.transform.localScale = m_spotLightExtraLightLocalscaleWhenOff;
		// Copying the material lets each spotlight blink its tint alpha without changing other
		// renderers that share it.
		m_spotlightExtraLightMat = Instantiate(m_spotlightExtraLight.renderer.material) as Material;
		m_spotlightExtraLight.renderer.material = m_spotlightExtraLightMat;
		m_tintColorForExtraLightOriginal = m_spotlightExtraLightMat.GetColor("_TintColor");
		m_tintColorForExtraLight = m_tintColorForExtraLightOriginal;
		m_tintColorForExtraLightOrigAlpha = m_tintColorForExtraLight.a;
    }
	
    // Use this for initialization
    void Start()
    {
        ResetSpotlight();
        EventManager.Connect(Events.LevelReset, ResetSpotlight);
    }

	void Update()
	{
		if (m_blinkLights)
		{
			m_tintColorForExtraLight.a = m_tintColorForExtraLightOriginal.a * ValueWaveScaler();
			m_spotlightExtraLightMat.SetColor("_TintColor", m_tintColorForExtraLight);
		}
	}
	
    void OnDestroy()
    {
        EventManager.Disconnect(Events.LevelReset, ResetSpotlight);
    }
	
	//This function creates a periodic wave f( x ) = sin( freq * x + phase ) * amp + base where the amplitude limits the wave to values [-A, A] > [base - A, base + A] and the phase shifts this in the x axis dimension
	float ValueWaveScaler()
	{
		// Only the fractional part of time times frequency is kept, so the sine repeats 20 times a
		// second, ranging over base ± amplitude, here -0.5 to 0.5.
		float targetScale = ( Time.time + m_blinkAmplitudeStartPhase ) * m_blinkFreqPerSec;
		targetScale -= Mathf.Floor( targetScale );
		float Value = Mathf.Sin( targetScale * 2.0f * Mathf.PI );
		return Value * m_blinkAmplitude + m_blinkBaseValue;
	}
	
    public void ResetSpotlight()
    {
        m_lightShown = false;
		m_blinkLights = false;
        m_spotlightLight.renderer.material = m_spotlightOff;
        if (m_iAmLeftLight)
        {
            m_spotlightSupport.transform.localEulerAngles = new Vector3(0, 350, 0);
            m_spotlightLight.transform.localEulerAngles = new Vector3(90, 0, 0);
        }
        else
        {
            m_spotlightSupport.transform.localEulerAngles = new Vector3(0, 190, 0);
            m_spotlightLight.transform.localEulerAngles = new Vector3(90, 0, 0);
        }
        m_spotlightLightcone.transform.localScale = m_spotLightLightconeLocalscaleWhenOff;
		m_spotlightExtraLightPivot.transform.localScale = m_spotLightExtraLightLocalscaleWhenOff;
		// Reading renderer.material again returns the instance already assigned in Awake.
		m_spotlightExtraLightMat = m_spotlightExtraLight.renderer.material;

		m_tintColorForExtraLight = m_spotlightExtraLightMat.GetColor("_TintColor");
        HideParticles(); 
    }

    public void ShowParticles()
    {
        m_spotlightLightconeParticles.SetActive(true);
    }

    public void HideParticles()
    {
        m_spotlightLightconeParticles.SetActive(false);
    }

    public void LightOn(float time = 1)
    {
        Fabric.EventManager.Instance.PostEvent("Play/Game/SpotlightsOn");

        m_spotlightLight.renderer.material = m_spotlightOn;
		
		// Blinking runs only while the swing tween is moving; the completion callback stops it and
		// restores the original alpha.
		m_blinkLights = true;
		
        if (m_iAmLeftLight)
        {
            LeanTween.rotateLocal(m_spotlightSupport, new Vector3(0, 270, 0), time).setEase(LeanTweenType.easeOutBack
                ).setOnComplete(() => 
				{
					m_lightShown = true;
					m_blinkLights = false; // Ugly fix but end-state needs to be well known to work
					m_tintColorForExtraLightOriginal.a = m_tintColorForExtraLightOrigAlpha; // Ugly fix but end-state needs to be well known to work
					m_spotlightExtraLightMat.SetColor("_TintColor", m_tintColorForExtraLightOriginal); // Ugly fix but end-state needs to be well known to work
				});
            LeanTween.rotateLocal(m_spotlightLight, new Vector3(0, 0, 0), time).setEase(LeanTweenType.easeOutQuad);
        }
        else
        {
            LeanTween.rotateLocal(m_spotlightSupport, new Vector3(0, 270, 0), time).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
				{
					m_lightShown = true;
					m_blinkLights = false; // Ugly fix but end-state needs to be well known to work
					m_tintColorForExtraLightOriginal.a = m_tintColorForExtraLightOrigAlpha; // Ugly fix but end-state needs to be well known to work
					m_spotlightExtraLightMat.SetColor("_TintColor", m_tintColorForExtraLightOriginal); // Ugly fix but end-state needs to be well known to work
				});
            LeanTween.rotateLocal(m_spotlightLight, new Vector3(0, 0, 0), time).setEase(LeanTweenType.easeOutQuad);
        }
		// The cone grows in half the swing time, so it is fully open before the support stops.
		LeanTween.scale(m_spotlightLightcone, m_spotLightLightconeLocalscaleWhenOn, time * 0.5f);
		LeanTween.scale(m_spotlightExtraLightPivot, m_spotLightExtraLightLocalscaleWhenOn, time * 0.5f);

        ShowParticles();
    }

    public void LightOff(float time = 1)
    {
        Fabric.EventManager.Instance.PostEvent("Play/Game/SpotlightsOff");
		
		m_blinkLights = true;

        // This cancels tweens on this object and those already running on the support, light,
        // cone and extra light.
        LeanTween.cancel(gameObject);
        LeanTween.cancel(m_spotlightSupport);
        LeanTween.cancel(m_spotlightLight);
        LeanTween.cancel(m_spotlightLightcone);
        LeanTween.cancel(m_spotlightExtraLightPivot);

        if (m_iAmLeftLight)
        {
            // Switching off swings for twice the given time back to the same angles used by
            // ResetSpotlight.
            LeanTween.rotateLocal(m_spotlightSupport, new Vector3(0, 350, 0), time * 2f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
				{
					m_lightShown = false;
					m_blinkLights = false; // Ugly fix but end-state needs to be well known to work
					m_tintColorForExtraLightOriginal.a = m_tintColorForExtraLightOrigAlpha; // Ugly fix but end-state needs to be well known to work
					m_spotlightExtraLightMat.SetColor("_TintColor", m_tintColorForExtraLightOriginal); // Ugly fix but end-state needs to be well known to work
				});
            LeanTween.rotateLocal(m_spotlightLight, new Vector3(90, 0, 0), time * 2f).setEase(LeanTweenType.easeOutQuad);
        }
        else
        {
            LeanTween.rotateLocal(m_spotlightSupport, new Vector3(0, 190, 0), time * 2f).setEase(LeanTweenType.easeOutBack).setOnComplete(() =>
				{
					m_lightShown = false;
					m_blinkLights = false; // Ugly fix but end-state needs to be well known to work
					m_tintColorForExtraLightOriginal.a = m_tintColorForExtraLightOrigAlpha; // Ugly fix but end-state needs to be well known to work
					m_spotlightExtraLightMat.SetColor("_TintColor", m_tintColorForExtraLightOriginal); // Ugly fix but end-state needs to be well known to work
				});
            LeanTween.rotateLocal(m_spotlightLight, new Vector3(90, 0, 0), time * 2f).setEase(LeanTweenType.easeOutQuad);
        }
		// The cone collapses almost at once, 2.5% of the time; the off material and particle
		// hiding wait for that collapse.
		LeanTween.scale(m_spotlightExtraLightPivot, m_spotLightExtraLightLocalscaleWhenOff, time * 0.025f);
		LeanTween.scale(m_spotlightLightcone, m_spotLightLightconeLocalscaleWhenOff, time * 0.025f).setOnComplete(() =>
            {
                m_spotlightLight.renderer.material = m_spotlightOff;
                HideParticles();
            });
    }
	public bool IsLightShown()
	{
		return m_lightShown;
	}
}
