/*
 * Shows the hard-coin balance as text and animates increases, tweening the number upward with a
 * coin animation and sound. A decrease or no change sets the text directly and stops any running
 * count-up. Freeze events hold updates back, and Unfreeze applies the accumulated change in one
 * step.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class CoinsCounter : MonoBehaviour
{
    [SerializeField]
    private Animator m_coinAnimator;

    private Text m_text;
    /// <summary>
    /// Last balance shown; each update's delta is measured against it.
    /// </summary>
    private int m_coinsCount;
    private bool m_isFrozen;
    
    private void Freeze()
    {
        m_isFrozen = true;
    }

    private void Unfreeze()
    {
        m_isFrozen = false;
        // Catches up on any balance change that arrived while frozen.
        OnHardCoinsUpdated();
    }
    
    void Start()
    {
        m_text = GetComponent<Text>();
        m_coinsCount = Inventory.Instance.HardCoinsCount;
        m_text.text = Inventory.Instance.HardCoinsCount.ToString();

        EventManager.Connect(Events.HardCoinsUpdatedEvent, OnHardCoinsUpdated);
        EventManager.Connect(Events.CoinsCounterFreeze, Freeze);
        EventManager.Connect(Events.CoinsCounterUnfreeze, Unfreeze);
    }

    void OnDestroy()
    {
        EventManager.Disconnect(Events.HardCoinsUpdatedEvent, OnHardCoinsUpdated);
        EventManager.Disconnect(Events.CoinsCounterFreeze, Freeze);
        EventManager.Disconnect(Events.CoinsCounterUnfreeze, Unfreeze);
    }

    void OnHardCoinsUpdated()
    {
        if (!m_isFrozen)
        {
            int delta = Inventory.Instance.HardCoinsCount - m_coinsCount;
            if (delta > 0)
            {
                float start = m_coinsCount;
                float end = Inventory.Instance.HardCoinsCount;

                m_coinAnimator.SetTrigger("StartFever");
                Fabric.EventManager.Instance.PostEvent("Play/UI/Moneycounter");

                float minDuration = 0.2f;
                float maxDuration = 5.0f;
                float minCoins = 1.0f;
                float maxCoins = GameConfig.Instance.GetBiggestIapProductInfo().coins;

                // Duration grows with the gain relative to the biggest IAP pack. For example, with
                // a 1000-coin pack and a delta of 250, the duration is 0.2 + 0.25 × 4.8 = 1.4 s.
                // Any delta of 1000 or more takes the full 5 s.
                float duration = minDuration + (Mathf.Clamp(delta, minCoins, maxCoins) / maxCoins) * (maxDuration - minDuration);
				
				LeanTween.value(gameObject, 
	                (float v) => { m_text.text = string.Empty + (int)v; }, start, end, duration)
	                .setEase(LeanTweenType.easeOutSine)
	                .setOnComplete(() => 
	                { 
	                    Fabric.EventManager.Instance.PostEvent("Stop/UI/Moneycounter", Fabric.EventAction.StopSound);
	                    m_coinAnimator.SetTrigger("StopFever");
	                })
	                .setUseEstimatedTime(true);
            }
            else
            {
                // Cancels a count-up still in progress so it cannot overwrite the lower final
                // value, and stops its sound and animation.
                if (LeanTween.isTweening(gameObject))
                {
                    LeanTween.cancel(gameObject);
                    Fabric.EventManager.Instance.PostEvent("Stop/UI/Moneycounter", Fabric.EventAction.StopSound);
                    m_coinAnimator.SetTrigger("StopFever");
                }
                m_text.text = Inventory.Instance.HardCoinsCount.ToString();
            }
            
            // The baseline only moves when not frozen, so several increases during a freeze become
            // one larger delta on Unfreeze.
            m_coinsCount = Inventory.Instance.HardCoinsCount;
        }
    }
}
