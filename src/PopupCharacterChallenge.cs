/*
 * Explains a level's hero challenge and shows its outcome. UpdateModel chooses a mode:
 * AnimatedSuccess if the challenge was just completed, Success if the saved score already reaches
 * the level's hero star limit, and otherwise Brief from level info or Failure from other screens.
 * UpdateDebugModel sets the mode directly. UpdateView shows the localized text and the star in
 * both success modes. When an AnimatedSuccess popup finishes opening, the star scales in with a
 * sound and particles while its shine fades up and back down.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
public class PopupCharacterChallenge : PopupBase
{
    public enum Mode
    {
        Brief,
        Success,
        Failure,
        AnimatedSuccess
    }

    public enum StartingPopup
    {
        LevelInfo,
        LevelComplete,
        LevelFailed
    }

    private int m_levelIndex;
    private Mode m_mode;

    [SerializeField]
    private Text m_text;
    [SerializeField]
    private Image m_starImage;
    [SerializeField]
    private ParticleSystem m_starEffect;
    [SerializeField]
    private Image m_starShine;

    /// <summary>
    /// Shine alpha changes by deltaTime / m_shineDuration per frame, so reaching 0.2 takes about
    /// 0.2 × 2 = 0.4 s, and fading back out takes the same again.
    /// </summary>
    float m_starAppearTime = 0.5f;
    float m_shineDuration = 2.0f;
    float m_maxShineValue = 0.2f;

    LeanTweenType m_animationTweenType = LeanTweenType.easeOutBack;
    public  void UpdateDebugModel(int levelIndex, Mode mode)
    {
        m_levelIndex = levelIndex;
        m_mode = mode;
    }

    public void UpdateModel(int levelIndex, StartingPopup popup)
    {
        m_levelIndex = levelIndex;

        int levelProgress = GameProgress.Instance.GetLevelScore( GameManager.Instance.GetLevelDataNameByLevelIndex( levelIndex ) );
        // With a hero limit of 3, a stored score of 3 or more counts as already completed.
        bool previouslyCompleted = levelProgress >= GameManager.Instance.GetLevelParams( levelIndex ).m_starLimitHero;

        if( GameManager.Instance.IsHeroChallengeJustCompleted )
        {
            m_mode = Mode.AnimatedSuccess;
        }
        else if( previouslyCompleted )
        {
            m_mode = Mode.Success;
        }
        else
        {
            switch( popup )
            {
            case StartingPopup.LevelInfo:
                m_mode = Mode.Brief;
                break;
            case StartingPopup.LevelComplete:
            case StartingPopup.LevelFailed:
            // Any starting popup other than LevelInfo is treated as a failed attempt.
            default:
                m_mode = Mode.Failure;
                break;
            }
        }

        
    }

    protected override void UpdateView()
    {
        base.UpdateView();

        string text = string.Empty;

        switch (m_mode)
        {
            case Mode.Brief:
                text = Localizer.Instance.Resolve("TID_DESCR_CHARACTER_CHALLENGE_BRIEF").translation;
                // The hero star limit fills the {0} slot of the brief text.
                text = string.Format(text, GameManager.Instance.GetLevelParams(m_levelIndex).m_starLimitHero);
    
                break;

            case Mode.Success:
            case Mode.AnimatedSuccess:
                text = Localizer.Instance.Resolve("TID_DESCR_CHARACTER_CHALLENGE_SUCCESS").translation;
                break;
            case Mode.Failure:
                text = Localizer.Instance.Resolve("TID_DESCR_CHARACTER_CHALLENGE_FAILURE").translation;
                break;
        }

        m_text.text = text;

        m_starImage.gameObject.SetActive(m_mode == Mode.Success || m_mode == Mode.AnimatedSuccess); ;
    }

    protected override void OnEnterOpened(FSM.State state)
    {
        base.OnEnterOpened(state);


        if (m_mode == Mode.AnimatedSuccess)
        {
            AnimateStar();
        }
    }

    private void AnimateStar()
    {
        // With a delay of 0, the shine begins in the same frame as the star's scale tween.
        float animationDelay = 0.0f;

        LeanTween.scale(m_starImage.gameObject, Vector3.one, m_starAppearTime).setEase(m_animationTweenType);
        StartCoroutine(ShineFadeIn(m_shineDuration, animationDelay));

        Fabric.EventManager.Instance.PostEvent("Play/Game/Popups/Star2");
        m_starEffect.Play();
    }

    IEnumerator ShineFadeIn(float duration, float delayInSeconds)
    {
        yield return new WaitForSeconds(delayInSeconds);

        Color temp = new Color();
        // Alpha rises each frame until it reaches m_maxShineValue, then is clamped to exactly that
        // value before the fade-out starts.
        while (m_starShine.color.a < m_maxShineValue)
        {
            temp = m_starShine.color;
            temp.a += Time.deltaTime / duration;
            m_starShine.color = temp;
            yield return null;
        }
        temp.a = m_maxShineValue;
        m_starShine.color = temp;

        StartCoroutine(ShineFadeOut(duration));

    }
    IEnumerator ShineFadeOut(float duration)
    {
        Color temp = new Color();
        // Alpha falls each frame until it is no longer above 0, then is set to exactly 0 so it
        // never stays negative.
        while (m_starShine.color.a > 0)
        {
            temp = m_starShine.color;
            temp.a -= Time.deltaTime / duration;
            m_starShine.color = temp;
            yield return null;
        }
        temp.a = 0;
        m_starShine.color = temp;
    }
}
