/*
 * End-of-level popup showing the level number, score, earned stars and a new-highscore label.
 * UpdateModel stores the data; UpdateView writes the texts and resets stars, shines and highscore
 * effects to hidden, and OnEnterOpened then animates them. Done and the back button close with the
 * stored callback, while retry resets the level and closes without it. Closing also closes the
 * leaderboard and character challenge popups.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PopupLevelComplete: PopupBase
{
	#region Fields 

	//Opening
	private float m_starAppearTime = 0.5f;
	/// <summary>
	/// Each further star starts this many seconds after the previous one.
	/// </summary>
	private float m_starDelayAdd = 0.25f;
	/// <summary>
	/// Peak alpha a star shine fades up to before fading out.
	/// </summary>
	private float m_maxShineValue = 0.2f;
	private float m_shineDuration = 2f;
	private LeanTweenType m_animationTweenType = LeanTweenType.easeOutBack;

	[SerializeField]
	Text m_levelText;

	[SerializeField]
	Text m_textScore;

	[SerializeField]
	Image[] m_starImages;

	[SerializeField]
	ParticleSystem[] m_starEffects;

	[SerializeField]
	Image[] m_starShines;

	[SerializeField]
	GameObject m_newHighscoreLabel;

	[SerializeField]
	Animator m_newHighscoreLabelEffectRays;

	[SerializeField]
	ParticleSystem m_newHighscoreParticles;

	//Model
	int m_levelNumber;
	int m_stars;
	int m_scores;
	/// <summary>
	/// Passed to Close by OnDone.
	/// </summary>
	System.Action m_onDone;

	#endregion

	#region Methods

	public void UpdateModel(int levelNumber, int stars, int scores, System.Action onDone)
	{
		m_levelNumber = levelNumber;
		m_stars = stars;
		m_scores = scores;
		m_onDone = onDone;
	}

	protected override void UpdateView()
	{
		// Shown one higher than stored: 0 displays "1".
		this.m_levelText.text = (this.m_levelNumber + 1).ToString();
		this.ResetNewHighScoreEffects();
		this.ResetStars();
		this.UpdateScores();
		this.UpdateNewHighscoreLabel();
	}

	private void ResetNewHighScoreEffects()
	{
		// Returns the label and rays to their start pose and clears pending triggers, so an
		// earlier PlayEffect does not fire at once on reopening.
		this.m_newHighscoreLabel.transform.localScale = new Vector3(0.55f, 0.55f, 1f);
		this.m_newHighscoreLabel.GetComponent<Animator>().ResetTrigger("PlayEffect");
		this.m_newHighscoreLabelEffectRays.ResetTrigger("PlayEffect");
		this.m_newHighscoreLabelEffectRays.transform.localScale = Vector3.zero;
		this.m_newHighscoreLabelEffectRays.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
	}

	public void OnDone()
	{
		Close(m_onDone);
	}

	public void OnRetry()
	{
		// Restarts music and the level, then closes without m_onDone.
		LevelManager.Instance.PlayIngameMusic();
		LevelManager.Instance.ResetLevel();
		Close();
	}

	public override void OnBackButtonPress()
	{
		OnDone();
	}

	/// <summary>
	/// Reset star images and star shines so that we may play animation when popup opens
	/// </summary>
	private void ResetStars()
	{
		ResetStarImages();
		ResetStarShines();
	}

	private void ResetStarImages()
	{
		foreach (var starImage in m_starImages)
		{
			starImage.transform.localScale = Vector3.zero;
		}
	}

	private void ResetStarShines()
	{
		for (int i = 0; i < m_starShines.Length; i++)
		{
			Color color = m_starShines[i].color;
			color.a = 0;
			m_starShines[i].color = color;
		}
	}

	/// <summary>
	/// Stars play only up to m_stars, capped at three by the fixed indices. Delays: star 1 at 0,
	/// star 2 at 0.25 s, star 3 at 0.5 s; the highscore effect comes one step later, e.g. 0.75 s
	/// with three stars or 0.25 s with one.
	/// </summary>
	private void UpdateStars()
	{
		float delayInSeconds = 0f;
		if (m_stars >= 1)
		{
			LeanTween.scale(m_starImages[0].gameObject, Vector3.one, m_starAppearTime).
				setEase(m_animationTweenType);

			StartCoroutine(ShineFadeIn(0, m_shineDuration, 0f));
			Fabric.EventManager.Instance.PostEvent("Play/Game/Popups/Star1");
			m_starEffects[0].Play();
		}

		if (m_stars >= 2)
		{
			LeanTween.scale(m_starImages[1].gameObject, Vector3.one, m_starAppearTime).
				setDelay(delayInSeconds += m_starDelayAdd).
				setEase(m_animationTweenType);

			StartCoroutine(ShineFadeIn(1, m_shineDuration, delayInSeconds));
			Fabric.EventManager.Instance.PostEvent("Play/Game/Popups/Star2");
			m_starEffects[1].Play();
		}

		if (m_stars >= 3)
		{
			LeanTween.scale(m_starImages[2].gameObject, Vector3.one, m_starAppearTime).
				setDelay(delayInSeconds += m_starDelayAdd).
				setEase(m_animationTweenType);

			StartCoroutine(ShineFadeIn(2, m_shineDuration, delayInSeconds));
			Fabric.EventManager.Instance.PostEvent("Play/Game/Popups/Star3");
			m_starEffects[2].Play();
		}

		if (SingletonMonoBehaviour<GameManager>.Instance.IsNewHighscore)
		{
			this.StartCoroutine(NewHighScoreEffect(delayInSeconds += m_starDelayAdd));
		}
	}

	private IEnumerator NewHighScoreEffect(float waitSeconds)
	{
		yield return new WaitForSeconds(waitSeconds);
		this.m_newHighscoreLabelEffectRays.SetTrigger("PlayEffect");
		this.m_newHighscoreLabel.GetComponent<Animator>().SetTrigger("PlayEffect");
		this.m_newHighscoreParticles.Play();
	}

	/// <summary>
	/// Raises alpha by deltaTime/duration each frame, so with duration 2, reaching 0.2 takes about
	/// 0.4 s; it then sets the exact peak and starts the fade-out.
	/// </summary>
	private IEnumerator ShineFadeIn(int index, float duration, float delayInSeconds)
	{
		yield return new WaitForSeconds(delayInSeconds);
		Color temp = default(Color);
		while (this.m_starShines[index].color.a < this.m_maxShineValue)
		{
			temp = this.m_starShines[index].color;
			temp.a += Time.deltaTime / duration;
			this.m_starShines[index].color = temp;
			yield return null;
		}
		temp.a = this.m_maxShineValue; //Ensure exact match
		this.m_starShines[index].color = temp;

		StartCoroutine(ShineFadeOut(index, duration));
	}

	/// <summary>
	/// Lowers alpha at the same rate until it reaches zero.
	/// </summary>
	private IEnumerator ShineFadeOut(int index, float duration)
	{
		Color temp = default(Color);
		while (this.m_starShines[index].color.a > 0f)
		{
			temp = this.m_starShines[index].color;
			temp.a -= Time.deltaTime / duration;
			this.m_starShines[index].color = temp;
			yield return null;
		}
		temp.a = 0; //Ensure exact match
		this.m_starShines[index].color = temp;
	}

	private void UpdateNewHighscoreLabel()
	{
		this.m_newHighscoreLabel.SetActive(SingletonMonoBehaviour<GameManager>.Instance.IsNewHighscore);
		if (SingletonMonoBehaviour<GameManager>.Instance.IsNewHighscore)
		{
			Fabric.EventManager.Instance.PostEvent("Play/Game/Popups/NewHighScore");
		}
	}

	protected override void OnEnterOpened(FSM.State state)
	{
		// Star animations start only once opening has finished.
		this.UpdateStars();
	}

	protected override void OnEnterClosing(FSM.State state)
	{
		base.OnEnterClosing(state);
		// Closes related popups that may still be open.
		SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupLeaderboard>().Close();
		SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupCharacterChallenge>().Close();
	}

	private void UpdateScores()
	{
		this.m_textScore.text = this.m_scores.ToString();
	}

	#endregion
}
