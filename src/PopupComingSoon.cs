/*
 * Logs an analytics event each time this placeholder popup finishes opening.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupComingSoon : PopupBase
{
    protected override void OnEnterOpened(FSM.State state)
    {
        base.OnEnterOpened(state);

        GameAnalytics.ComingSoonPressed();
    }
}
