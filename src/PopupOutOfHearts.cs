/*
 * Offers three ways to get lives back: a rewarded video, a coin purchase, or asking friends
 * through the messages popup. UpdateMode switches the title and description between running out
 * and refilling. It also picks the analytics context used when asking friends. UpdateModel stores
 * two callbacks. The popup closes with the refilled one after a successful video or purchase, and
 * with the not-refilled one from the close or back button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupOutOfHearts : PopupBase
{
	public enum Mode
	{
		OutOfHearts,
		RefillHearts
	}

	Action m_onHeartsRefilled;
	Action m_onHeartsNotRefilled;
	PopupOutOfHearts.Mode m_mode;

	// outlets
	[SerializeField] Button m_buttonRefillForVideo;
	[SerializeField]
	public Button m_buttonAskFriends;
	[SerializeField]
	public Text m_titleOutOfHearts;
	[SerializeField]
	public Text m_titleRefillHearts;
	[SerializeField]
	public Text m_descriptionOutOfHearts;
	[SerializeField]
	public Text m_descriptionRefillHearts;
	[SerializeField]
	public Text m_price;

	public void UpdateModel( Action onHeartsRefilled, Action onHeartsNotRefilled )
	{
		m_onHeartsRefilled = onHeartsRefilled;
		m_onHeartsNotRefilled = onHeartsNotRefilled;
	}

	/// <summary>
	/// Each of the two modes enables one title and one description and disables the other pair.
	/// </summary>
	public void UpdateMode( PopupOutOfHearts.Mode mode )
	{
		m_mode = mode;

		m_titleOutOfHearts.enabled = mode.Equals( PopupOutOfHearts.Mode.OutOfHearts );
		m_titleRefillHearts.enabled = mode.Equals( PopupOutOfHearts.Mode.RefillHearts );
		m_descriptionOutOfHearts.enabled = mode.Equals( PopupOutOfHearts.Mode.OutOfHearts );
		m_descriptionRefillHearts.enabled = mode.Equals( PopupOutOfHearts.Mode.RefillHearts );
	}

	protected override void UpdateView()
	{
		base.UpdateView();

		// The price comes from the hearts product in GameConfig and is shown as a plain number.
		m_price.text = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.GetItemProductInfoByItemType( GameConfig.ItemTypes.Hearts ).priceHardCoins.ToString();

		// The video button shows only when the config allows video refills and an ad for the heart
		// placement is ready when the view updates.
		m_buttonRefillForVideo.gameObject.SetActive( SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.OutOfHeartsVideoRefill && SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.IsVideoRewardReady( AdsManager.PlacementVideoHeart ) );
	}

	public void RefillHeartsForFree()
	{
		// Readiness is checked again on tap, since the ad may have stopped being ready after the
		// view updated. If it isn't ready, an ads-not-available error opens and this popup stays
		// open.
		if ( SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.IsVideoRewardReady( AdsManager.PlacementVideoHeart ) )
		{
			SingletonMonoBehaviour<PopupManager>.Instance.ShowPleaseWaitOverlay();
			SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.ShowVideoAd( AdsManager.PlacementVideoHeart, delegate( AdsManager.Result res ) {
				// A successful video grants exactly one life; a failed one shows an error, and a
				// cancelled one leaves the popup open without a message.
				if ( res == AdsManager.Result.Success )
				{
					SingletonMonoBehaviour<Inventory, SingletonPolicyDontDestroy>.Instance.AddLives( 1 );
					GameAnalytics.InventoryGain( GameConfig.ItemTypes.Hearts.ToString(), string.Empty, 0, 1, 0, "ads" );
					Close( m_onHeartsRefilled );
				}
				else if ( res == AdsManager.Result.Fail )
				{
					SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().UpdateModel( PopupGenericError.Mode.OtherError );
					SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().Open();
				}

				// Hidden for every result, including a cancel.
				SingletonMonoBehaviour<PopupManager>.Instance.HidePleaseWaitOverlay();
			} );
		}
		else
		{
			SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().UpdateModel( PopupGenericError.Mode.AdsNotAvailable );
			SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().Open();
		}
	}

	public void RefillHeartsForCoins()
	{
		var itemProductInfo = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.GetItemProductInfoByItemType( GameConfig.ItemTypes.Hearts );
		// The first delegate passes the price to HandleNotEnoughCoins, together with a callback
		// that reopens this popup and the not-refilled callback. The second closes with the
		// refilled callback. The third closes, reports not refilled, then opens a generic error
		// showing the message.
		Buy( itemProductInfo.priceHardCoins, itemProductInfo.itemProductId, 0, delegate {
			HandleNotEnoughCoins( itemProductInfo.priceHardCoins, delegate {
				SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupOutOfHearts>().Open();
			}, m_onHeartsNotRefilled );
		}, delegate {
			Close( m_onHeartsRefilled );
		}, delegate( string err ) {
			// The not-refilled callback may be null, and it runs before the error popup opens.
			Close( delegate {
				if ( m_onHeartsNotRefilled != null )
				{
					m_onHeartsNotRefilled();
				}

				SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().UpdateModel( PopupGenericError.Mode.OtherError, err.ToString() );
				SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupGenericError>().Open();
			} );
		} );
	}

	/// <summary>
	/// Opens the messages popup in RequestHearts mode on top of this one without closing it; the
	/// analytics context names which mode this popup was in.
	/// </summary>
	public void AskFriends()
	{
		SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMessages>().UpdateModel( PopupMessages.MessagesMode.RequestHearts, ( m_mode == Mode.OutOfHearts ) ? "out_of_hearts" : "refill_hearts" );
		SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMessages>().Open();
	}

	public void OnCloseButton()
	{
		Close( m_onHeartsNotRefilled );
	}

	public override void OnBackButtonPress()
	{
		OnCloseButton();
	}
}
