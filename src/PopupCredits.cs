/*
 * Shows the credits text with build details and links to the legal pages. Awake keeps the authored
 * text as a format template. Each time the popup opens, {0} is filled with build info, the SDK
 * version and, when game progress exists, the support ID, and the view scrolls back to the top.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupCredits : PopupBase
{
	private string URL_EULA = "http://www.gamepublisher.example/eula";
	private string URL_PRIVACY = "http://www.gamepublisher.example/Privacy";

    [SerializeField]
    private ScrollRect m_scrollRect;

    [SerializeField]
    private Text m_credits;

    private string m_originalText;
    
    protected override void Awake()
    {
        base.Awake();

        // Keeping the unformatted template lets each opening format fresh text instead of
        // reformatting text already filled in.
        m_originalText = m_credits.text;
    }
    
    // Called from the UI Button:
	public void OnEula()
	{
		Application.OpenURL(URL_EULA);
	}
	
	// Called from the UI Button:
	public void OnPrivacy()
	{
		Application.OpenURL(URL_PRIVACY);
	}

    protected override void OnEnterOpening(FSM.State state)
    {
        base.OnEnterOpening(state);
        string info = BuildConfig.GetInfo() + "\n Hatch " + Ralriro.RCSSDK.SdkVersion.ToString();
        if(GameProgress.Instance != null)
        {
            info += "\n\n Support ID: " + GameProgress.Instance.SupportId + "\n";
        }
        m_credits.text = string.Format(m_originalText, info);
        // A normalized value of 1 puts the scroll view at its top.
        m_scrollRect.verticalNormalizedPosition = 1;
    }
}
