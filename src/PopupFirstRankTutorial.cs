/*
 * Once this popup enters its closed state, broadcasts StarTrackFirstRankTutorialClosed after the
 * base close handling.
 */
using Fabric;

public class PopupFirstRankTutorial : PopupBase
{
    protected override void OnEnterClosed(FSM.State state)
    {
        base.OnEnterClosed(state);
        EventManager.SendSimpleEvent(Events.StarTrackFirstRankTutorialClosed);
    }
}
