/*
 * Drives ad placements through the Ralriro ad service. Start registers the placements once, and a
 * state handler records which ones are ready. Video and interstitial ads run as coroutines: each
 * mutes audio, shows the ad, polls every frame until a result arrives, then restores the previous
 * handler and unmutes only what had been playing. A placement is marked not ready as soon as it is
 * shown, so it can only be shown again after the service reports it ready anew.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ralriro;
using UnityEngine;

public class AdsManager : SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>
{
	public enum Result
	{
		Fail = 0,
		Success = 1,
		Cancel = 2
	}

	public static readonly string PlacementVideoHeart = "RewardVideo.VideoRewardHearts";
	public static readonly string PlacementVideoSpin = "RewardVideo.VideoRewardSpin";
	public static readonly string PlacementInterstitial = "LevelStartInterstitial";
	public static readonly string PlacementNews = "PauseMenuPromo";

    [Range(0, 1)]
	[Tooltip("Top normalized (screen bottom=0, top=1)")]
	[SerializeField] private float m_newsTopNorm = 0.4f;
	[Header("Cytavik news placement")]
	[Range(0, 1)]
	[Tooltip("Bottom normalized (screen bottom=0, top=1)")]
	[SerializeField] private float m_newsBottomNorm = 0;
	[Range(0, 0.5f)]
	[SerializeField] private float m_newsBorderNorm = 0.025f;

	private bool m_isAdsInited = false;
	private Dictionary<string, bool> m_isVideoReady;
	private Ralriro.Ads m_ads;

	/// <summary>
	/// No-op handler installed after a video finishes so later reward results are ignored.
	/// </summary>
	private ServiceAds.RewardResultHandler m_emptyRewardResultHandler = (string p, Ralriro.Ads.RewardResult r, string i) => { };

	void Start() 
	{	
		m_isVideoReady = new Dictionary<string, bool>();
		m_ads = Ralriro.Hatch.ServiceAds;
		InitAds();
	}

	public bool IsVideoRewardReady(string placement)
	{
		return m_isVideoReady.ContainsKey(placement) && m_isVideoReady[placement];
	}

	private void SetVideoRewardReady(string placement, bool isReady)
	{
		// Adds the key on first use; the following line then sets the value either way.
		if (!m_isVideoReady.ContainsKey(placement))
		{
			m_isVideoReady.Add(placement, isReady);
		}
		
		m_isVideoReady[placement] = isReady;
	}

	void InitAds()
	{
		if (!m_isAdsInited)
		{
			m_ads.StartSession();
			m_ads.SetStateChangedHandler(OnAdsStateChanged);
			m_ads.AddPlacement(PlacementVideoHeart);
			m_ads.AddPlacement(PlacementVideoSpin);
			// The reward videos are always registered; interstitial, promo and news only when ads
			// are enabled in the build.
			if (BuildConfig.IsAdsEnabled)
			{
				m_ads.AddPlacement(PlacementInterstitial);
				m_ads.AddPlacement(PopupMainMenuPromo.Placement, PopupManager.Instance.GetPopup<PopupMainMenuPromo>().OnRenderableReadyData);
				float left = 0;
				float right = Screen.width;
				// Here y counts from the screen top. For an 800x1000 screen with the defaults,
				// border is 20, giving left 20, top 620, right 760 and height 360.
				float top = (1 - m_newsTopNorm) * Screen.height;
				float height = (m_newsTopNorm - m_newsBottomNorm) * Screen.height;
				float border = Mathf.Min(Screen.width, Screen.height) * m_newsBorderNorm;
				left += border;
				top += border;
				right -= 2 * border;
				height -= 2 * border;
				m_ads.AddPlacement(PlacementNews, (int)left, (int)top, (int)right, (int)height);
			}
			m_isAdsInited = true;
		}
	}

	public void ShowVideoAd(string placement, Action<Result> handler, bool needConfirm = true)
	{
		StartCoroutine(CoShowVideoAd(placement, handler, needConfirm));
	}

	private IEnumerator CoShowVideoAd(string placement, Action<Result> handler, bool needConfirm)
	{
		if (IsVideoRewardReady(placement))
		{
            // MuteMusic and MuteSfx return whether each was on, so only those are turned back on
            // after the ad.
            bool wasMusicOn = GameManager.Instance.MuteMusic();
            bool wasSfxOn = GameManager.Instance.MuteSfx();

			SetVideoRewardReady(placement, false);
			var isRewardDone = false;
			var result = Ads.RewardResult.RewardFailed;
			ServiceAds.RewardResultHandler onRewardChanged = (string place, Ads.RewardResult res, string vId) =>
			{
				if (place.Equals(placement))
				{
					// Finishing results are confirmed, failed, skipped, or completed when no
					// confirmation is needed; completed while confirmation is expected keeps the
					// loop waiting.
					if (res == Ads.RewardResult.RewardConfirmed || res == Ads.RewardResult.RewardFailed || res == Ads.RewardResult.RewardSkipped || (res == Ads.RewardResult.RewardCompleted && needConfirm == false))
					{
						isRewardDone = true;
						result = res;
					}
				}
			};

			m_ads.SetRewardResultHandler(onRewardChanged);
			
			m_ads.Show(placement);

			// The loop has no timeout; it ends only when the handler above sees a finishing
			// result.
			while (!isRewardDone)
			{
				yield return null;
			}

			m_ads.SetRewardResultHandler(m_emptyRewardResultHandler);

			if (handler != null)
			{
				if( result == Ads.RewardResult.RewardConfirmed || (result == Ads.RewardResult.RewardCompleted && needConfirm == false) )
				{
					handler.Invoke(AdsManager.Result.Success);
				}
				else if (result == Ads.RewardResult.RewardSkipped)
				{
					handler.Invoke(AdsManager.Result.Cancel);
				}
				else
				{
					handler.Invoke(AdsManager.Result.Fail);
				}
			}

            if (wasMusicOn)
            {
                GameManager.Instance.UnmuteMusic();
            }

            if (wasSfxOn)
            {
                GameManager.Instance.UnmuteSfx();
            }
		}
		else if (handler != null)
		{
			// An unready placement fails at once without showing anything.
			handler.Invoke(AdsManager.Result.Fail);
		}
	}

    public void ShowNews()
    {
		// Readiness is only cleared when the news placement actually showed.
		if( m_ads.Show(PlacementNews) )
		{
			SetVideoRewardReady(PlacementNews, false);
		}
	}

	public void HideNews()
	{
		m_ads.Hide(PlacementNews);
	}

	public void ShowInterstitial(Action onComplete)
	{
		StartCoroutine(CoShowInterstitial(onComplete));
	}

	private IEnumerator CoShowInterstitial(Action onComplete)
	{
		var placement = PlacementInterstitial;
		if (IsVideoRewardReady(placement))
		{
			SetVideoRewardReady(placement, false);

            bool wasMusicOn = GameManager.Instance.MuteMusic();
            bool wasSfxOn = GameManager.Instance.MuteSfx();

			var isDone = false;
			// Replaces the shared state handler while the ad runs but still forwards to
			// OnAdsStateChanged so readiness keeps being tracked.
			ServiceAds.StateChangedHandler adsStateChanged = (string p, Ads.State s) =>
			{
				OnAdsStateChanged(p, s);
				if (p == placement )
				{
					if( s == Ads.State.Completed || s == Ads.State.Failed )
					{
						isDone = true;
					}
				}
			};

			m_ads.SetStateChangedHandler(adsStateChanged);

			// If Show returns false the wait is skipped, audio is restored and onComplete still
			// runs.
			if (m_ads.Show(placement))
			{
				while (!isDone)
				{
					yield return null;
				}
			}
			m_ads.SetStateChangedHandler(OnAdsStateChanged);

            if (wasMusicOn)
            {
                GameManager.Instance.UnmuteMusic();
            }

            if (wasSfxOn)
            {
                GameManager.Instance.UnmuteSfx();
            }
		}
		// onComplete runs in every case, including when no interstitial was ready.
		if (onComplete != null)
		{
			onComplete.Invoke();
		}
	}

	private void OnAdsStateChanged(string placement, Ralriro.Ads.State state)
	{
		if (state == Ralriro.Ads.State.Ready)
		{
			SetVideoRewardReady(placement, true);
		}
		else if (state == Ralriro.Ads.State.Failed)
		{
			SetVideoRewardReady(placement, false);
		}
	}
}
