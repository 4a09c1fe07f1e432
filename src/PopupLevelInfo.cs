/*
 * Runs the pre-level info popup. UpdateModel sets a zero-based level index, and UpdateView shows
 * it one-based and clears the action latch. The state hooks hide the buttons and shrink the stars
 * while opening, show the buttons after opening, and once the popup is fully open grow as many
 * stars as saved progress records. Play and close share one latch, so only the first press acts
 * until the next UpdateView; play starts the level from the close callback, while close also
 * closes the level brief popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupLevelInfo : PopupBase
{
    [SerializeField]
    private Text m_levelText;
    [SerializeField]
    private Image[] m_stars;
    [SerializeField]
    private Button m_closeButton;
    [SerializeField]
    private Button m_playButton;
    private float m_starAppearTime = 0.5f;
    private float m_starDelayAdd = 0.25f;
    private LeanTweenType m_animationTweenType = LeanTweenType.easeOutBack;

    private int m_levelNumber = 0;
    /// <summary>
    /// Set by OnPlay or OnClose so that further taps do nothing while the popup closes; UpdateView
    /// clears it for the next showing.
    /// </summary>
    private bool m_isActionInProgress = false;

    public void UpdateModel(int levelNumber)
    {
        m_levelNumber = levelNumber;
    }

    public void OnPlay()
    {
        if (!m_isActionInProgress)
        {
            HideButtonImmediate(m_closeButton);

            Close(() =>
            {
                // The level starts from the callback passed to Close rather than right away.
                GameManager.Instance.StartLevel(m_levelNumber);
            }, false);

            m_isActionInProgress = true;
        }
    }

    public void OnClose()
    {
        if (!m_isActionInProgress)
        {
            PopupManager.Instance.GetPopup<PopupLevelBrief>().Close();
            Close();

            m_isActionInProgress = true;
        }
    }

    public override void OnBackButtonPress()
    {
        OnClose();
    }

    public void SetChallengeText(Text text)
    {
        PopupUtils.SetChallengeText(text, m_levelNumber);
    }

    protected override void UpdateView()
    {
        // The stored index is zero-based, so index 0 is displayed as 1.
        m_levelText.text = (m_levelNumber + 1).ToString();
        m_isActionInProgress = false;
    }

    protected override void OnEnterOpened(FSM.State state)
    {
        UpdateStars();
    }

    protected override void OnEnterOpening(FSM.State state)
    {
        base.OnEnterOpening(state);

        ResetStars();
        HideButtons();
    }

    protected override void OnExitOpening(FSM.State state)
    {
        base.OnExitOpened(state);

        ShowButtons();
    }

    protected override void OnEnterClosing(FSM.State state)
    {
        base.OnEnterClosing(state);

        PopupManager.Instance.GetPopup<PopupLeaderboard>().Close();
    }

    private void ShowButtons()
    {
        ShowButton(m_playButton);
        ShowButton(m_closeButton);
    }

    private void HideButtons()
    {
        HideButtonImmediate(m_closeButton);
        HideButtonImmediate(m_playButton);
    }

    private void ResetStars()
    {
        foreach (Image star in m_stars)
        {
            star.transform.localScale = Vector3.zero;
        }
    }

    private void UpdateStars()
    {
        // Stars appear one after another: the first at once, the second after 0.25 s and the third
        // after 0.5 s. Each scales from zero to full size over 0.5 s with an overshooting ease and
        // posts the same sound as it starts. A count of 0 shows none, and counts above 3 show
        // three.
        float delay = 0;
        int starCount = GameProgress.Instance.GetLevelStars(GameManager.Instance.GetLevelDataNameByLevelIndex(m_levelNumber));

        if (starCount >= 1)
        {
            LeanTween.scale(m_stars[0].gameObject, Vector3.one, m_starAppearTime).setEase(m_animationTweenType);

            Fabric.EventManager.Instance.PostEvent("Play/Game/Item/DropWhenClearBelow");
        }

        if (starCount >= 2)
        {
            delay += m_starDelayAdd;

            LeanTween.scale(m_stars[1].gameObject, Vector3.one, m_starAppearTime).setDelay(delay).setEase(m_animationTweenType);
            LeanTween.delayedCall(delay, () =>
            {
                Fabric.EventManager.Instance.PostEvent("Play/Game/Item/DropWhenClearBelow");
            });
        }

        if (starCount >= 3)
        {
            delay += m_starDelayAdd;

            LeanTween.scale(m_stars[2].gameObject, Vector3.one, m_starAppearTime).setDelay(delay).setEase(m_animationTweenType);
            LeanTween.delayedCall(delay, () =>
            {
                Fabric.EventManager.Instance.PostEvent("Play/Game/Item/DropWhenClearBelow");
            });
        }
    }
}
