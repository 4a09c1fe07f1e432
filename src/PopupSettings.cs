/*
 * Settings popup that refreshes the mute buttons, the gift code button and the social connect and
 * disconnect buttons each time its view updates. Awake subscribes to three social network events
 * and OnDestroy removes those subscriptions. Every event just recomputes the two social buttons.
 * HowToPlay and AlbumGiveaway close this popup first, and once it has closed they hide the news
 * and open another popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupSettings : PopupBase
{
	[SerializeField]
	private Button m_buttonConnect;

	[SerializeField]
	private Button m_buttonDisconnect;

	[SerializeField]
	private Button m_buttonSound;

	[SerializeField]
	private Button m_buttonSoundSfx;

	[SerializeField]
	private Button m_buttonGiftCodes;

	public void UpdateModel(Action onClose)
	{
		// Stores the callback in the base field m_onExitClosing, replacing any earlier one.
		m_onExitClosing = onClose;
	}

	protected override void Awake()
	{
		base.Awake();
		Subscribe();
	}

	protected override void UpdateView()
	{
		base.UpdateView();
		m_buttonSound.GetComponent<MuteButton>().Refresh();
		m_buttonSoundSfx.GetComponent<MuteButton>().Refresh();
		m_buttonGiftCodes.gameObject.SetActive(SingletonMonoBehaviour<GiftCodeHandler>.Instance.ShouldShowSettingsClaimButton());
		UpdateSocialButtons();
	}

	public void OnDestroy()
	{
		Unsubscribe();
	}

	public void HowToPlay()
	{
		Close(delegate
		{
			SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.HideNews();
			// Despite the method's name, it opens PopupCredits.
			SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupCredits>().Open();
		});
	}

	public void AlbumGiveaway()
	{
		Close(delegate
		{
			SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.HideNews();
			SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupAlbumGiveaway>().Open();
		});
	}

	public void ConnectToFacebook()
	{
		// Refreshes the buttons right away, and the social network events refresh them again when
		// the status changes.
		SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.Connect();
		UpdateSocialButtons();
	}

	public void DisconnectFromFacebook()
	{
		SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.Disconnect();
		UpdateSocialButtons();
	}

	private void Subscribe()
	{
		EventManager.Connect<SocialNetworkIsConnected>(HandleSocialNetworkEvent);
		EventManager.Connect<SocialNetworkConnected>(HandleSocialNetworkEvent);
		EventManager.Connect<SocialNetworkDisconnected>(HandleSocialNetworkEvent);
	}

	private void Unsubscribe()
	{
		EventManager.Disconnect<SocialNetworkIsConnected>(HandleSocialNetworkEvent);
		EventManager.Disconnect<SocialNetworkConnected>(HandleSocialNetworkEvent);
		EventManager.Disconnect<SocialNetworkDisconnected>(HandleSocialNetworkEvent);
	}

	private void HandleSocialNetworkEvent(SocialNetworkEvent e)
	{
		UpdateSocialButtons();
	}

	private void UpdateSocialButtons()
	{
		// Connect is shown only when disconnected with internet, and disconnect only when
		// connected with internet. Any other status, or no internet, hides both.
		m_buttonConnect.gameObject.SetActive(SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetworkStatus.Equals(SocialEnums.NetworkStatus.Disconnected) && SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.IsInternetConnection);
		m_buttonDisconnect.gameObject.SetActive(SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentSocialNetworkStatus.Equals(SocialEnums.NetworkStatus.Connected) && SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.IsInternetConnection);
	}
}
