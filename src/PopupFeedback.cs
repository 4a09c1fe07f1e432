/*
 * Collects typed feedback. Send marks the app rater as shown, sends the text and closes, while
 * Postpone defers the rater instead. The send button is interactable only while the text is
 * non-empty.
 */
using Fabric;
using UnityEngine;
using UnityEngine.UI;

public class PopupFeedback : PopupBase
{
    [SerializeField] private Button m_buttonSend;
    [SerializeField] private Text m_textFeedback;

    public void OnSend()
    {
        GameProgress.Instance.SetAppRaterShown();
        GameClient.Instance.SendFeedback(m_textFeedback.text);
        Close();
    }

    public void OnInputValueChanged()
    {
        m_buttonSend.interactable = !string.IsNullOrEmpty(m_textFeedback.text);
    }

    public void OnPostpone()
    {
        GameProgress.Instance.PostponeAppRater();
        Close();
    }
}
