/// <summary>
/// Opens the achievement and leaderboard UIs. While open, it closes itself on
/// AchievementServiceDisconnected, with the listener connected on entering opening and disconnected
/// on leaving closing.
/// </summary>
public class PopupGamerServices : PopupBase
{
    protected override void OnEnterOpening(FSM.State state)
    {
        base.OnEnterOpening(state);
        EventManager.Connect(Events.AchievementServiceDisconnected, Close);
    }

    protected override void OnExitClosing(FSM.State state)
    {
        base.OnExitClosing(state);
        EventManager.Disconnect(Events.AchievementServiceDisconnected, Close);
    }

    public void OnAchievements()
    {
        AchievementManager.Instance.ShowAchievementUI();
    }

    public void OnLeaderboards()
    {
        AchievementManager.Instance.ShowLeaderboardUI();
    }
}
