using System;
using System.Net.Http;
using UnityEngine;
using Xunit;

/// <summary>Coins, purchases and settings, through the game's own client and the server stand-in.</summary>
public class EconomyTests
{
	static GameRun OnMap()
	{
		var game = new GameRun();
		game.RunToScene("MapMeadow");
		game.RunUntil(() => GameClient.Instance.IsLoggedIn && Inventory.Instance.HardCoinsCount == GameConfig.Instance.InitialHardCoinsCount);
		return game;
	}

	static GameRequestError Buy(GameRun game, string itemProductId)
	{
		GameRequestError? result = null;
		GameClient.Instance.BuyItem(itemProductId, 0, (err, id) => result = err);
		game.RunUntil(() => result.HasValue, 10f);
		return result.Value;
	}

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
				string url = BuildConfig.GameServerUrl + "/internal/player/set/coins/10?token=" + GameClient.Instance.AccessToken;
				Assert.True(http.GetAsync(url).Result.IsSuccessStatusCode);
			}
			int hammers = Inventory.Instance.GetCountOfGoldenHammers();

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

			button.OnClick();
			game.Run(3f);
			Assert.Contains("[analytics] iap ", game.Output);
			Assert.Contains("status=error_purchase", game.Output);
			Assert.Equal(coins, Inventory.Instance.HardCoinsCount);
			Assert.True(shop.IsOpened());
		}
	}

	[Fact]
	public void MuteButtonTogglesTheMusicAndTheSettingSurvivesARestart()
	{
		using (GameRun game = OnMap())
		{
			var settings = PopupManager.Instance.GetPopup<PopupSettings>();
			settings.Open();
			game.RunUntil(settings.IsOpened, 2f);
			MuteButton music = Array.Find(settings.GetComponentsInChildren<MuteButton>(), b => (MuteButton.Channel)Scene.Get(b, "m_channel") == MuteButton.Channel.Music);
			Assert.True(GameManager.Instance.IsMusicOn());

			music.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.False(GameManager.Instance.IsMusicOn());
			Assert.True(Fabric.FabricManager.Instance.GetComponentByName("FabricAudio_Music").Mute);

			game.Start();
			game.RunToScene("MapMeadow");
			Assert.False(GameManager.Instance.IsMusicOn());
			Assert.True(Fabric.FabricManager.Instance.GetComponentByName("FabricAudio_Music").Mute);
			Assert.False(Fabric.FabricManager.Instance.GetComponentByName("FabricAudio_Sfx").Mute);
		}
	}
}
