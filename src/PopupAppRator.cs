using UnityEngine;
using Fabric;

// Asks the player whether the game is fun: opens the store page to rate it,
// opens the feedback popup, or postpones the question.
public class PopupAppRator : PopupBase
{
    public void OnFun()
    {
        // Only the "fun" answer marks the rater as shown. "Not fun" sets neither the shown flag
        // nor a postpone here.
        SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.SetAppRaterShown();
        GameAnalytics.AppraterResult("fun");
        Close(() =>
        {
            Application.OpenURL("market://details?id=com.cytavik.lrocks");
        });
    }

    public void OnNotFun()
    {
        GameAnalytics.AppraterResult("notFun");
        Close(() =>
        {
		    SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupFeedback>().Open();
        });
    }

    public void OnPostpone()
    {
        GameAnalytics.AppraterResult("later");
        SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.PostponeAppRater();
        Close();
    }
}
