using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// The game's first scene: the persistent managers the game reaches through .Instance, in an order
/// where each Awake finds what it reads, GameManager with the levels and the Fabric audio tree,
/// the PopupManager canvas and FirstStart with its splash curtain. It also registers the other
/// scenes and the store's products.
/// </summary>
public static class FirstScene
{
	public static void Build()
	{
		Engine.RegisterScene("MapMeadow", MapScene.Build);
		Engine.RegisterScene("GameLevel", LevelScene.Build);

		string configJson = File.ReadAllText(Path.Combine(Player.BaseDir, "SceneData", "gameConfigData.json"));
		GameConfig.ConfigData config = JsonReader.Deserialize<GameConfig.ConfigData>(configJson);
		AddStoreProducts(config);

		Manager<GameConfig>(c =>
		{
			Scene.Set(c, "m_data", config);
			Scene.Set(c, "m_testConfigs", new[] { new TextAsset(configJson) { name = "gameConfigData" } });
		});
		Manager<GameClient>();
		Manager<Localizer>();
		// The dialogs that wait for later levels come within this game's eight levels.
		Manager<GameProgress>(p => Scene.Set(p, "m_appRaterFirstLevel", 7));
		Manager<Inventory>();
		PuzzleData puzzleData = Manager<PuzzleData>(ItemPrefabs.FillPuzzleData);
		SpawnSystem(puzzleData);
		Manager<SocialFriends>();
		Manager<LeaderboardManager>();
		Manager<MailboxManager>();
		Manager<AssetDownloader>();
		Manager<ImageCache>();
		Manager<AdsManager>();
		Manager<PaymentManager>();
		Manager<AchievementManager>(a =>
		{
			Scene.Set(a, "m_authOnStart", 0);
			// The ids SimpleAchievements reports progress for, with the amount that makes 100%.
			Scene.Set(a, "m_configs", new[]
			{
				new AchievementConfig { m_id = "mirrorbuster", m_limit = 50 },
				new AchievementConfig { m_id = "treasurehunter", m_limit = 30 },
				new AchievementConfig { m_id = "diamonddigger", m_limit = 20 },
			});
		}).gameObject.AddComponent<SimpleAchievements>();
		Manager<NotificationManager>();
		Manager<TwitterManager>();
		Manager<FlurryManager>();
		Manager<GiftCodeHandler>(g =>
		{
			Scene.Set(g, "m_legalText", "One code per player. Redeemable on Google Play.");
			Scene.Set(g, "m_firstLevel", 6);
		});

		GameManager gameManager = Manager<GameManager>(g => g.m_levels = LevelAssets.Levels());
		gameManager.gameObject.AddComponent<MusicDownloader>();
		Audio(gameManager.transform);

		Popups.Manager();

		// The splash has its own sprite: FirstStart destroys it once the curtain has faded.
		Sprite splash = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 100f);
		Manager<FirstStart>(f => f.m_curtain = Scene.Make<SpriteRenderer>("Curtain", f.transform, r => r.sprite = splash));
	}

	static T Manager<T>(System.Action<T> set = null) where T : Component
	{
		return Scene.Make<T>(typeof(T).Name, null, set);
	}

	/// <summary>The effect pool, preloading the effect prefabs PuzzleData hands out.</summary>
	static void SpawnSystem(PuzzleData data)
	{
		CFX_SpawnSystem spawn = Scene.Make<CFX_SpawnSystem>("CFX_SpawnSystem", data.transform);
		foreach (KeyValuePair<GameObject, int> pooled in ItemPrefabs.Pooled)
		{
			spawn.objectsToPreload.Add(pooled.Key);
			spawn.objectsToPreloadTimes.Add(pooled.Value);
		}
	}

	/// <summary>
	/// Fabric's tree under its manager: the music and sound effect roots the settings mute, and the
	/// in-game music groups by world; World0 ships with the game, the others are downloaded.
	/// </summary>
	static void Audio(Transform parent)
	{
		Fabric.FabricManager fabric = Scene.Make<Fabric.FabricManager>("Fabric", parent);
		Transform music = Scene.Make<Fabric.GroupComponent>("FabricAudio_Music", fabric.transform).transform;
		Scene.Make<Fabric.GroupComponent>("FabricAudio_Sfx", fabric.transform);
		Transform ingame = Scene.Make<Fabric.GroupComponent>("IngameMusic", Scene.Make<Fabric.GroupComponent>("Music", music).transform).transform;
		for (int world = 0; world < 4; world++)
		{
			Fabric.GroupComponent group = Scene.Make<Fabric.GroupComponent>("World" + world, ingame);
			if (world > 0)
			{
				Scene.Make<Fabric.WwwAudioComponent>("IngameMusicWorld" + world, group.transform);
				group.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The store's catalogue as the publisher set it up: each IAP product of the config, priced as
	/// its id says (coinsbundle4_99 sells at $4.99), its coins and bonus percent as client data.
	/// </summary>
	static void AddStoreProducts(GameConfig.ConfigData config)
	{
		foreach (GameConfig.IapProductInfo product in config.iapProducts)
		{
			Match price = Regex.Match(product.productId, @"(\d+)_(\d\d)$");
			double referencePrice = double.Parse(price.Groups[1].Value + "." + price.Groups[2].Value, CultureInfo.InvariantCulture);
			Ralriro.StringDict clientData = new Ralriro.StringDict();
			clientData.Add("coins", product.coins.ToString());
			clientData.Add("extra", Mathf.RoundToInt(product.discount * 100f).ToString());
			Ralriro.Payment.StandInAddStoreProduct(product.productId, product.coins + " coins", "$" + referencePrice.ToString("0.00", CultureInfo.InvariantCulture), referencePrice, clientData);
		}
	}
}
