/*
 * Drives the whole game through GameRun to check coins, lives, purchases, the daily wheel, ads,
 * settings, credits, the app rater, gift codes and notifications. Most tests start on the map via
 * OnMap, act by calling popup methods, button onClick handlers or client calls directly, move
 * simulated time on with Run or RunUntil, then assert on the singletons (Inventory, GameProgress,
 * GameManager, AdsManager) and on lines logged to game.Output. Private fields are read by name
 * through Scene.Get, so renaming such a field breaks these tests only when they run. Test
 * parallelization is off for the assembly, because every test shares these singletons and static
 * settings such as Application.openedURLs.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Ralriro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Coins, lives, the shop, the daily wheel, ads and settings, through the game's own client and the stand-ins.</summary>
public class EconomyTests
{
	/// <summary>
	/// Each economy test starts from a known balance: the run waits on the map until the client is
	/// logged in and the inventory holds exactly the configured initial hard coins, not merely some
	/// balance.
	/// </summary>
	static GameRun OnMap()
	{
		var game = new GameRun();
		game.RunToScene("MapMeadow");
		game.RunUntil(() => GameClient.Instance.IsLoggedIn && Inventory.Instance.HardCoinsCount == GameConfig.Instance.InitialHardCoinsCount);
		return game;
	}

	/// <summary>
	/// Passing popup.IsOpened as a method group lets RunUntil re-check it on each frame, for up to
	/// 3 s of simulated time.
	/// </summary>
	static T Opened<T>(GameRun game) where T : PopupBase
	{
		T popup = PopupManager.Instance.GetPopup<T>();
		game.RunUntil(popup.IsOpened, 3f);
		return popup;
	}

	/// <summary>
	/// Waits on the popup's private state machine reaching "stateClosed" rather than on IsOpened,
	/// so a test that reopens the same popup starts from a finished close.
	/// </summary>
	static void Closed(GameRun game, PopupBase popup)
	{
		FSM fsm = (FSM)Scene.Get(popup, "m_fsm");
		game.RunUntil(() => fsm.CurrentStateName == "stateClosed", 3f);
	}

	/// <summary>
	/// The path is relative to the top HUD, for example "LivesCounter/LifeTimer".
	/// </summary>
	static Text HudText(string path)
	{
		return PopupManager.Instance.HudTop.transform.Find(path).GetComponent<Text>();
	}

	/// <summary>
	/// The error is held in a nullable so that "no answer yet" differs from NoError; RunUntil gives
	/// the callback up to 10 s, and result.Value throws if it never ran.
	/// </summary>
	static GameRequestError Buy(GameRun game, string itemProductId)
	{
		GameRequestError? result = null;
		GameClient.Instance.BuyItem(itemProductId, 0, (err, id) => result = err);
		game.RunUntil(() => result.HasValue, 10f);
		return result.Value;
	}

	/// <summary>
	/// A successful buy must take exactly the configured hard-coin price, add one hammer and leave
	/// no buy recorded as in progress.
	/// </summary>
	[Fact]
	public void BuyingABoosterFromTheGameServerTakesItsPrice()
	{
		using (GameRun game = OnMap())
		{
			int coins = Inventory.Instance.HardCoinsCount;
			int hammers = Inventory.Instance.GetCountOfGoldenHammers();
			int price = GameConfig.Instance.GetItemProductInfo("GoldenHammer").priceHardCoins;

			Assert.Equal(GameRequestError.NoError, Buy(game, "GoldenHammer"));
			Assert.Equal(coins - price, Inventory.Instance.HardCoinsCount);
			Assert.Equal(hammers + 1, Inventory.Instance.GetCountOfGoldenHammers());
			Assert.Null(GameProgress.Instance.GetBuyItemInProgress("GoldenHammer"));
		}
	}

	[Fact]
	public void ABuyTheServerCoinsDoNotCoverIsRefusedAsBusinessLogic()
	{
		using (GameRun game = OnMap())
		{
			// Coins spent elsewhere: the server has fewer than the game last heard of.
			using (var http = new HttpClient())
			{
				// The internal endpoint sets the server's balance to 10 for this player's token,
				// while the client keeps its larger cached count.
				string url = BuildConfig.GameServerUrl + "/internal/player/set/coins/10?token=" + GameClient.Instance.AccessToken;
				Assert.True(http.GetAsync(url).Result.IsSuccessStatusCode);
			}
			int hammers = Inventory.Instance.GetCountOfGoldenHammers();

			// The buy was sent against the client's cached count, so the server's refusal must
			// arrive as HttpErrorBusinessLogic and grant no hammer.
			Assert.Equal(GameRequestError.HttpErrorBusinessLogic, Buy(game, "GoldenHammer"));
			Assert.Equal(hammers, Inventory.Instance.GetCountOfGoldenHammers());
			// The refused purchase is settled, so a later one starts afresh.
			Assert.Null(GameProgress.Instance.GetBuyItemInProgress("GoldenHammer"));
		}
	}

	[Fact]
	public void AnExpiredAccessTokenMakesTheClientLogInAgainAndReplay()
	{
		using (GameRun game = OnMap())
		{
			string token = GameClient.Instance.AccessToken;
			// Expires the token the client holds. The buy must still succeed: its first attempt is
			// answered 401, which shows in the log, then the client logs in again under a new
			// token and replays it.
			Ralriro.StandInAccounts.ExpireTokens();
			int coins = Inventory.Instance.HardCoinsCount;

			Assert.Equal(GameRequestError.NoError, Buy(game, "Prismatic"));
			Assert.NotEqual(token, GameClient.Instance.AccessToken);
			Assert.Equal(coins - GameConfig.Instance.GetItemProductInfo("Prismatic").priceHardCoins, Inventory.Instance.HardCoinsCount);
			Assert.Contains("-> 401", game.Output);
		}
	}

	[Fact]
	public void ShopPurchaseEndsInTheStoreStandInsUnpaidAnswerAndGrantsNothing()
	{
		using (GameRun game = OnMap())
		{
			int coins = Inventory.Instance.HardCoinsCount;
			var shop = PopupManager.Instance.GetPopup<PopupShop>();
			PopupManager.Instance.HudTop.OpenShop();
			game.RunUntil(shop.IsOpened, 2f);
			ShopProductButton button = shop.GetComponentInChildren<ShopProductButton>();
			Assert.NotNull(button);

			// The server-interaction overlay is read from a private field; it must be up
			// synchronously after the click and gone again 3 s later.
			GameObject processing = ((OverlayBase)Scene.Get(PopupManager.Instance, "m_overlayServerInteraction")).gameObject;
			button.OnClick();
			Assert.True(processing.activeSelf);
			game.Run(3f);
			// The store's refusal is reported by lifting the overlay and logging the purchase's status.
			Assert.False(processing.activeSelf);
			// With no paid purchase queued, the purchase ends as error_purchase: the coin count is
			// unchanged and the shop stays open.
			Assert.Contains("[analytics] iap ", game.Output);
			Assert.Contains("status=error_purchase", game.Output);
			Assert.Equal(coins, Inventory.Instance.HardCoinsCount);
			Assert.True(shop.IsOpened());
		}
	}

	[Fact]
	public void MuteButtonsToggleMusicAndSoundAndTheSettingsSurviveARestart()
	{
		using (GameRun game = OnMap())
		{
			var settings = PopupManager.Instance.GetPopup<PopupSettings>();
			settings.Open();
			game.RunUntil(settings.IsOpened, 2f);
			// The music button is the MuteButton whose private channel is Music; the other one
			// clicked below is simply the first button that is not it.
			MuteButton music = Array.Find(settings.GetComponentsInChildren<MuteButton>(), b => (MuteButton.Channel)Scene.Get(b, "m_channel") == MuteButton.Channel.Music);
			Assert.True(GameManager.Instance.IsMusicOn());

			music.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.False(GameManager.Instance.IsMusicOn());
			Assert.True(Fabric.FabricManager.Instance.GetComponentByName("FabricAudio_Music").Mute);
			Assert.False(Fabric.FabricManager.Instance.GetComponentByName("FabricAudio_Sfx").Mute);
			// Mutes the remaining channel too, so after the restart both channels are expected
			// muted.
			Array.Find(settings.GetComponentsInChildren<MuteButton>(), b => b != music).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

			// Restarting the run and returning to the map shows both mute settings persisted, in
			// GameManager and on the audio components.
			game.Start();
			game.RunToScene("MapMeadow");
			Assert.False(GameManager.Instance.IsMusicOn());
			Assert.True(Fabric.FabricManager.Instance.GetComponentByName("FabricAudio_Music").Mute);
			Assert.True(Fabric.FabricManager.Instance.GetComponentByName("FabricAudio_Sfx").Mute);
		}
	}

	[Fact]
	public void NotEnoughCoinsLeadsToTheShopWhereAPaidPackBringsItsCoins_ThroughTheBillingAndServerStandIns()
	{
		using (GameRun game = OnMap())
		{
			// Sets the balance to 10 through the debug call and waits for the client to see it, so
			// a coin refill of hearts cannot be paid.
			GameClient.Instance.DebugPlayerSetCoins(10);
			game.RunUntil(() => Inventory.Instance.HardCoinsCount == 10, 10f);
			Inventory.Instance.SpendLives(1);
			PopupManager.Instance.HudTop.OpenLifeShop();
			// Chains the popups: the refill for coins leads to not-enough-coins, whose GoToShop
			// opens the shop.
			Opened<PopupOutOfHearts>(game).RefillHeartsForCoins();
			Opened<PopupNotEnoughCoins>(game).GoToShop();
			PopupShop shop = Opened<PopupShop>(game);
			ShopProductButton[] packs = shop.GetComponentsInChildren<ShopProductButton>();
			// Takes the last pack button as the biggest, then reads its product id from a private
			// field to get the configured coins and bundle items.
			ShopProductButton biggest = packs[packs.Length - 1];
			GameConfig.IapProductInfo pack = GameConfig.Instance.GetIapProductInfo(((PaymentService.Product)Scene.Get(biggest, "m_product")).ProductId);
			int hammers = Inventory.Instance.GetCountOfGoldenHammers();

			// Queues a paid answer for the next purchase. Unlike the unpaid shop test, this one
			// must credit the pack's coins and its golden hammers on top of the 10.
			Payment.StandInPayNextPurchase();
			biggest.OnClick();
			// The shop closes on the purchase and hands the player back to the hearts.
			game.RunUntil(PopupManager.Instance.GetPopup<PopupOutOfHearts>().IsOpened, 10f);
			Assert.False(shop.IsOpened());
			Assert.Equal(10 + pack.coins, Inventory.Instance.HardCoinsCount);
			Assert.Equal(hammers + Array.Find(pack.bundleItems, i => i.itemType == GameConfig.ItemTypes.GoldenHammer).count, Inventory.Instance.GetCountOfGoldenHammers());
			Assert.Contains("[analytics] iap product_id=" + pack.productId, game.Output);
			Assert.Contains("status=ok", game.Output);
		}
	}

	[Fact]
	public void ALifeIsSpentAtTheLevelsFirstDropOnlyAndTheTimerBringsItBack()
	{
		using (var game = new GameRun(firstLaunch: true))
		{
			// A first launch runs straight into a level, so lives start from the configured
			// maximum.
			game.RunToScene("GameLevel");
			int max = GameConfig.Instance.MaxLivesCount;
			for (int drop = 0; drop < 2; drop++)
			{
				// Each pass waits for PlayerMove and drops on cell 0 and then cell 1; after both
				// drops lives must still be max - 1, because only the first drop spends one.
				game.RunUntil(() => LevelManager.Instance.CurrentStateName == "PlayerMove", 60f);
				EventManager.SendEvent(new TestEventDropItem { position = LevelManager.Instance.Grid.GetCellCenter(drop) });
				game.Run(0.5f);
				Assert.Equal(max - 1, Inventory.Instance.LivesCount);
			}

			// The pause popup brings out the HUD's counters; the timer runs under it.
			LevelManager.Instance.Pause();
			// Under the pause popup the timer keeps running. The pattern accepts 09:50 through
			// 09:59 only, so the countdown must already have started.
			game.Run(1f);
			Text lives = HudText("LivesCounter/LivesText"), timer = HudText("LivesCounter/LifeTimer");
			Assert.Equal((max - 1).ToString(), lives.text);
			Assert.Matches("^09:5[0-9]$", timer.text);
			// RunUntil is given the configured refill time as its limit, and the extra half second
			// lets the HUD show the max count and "Full".
			game.RunUntil(() => Inventory.Instance.LivesCount == max, GameConfig.Instance.TimeToRefillLifeSec);
			game.Run(0.5f);
			Assert.Equal(max.ToString(), lives.text);
			Assert.Equal("Full", timer.text);
		}
	}

	[Fact]
	public void OutOfHeartsRefillsALifeForARewardedVideo_ThroughTheAdsStandIn()
	{
		using (GameRun game = OnMap())
		{
			// Two lives short of max makes the add-hearts button a way to refill.
			Inventory.Instance.SpendLives(2);
			ServiceAds.StandInMakeReady(AdsManager.PlacementVideoHeart, Ads.RewardResult.RewardConfirmed);
			// With the heart video marked ready, a little over a second of play is expected to
			// make the HUD's add-hearts button interactable.
			game.Run(1.1f);
			Button addHearts = (Button)Scene.Get(PopupManager.Instance.HudTop, "m_addHeartsButton");
			Assert.True(addHearts.interactable);
			addHearts.onClick.Invoke();
			PopupOutOfHearts hearts = Opened<PopupOutOfHearts>(game);
			Assert.True(((Button)Scene.Get(hearts, "m_buttonRefillForVideo")).gameObject.activeSelf);
			int lives = Inventory.Instance.LivesCount;

			// A confirmed reward must add exactly one life, show the heart placement and log an
			// ads inventory gain.
			hearts.RefillHeartsForFree();
			game.RunUntil(() => !hearts.IsOpened(), 5f);
			Assert.Equal(lives + 1, Inventory.Instance.LivesCount);
			Assert.Contains("[ads] Show " + AdsManager.PlacementVideoHeart, game.Output);
			Assert.Matches("inventory_gain item_type=Hearts .*gain_type=ads", game.Output);
		}
	}

	[Fact]
	public void OutOfHeartsAsksFriendsOrRefillsForCoins_ThroughTheServerStandIn()
	{
		using (GameRun game = OnMap())
		{
			Inventory.Instance.SpendLives(1);
			PopupManager.Instance.HudTop.OpenLifeShop();
			PopupOutOfHearts hearts = Opened<PopupOutOfHearts>(game);
			hearts.AskFriends();
			PopupMessages messages = Opened<PopupMessages>(game);
			// Asking friends opens the messages popup in RequestHearts mode; closing it must leave
			// the hearts popup open underneath.
			Assert.Equal(PopupMessages.MessagesMode.RequestHearts, Scene.Get(messages, "m_mode"));
			messages.Close();
			game.RunUntil(() => !messages.IsOpened(), 3f);
			Assert.True(hearts.IsOpened());
			int coins = Inventory.Instance.HardCoinsCount;

			// Refilling for coins fills lives to the maximum for the configured Hearts price, not
			// one life per purchase.
			hearts.RefillHeartsForCoins();
			game.RunUntil(() => !hearts.IsOpened(), 10f);
			Assert.Equal(GameConfig.Instance.MaxLivesCount, Inventory.Instance.LivesCount);
			Assert.Equal(coins - GameConfig.Instance.GetItemProductInfo("Hearts").priceHardCoins, Inventory.Instance.HardCoinsCount);
		}
	}

	[Fact]
	public void TheDailyWheelStopsOnTheAnsweredSlotAndItsCoinsComeWithTheStatus_ThroughTheServerAndAdsStandIns()
	{
		using (GameRun game = OnMap())
		{
			HudBottom hud = PopupManager.Instance.GetComponentInChildren<HudBottom>();
			Image button = (Image)Scene.Get(hud, "m_dailyRewardImage");
			// The daily reward image turning white is the sign that a spin is available; after the
			// spin it turns grey.
			game.RunUntil(() => button.color == Color.white, 4f);
			Text counter = HudText("CoinsCounter/CoinsText");
			int coins = Inventory.Instance.HardCoinsCount;
			hud.OpenDailyReward();
			PopupDailyReward popup = Opened<PopupDailyReward>(game);
			FSM wheel = (FSM)Scene.Get(popup, "m_dailyRewardFSM");
			Transform disc = ((Image)Scene.Get(popup, "m_wheel")).transform;
			// The slot the wheel stopped on: slot 0 is centred at 180 degrees, each spans 72.
			Func<int> stoppedSlot = () => (int)Mathf.Repeat(Mathf.Round((-disc.localRotation.eulerAngles.z - 180f) / 72f), 5f);

			popup.OnSpin();
			// The inventory rises by the server's win amount as soon as the answer arrives, while
			// the HUD counter keeps the old number until the wheel shows the prize.
			game.RunUntil(() => Inventory.Instance.HardCoinsCount != coins, 10f);
			srv.SpinDailyResponse answer = (srv.SpinDailyResponse)Scene.Get(popup, "m_lastResponse");
			Assert.Equal(coins + answer.winAmount, Inventory.Instance.HardCoinsCount);
			// The counter waits for the prize to show.
			Assert.Equal(coins.ToString(), counter.text);
			// Once the wheel rests in stateComeBackLater, it must be stopped on the slot index the
			// server answered.
			game.RunUntil(() => wheel.CurrentStateName == "stateComeBackLater", 30f);
			Assert.Equal(answer.spinnerIndex, stoppedSlot());
			game.RunUntil(() => counter.text == Inventory.Instance.HardCoinsCount.ToString(), 6f);
			game.RunUntil(() => button.color == Color.grey, 4f);

			// A rewarded video buys another spin.
			popup.Close();
			Closed(game, popup);
			// After a free spin, a ready spin video puts the reopened wheel in
			// stateReadyToSpinVideo; that spin is posted as VIDEO and logged with spin_type=ads.
			ServiceAds.StandInMakeReady(AdsManager.PlacementVideoSpin, Ads.RewardResult.RewardConfirmed);
			game.Run(0.1f);
			hud.OpenDailyReward();
			Opened<PopupDailyReward>(game);
			Assert.Equal("stateReadyToSpinVideo", wheel.CurrentStateName);
			coins = Inventory.Instance.HardCoinsCount;
			popup.OnSpinVideo();
			game.RunUntil(() => wheel.CurrentStateName == "stateComeBackLater", 30f);
			answer = (srv.SpinDailyResponse)Scene.Get(popup, "m_lastResponse");
			Assert.Equal(answer.spinnerIndex, stoppedSlot());
			Assert.Equal(coins + answer.winAmount, Inventory.Instance.HardCoinsCount);
			Assert.Contains("POST /reward/spinner/spin/VIDEO -> 200", game.Output);
			Assert.Contains("daily_reward_claimed spin_type=ads", game.Output);
		}
	}

	[Fact]
	public void LeavingALevelShowsTheInterstitialAfterWhichVideosAreOfferedAndThePauseShowsTheNews_ThroughTheAdsStandIn()
	{
		using (var game = new GameRun(firstLaunch: true))
		{
			game.RunToScene("GameLevel");
			ServiceAds.StandInMakeReady(AdsManager.PlacementNews);
			ServiceAds.StandInMakeReady(AdsManager.PlacementInterstitial);
			game.RunUntil(() => LevelManager.Instance.CurrentStateName == "PlayerMove", 60f);

			LevelManager.Instance.Pause();
			// Giving up from the pause shows the news placement at once, and the interstitial is
			// held back while the level-failed popup is up.
			Opened<PopupLevelPause>(game).OnGiveUp();
			Assert.Contains("[ads] Show " + AdsManager.PlacementNews, game.Output);
			Assert.DoesNotContain("[ads] Show " + AdsManager.PlacementInterstitial, game.Output);
			Opened<PopupLevelFailed>(game).OnDone();
			game.RunToScene("MapMeadow");
			int shown = game.Output.IndexOf("[ads] Show " + AdsManager.PlacementInterstitial);
			// The interstitial must have been shown before the map scene finished loading; an
			// index of -1, meaning never shown, falls outside this range.
			Assert.InRange(shown, 0, game.Output.IndexOf("scene MapMeadow loaded"));

			// The manager hears the ads again: a heart video made ready now is offered.
			ServiceAds.StandInMakeReady(AdsManager.PlacementVideoHeart, Ads.RewardResult.RewardConfirmed);
			game.Run(0.5f);
			Assert.True(AdsManager.Instance.IsVideoRewardReady(AdsManager.PlacementVideoHeart));

			// A video that gets ready while an interstitial plays is offered too.
			ServiceAds.StandInMakeReady(AdsManager.PlacementInterstitial);
			game.Run(0.5f);
			// The spin video is made ready while the interstitial is showing, and it must still
			// count as ready afterwards.
			AdsManager.Instance.ShowInterstitial(null);
			ServiceAds.StandInMakeReady(AdsManager.PlacementVideoSpin, Ads.RewardResult.RewardConfirmed);
			game.Run(0.5f);
			Assert.True(AdsManager.Instance.IsVideoRewardReady(AdsManager.PlacementVideoSpin));
		}
	}

	[Fact]
	public void ThePromoImageOpensOnTheMapWithItsImpressionAndClick_ThroughTheAdsStandIn()
	{
		using (var game = new GameRun())
		{
			// The promo is made ready after a tenth of a second of the run but before the map
			// loads, so it opens on the map's first visit.
			game.Run(0.1f);
			// A 512x256 PNG's header.
			byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 2, 0, 0, 0, 1, 0 };
			ServiceAds.StandInMakeReady(PopupMainMenuPromo.Placement, "image/png", png);
			game.RunToScene("MapMeadow");
			PopupMainMenuPromo promo = Opened<PopupMainMenuPromo>(game);
			Assert.Contains("[ads] Impression " + PopupMainMenuPromo.Placement, game.Output);
			RawImage image = (RawImage)Scene.Get(promo, "m_rawImage");
			// From the header's 512 by 256 size the fitter must hold an aspect ratio of 512 / 256
			// = 2.
			Assert.Equal(2f, image.GetComponent<AspectRatioFitter>().aspectRatio);

			promo.HandleAdClick();
			Closed(game, promo);
			Assert.Contains("[ads] Click " + PopupMainMenuPromo.Placement, game.Output);
			// An image shows once.
			Assert.Null(image.texture);
			// After a click the texture is dropped and ShowAd returns false, so the same image
			// cannot show again.
			Assert.False(promo.ShowAd());
		}
	}

	[Fact]
	public void CreditsShowTheBuildSdkAndSupportIdAndOpenTheEulaAndPrivacyLinks_ThroughTheServerStandIn()
	{
		using (GameRun game = OnMap())
		{
			PopupManager.Instance.GetComponentInChildren<HudBottom>().OpenSettings();
			Opened<PopupSettings>(game).HowToPlay();
			PopupCredits credits = Opened<PopupCredits>(game);
			string text = ((Text)Scene.Get(credits, "m_credits")).text;
			// The credits text must carry the build info, the SDK version and the player's support
			// id, which must not be empty.
			Assert.Contains(BuildConfig.GetInfo(), text);
			Assert.Contains("Hatch " + RCSSDK.SdkVersion, text);
			Assert.NotEmpty(GameProgress.Instance.SupportId);
			Assert.Contains("Support ID: " + GameProgress.Instance.SupportId, text);

			credits.OnEula();
			credits.OnPrivacy();
			// Both links are recorded in Application.openedURLs, in the order they were opened.
			Assert.Equal(new[] { "http://www.gamepublisher.example/eula", "http://www.gamepublisher.example/Privacy" }, Application.openedURLs);
		}
	}

	[Fact]
	public void AppRaterRatesPostponesOrLeadsToFeedbackThatTheServerGets_ThroughTheServerStandIn()
	{
		using (GameRun game = OnMap())
		{
			PopupAppRator rater = PopupManager.Instance.GetPopup<PopupAppRator>();
			rater.Open();
			// Postponing logs rate_app_result=later. Closed then waits for the full close so the
			// same popup can be opened again.
			Opened<PopupAppRator>(game).OnPostpone();
			Assert.Contains("rate_app_result=later", game.Output);
			Closed(game, rater);

			rater.Open();
			Opened<PopupAppRator>(game).OnNotFun();
			PopupFeedback feedback = Opened<PopupFeedback>(game);
			Button send = (Button)Scene.Get(feedback, "m_buttonSend");
			InputField input = feedback.GetComponentInChildren<InputField>();
			// The send button follows the input: disabled while empty, enabled with text, disabled
			// again when cleared.
			Assert.False(send.interactable);
			input.text = "More levels, please";
			Assert.True(send.interactable);
			input.text = "";
			Assert.False(send.interactable);
			input.text = "More levels, please";
			Assert.Equal("More levels, please", ((Text)Scene.Get(feedback, "m_textFeedback")).text);
			send.onClick.Invoke();
			// Sending is confirmed only by the server's 200 for the support POST appearing in the
			// log, within 5 s.
			game.RunUntil(() => game.Output.Contains("POST /support -> 200"), 5f);

			rater.Open();
			Opened<PopupAppRator>(game).OnFun();
			// Choosing fun opens the store page as the first recorded URL and logs
			// rate_app_result=fun.
			game.RunUntil(() => Application.openedURLs.Count > 0, 3f);
			Assert.Equal("market://details?id=com.cytavik.lrocks", Application.openedURLs[0]);
			Assert.Contains("rate_app_result=fun", game.Output);
		}
	}

	[Fact]
	public void TheAlbumGiftCodeIsFetchedWithTheEncryptedInstallIdAndRedeemedOncePerInstall_ThroughTheServerStandIn()
	{
		using (GameRun game = OnMap())
		{
			PopupAlbumGiveaway giveaway = PopupManager.Instance.GetPopup<PopupAlbumGiveaway>();
			Assert.Equal(1, GiftCodeHandler.Instance.CodeType);
			giveaway.Open();
			Opened<PopupAlbumGiveaway>(game).Claim();
			game.RunUntil(() => Application.openedURLs.Count > 0, 5f);
			Match request = Regex.Match(game.Output, "GET /gift/1/([0-9A-F]+) -> 200");
			Assert.True(request.Success);
			// The hex part of the logged request path is decrypted with the same key the game
			// uses. It holds two lines: the install id, empty when there is none, and a Unix
			// millisecond time within the last minute.
			string[] sent = Encoding.UTF8.GetString(new CryptoUtility("YOUR_GIFT_CODE_KEY").Decrypt(Convert.FromHexString(request.Groups[1].Value))).Split('\n');
			Assert.Equal(giveaway.GetUniqueAndroidId() ?? "", sent[0]);
			Assert.InRange(long.Parse(sent[1]), DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeMilliseconds(), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			Assert.Matches("^http://play.google.com/redeem\\?code=[0-9a-zA-Z]+$", Application.openedURLs[0]);
			Assert.Contains("gift_code_redeemed", game.Output);

			// This album is given: the next one is offered, also after a restart.
			Assert.Equal(2, GiftCodeHandler.Instance.CodeType);
			game.Start();
			game.RunToScene("MapMeadow");
			Assert.Equal(2, GiftCodeHandler.Instance.CodeType);
		}
	}

	[Fact]
	public void DecliningToRefillHeartsOffersNotificationsOnceWhoseOptInRegistersTheDeviceForPush()
	{
		using (GameRun game = OnMap())
		{
			// With no lives left, tapping a level opens the out-of-hearts popup instead of
			// starting it.
			Inventory.Instance.SpendLives(GameConfig.Instance.MaxLivesCount);
			PopupOutOfHearts hearts = PopupManager.Instance.GetPopup<PopupOutOfHearts>();
			PopupNotifications notifications = PopupManager.Instance.GetPopup<PopupNotifications>();
			// The first selectable level's world position is turned into screen coordinates, so a
			// simulated mouse press of 0.3 s counts as a tap on it.
			Vector3 level = MapScroller.Instance.MapCamera.WorldToScreenPoint(MapManager.Instance.SelectableLevels[0].transform.position);
			for (int visit = 0; visit < 2; visit++)
			{
				game.Run(1f);
				Input.SetMousePosition(level);
				Input.SetMouseButton(0, true);
				game.Run(0.3f);
				Input.SetMouseButton(0, false);
				Opened<PopupOutOfHearts>(game).OnCloseButton();
				game.RunUntil(() => !hearts.IsOpened(), 3f);
				game.Run(1f);
				// Declining the refill offers notifications on the first visit only; opting in
				// must set up the push notification service.
				Assert.Equal(visit == 0, notifications.IsOpened());
				if (visit == 0)
				{
					notifications.EnableNotifications();
					game.RunUntil(() => !notifications.IsOpened(), 3f);
					Assert.NotNull(Hatch.ServiceNotifications);
				}
			}
			Assert.False(GameProgress.Instance.HasToShowNotificationDialog());
		}
	}
}
