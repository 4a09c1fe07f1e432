/*
 * Shows a rewarded-video test screen. Show obtains the ads service once, installs a state handler
 * and a reward handler, and adds the "RewardVideo" placement. The state handler sets
 * m_rewardReady, which DrawGUI reads to choose between a watch button and an unavailable label.
 * The reward handler counts completed and confirmed rewards separately, and DrawGUI draws both
 * counts each frame. OnDestroy removes both handlers.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Ralriro;

public class RewardTutorial : TutorialView
{
    private bool m_rewardReady;
    private int m_rewards;
    private int m_confirmedRewards;
    private ServiceAds m_ads;

    private void Awake()
    {
        TutorialName = "Reward";
    }

    public override void Show()
    {
        if (m_ads == null)
        {
            m_ads = CytavikServiceManager.GetServiceAds();
        }

        // The placement argument isn't checked, so a state change on any placement overwrites the
        // flag; any state other than Ready hides the watch button.
        m_ads.SetStateChangedHandler((placement, state) =>
        {
            m_rewardReady = state == Ralriro.Ads.State.Ready;
        });
        
        // Completed and confirmed results go to separate counters, so one video can raise both;
        // failed results change nothing.
        m_ads.SetRewardResultHandler((placement, result, voucherId) =>
        {
            if (result == Ralriro.Ads.RewardResult.RewardCompleted)
            {
                m_rewards++;
            }
            else if (result == Ralriro.Ads.RewardResult.RewardConfirmed)
            {
                m_confirmedRewards++;
            }
            else if (result == Ralriro.Ads.RewardResult.RewardFailed)
            {
                
            }
        });
        
        // This placement name must match the one passed to Show in DrawGUI.
        m_ads.AddPlacement("RewardVideo");
    }

    private void OnDestroy () 
    {
        if (m_ads != null)
        {
            // Clearing the handlers stops the service from calling lambdas that capture this
            // destroyed component.
            m_ads.SetStateChangedHandler(null);
            m_ads.SetRewardResultHandler(null);
        }
    }

    // Use this for initialization
    private void Start()
    {
        
    }

    public override void OnHide()
    {
        
    }

    public override void DrawGUI()
    {
        // Util is created here if nothing has set it yet.
        if (Util == null)
        {
            Util = new TutorialGUIUtil();
        }

        Util.Reset();
        
        if (m_rewardReady)
        {
            // Positions are fractions of the screen; on a 1000 by 800 screen the button sits at x
            // 150, y 240 and is 700 wide.
            if (Util.Button(new Rect(Screen.width * 0.15f, Screen.height * 0.3f, Screen.width * 0.7f, Util.buttonHeight), "Watch video to get super powers"))
            {
                if (!m_ads.Show("RewardVideo"))
                {

                }
            }
        }
        else
        {
            Util.Label(new Rect(Screen.width * 0.15f, Screen.height * 0.3f, Screen.width * 0.7f, Util.buttonHeight), "Reward is not available");
        }
        
        // Both counters are drawn every frame, whether or not a reward is available.
        Util.Label(new Rect(Screen.width * 0.3f, Screen.height * 0.6f, Screen.width * 0.5f, Util.buttonHeight), "Rewards received: " + m_rewards);
        Util.Label(new Rect(Screen.width * 0.3f, Screen.height * 0.7f, Screen.width * 0.5f, Util.buttonHeight), "Rewards confirmed: " + m_confirmedRewards);
    }
}
