/*
 * Runs the level-failed popup: UpdateModel stores a level index and the restart and done callbacks
 * before opening, the view fills the challenge icon and text from that index and posts a sound
 * event, and the buttons hand the stored callbacks to the close path. Closing also closes the
 * leaderboard and character challenge popups.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupLevelFailed : PopupBase
{
    [SerializeField]
    private Image m_challengeIcon;
    [SerializeField]
    private Text m_challengeText;

    private int m_levelNumber;
    private Action m_onRestart;
    private Action m_onDone;

    public void UpdateModel(int levelNumber, Action onRestart, Action onDone)
    {
        m_levelNumber = levelNumber;
        m_onRestart = onRestart;
        m_onDone = onDone;
    }

    protected override void UpdateView()
    {
        base.UpdateView();

        PopupUtils.SetChallengeIcon(m_challengeIcon, m_levelNumber);
        PopupUtils.SetChallengeText(m_challengeText, m_levelNumber);
        Fabric.EventManager.Instance.PostEvent("Play/Game/Popups/LevelFailed");
    }

    protected override void OnEnterClosing(FSM.State state)
    {
        base.OnEnterClosing(state);

        PopupManager.Instance.GetPopup<PopupLeaderboard>().Close();
        PopupManager.Instance.GetPopup<PopupCharacterChallenge>().Close();
    }

    public void OnRestart()
    {
        // With a restart callback and at least one life, the callback runs at once and the popup
        // closes afterwards; otherwise the callback goes to Close instead.
        if (m_onRestart != null && Inventory.Instance.LivesCount > 0)
        {
            m_onRestart();
            Close();
        }
        else
        {
            Close(m_onRestart);
        }
    }

    public void OnDone()
    {
        Close(m_onDone, false);
    }

    public override void OnBackButtonPress()
    {
        OnDone();
    }
}
