/*
 * HUD challenge counter whose show, update, complete and hide visuals are Animator triggers.
 * IsShown and IsComplete guard each trigger, so repeated calls do nothing. The object stays
 * inactive until Show, and a level reset snaps the animator to Init and deactivates it at once.
 */
using UnityEngine;

public class ChallengeCounter : MonoBehaviour
{
    [SerializeField]
    private SpriteFontText m_counterText;

    private Animator m_animator;
    
    public bool IsShown { get; private set; }
    public bool IsComplete { get; private set; }

    #region MonoBehaviour
    
    private void Awake()
    {
        // IsShown starts false, so the object deactivates itself right away. The LevelReset
        // subscription made below stays in place until destruction.
        gameObject.SetActive(IsShown);
        m_animator = GetComponent<Animator>();

        EventManager.Connect(Events.LevelReset, OnReset);
    }
    
    private void OnEnable()
    {
        if (transform.parent)
        {
            // Tells the parent that this child became active; no receiver is required.
            transform.parent.SendMessage("OnChildEnabled", this.gameObject, SendMessageOptions.DontRequireReceiver);    
        }
    }

    private void OnDestroy()
    {
        EventManager.Disconnect(Events.LevelReset, OnReset);
    }
    #endregion

	#region Events
	
	public void OnReset()
    {
        m_animator.CrossFade("Init", 0.0f);
        gameObject.SetActive(false);
        // Clearing both flags lets Show and SetComplete fire again after a reset.
        IsShown = IsComplete = false;
    }
    
    #endregion
    
    public void SetText(string text)
    {
        m_counterText.Text = text;
    }

    public void Show()
    {
        if (!IsShown)
        {
            IsShown = true;
            gameObject.SetActive(true);
            m_animator.SetTrigger("Show");
        }
    }

    public void UpdateValue()
    {
        if (IsShown)
        {
            m_animator.SetTrigger("Update");
        }
    }
    
    public void SetComplete()
    {
        if (IsShown && !IsComplete)
        {
            IsComplete = true;
            m_animator.SetTrigger("Complete");
        }
    }
    
    public void Hide()
    {
        if (IsShown)
        {
            IsShown = false;
            m_animator.SetTrigger("Hide");
            // Evaluating the animator once applies the Hide trigger now, so the state info gives
            // the hide clip's length. The delayed deactivation is skipped if Show runs again
            // before it fires.
            m_animator.Update(0.0f);
            float delay = m_animator.GetCurrentAnimatorStateInfo(0).length;
            LeanTween.delayedCall(gameObject, delay, () =>
            {
                if (!IsShown)
                {
                    gameObject.SetActive(false);
                }
            });
        }
    }
}
