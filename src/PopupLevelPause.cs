/*
 * Runs the in-level pause popup: UpdateModel stores the level index and the continue, give-up and
 * opened callbacks. The view refreshes both mute buttons and shows the challenge and the one-based
 * level number. The continue and give-up callbacks go to Close, the opened one runs once the popup
 * is fully open, and the back button acts as continue.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupLevelPause : PopupBase
{
    [SerializeField]
    private Text m_titleText;
    [SerializeField]
    private Text m_challengeText;
    [SerializeField]
    private Image m_challengeIcon;
    [SerializeField]
    private Button m_buttonMute;
    [SerializeField]
    private Button m_buttonMuteSfx;
    
    private int m_levelNumber;
    private Action m_onContinue;
    private Action m_onGiveUp;
    private Action m_onOpened;

    public void UpdateModel(int levelNumber, Action onContinue, Action onGiveUp, Action onOpened)
    {
        m_levelNumber = levelNumber;
        m_onContinue = onContinue;
        m_onGiveUp = onGiveUp;
        m_onOpened  = onOpened;
    }

    public void OnContinue()
    {
        Close(m_onContinue);
    }

    public void OnGiveUp()
    {
        Close(m_onGiveUp, false);
    }

    public override void OnBackButtonPress()
    {
        OnContinue();
    }

    protected override void UpdateView()
    {
        m_buttonMute.GetComponent<MuteButton>().Refresh();
        m_buttonMuteSfx.GetComponent<MuteButton>().Refresh();
        PopupUtils.SetChallengeIcon(m_challengeIcon, m_levelNumber);
        PopupUtils.SetChallengeText(m_challengeText, m_levelNumber);
        // Concatenating with an empty string turns the one-based number into text, so index 4
        // shows "5".
        m_titleText.text = string.Empty + (m_levelNumber + 1);
    }

    protected override void OnEnterOpened(FSM.State state)
    {
        base.OnEnterOpened(state);

        if (m_onOpened != null)
        {
            m_onOpened();
        }
    }
}
