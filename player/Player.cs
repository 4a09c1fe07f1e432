using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: does Unity's part and no more. Registers the scene builders, starts the game server
/// stand-in, loads the first scene and runs frames of game time.
/// Usage: dotnet run --project player -- [--data DIR] [--seconds N] [--bot] [--scene NAME]
/// </summary>
public static class Player
{
	public const string FirstSceneName = "FirstScene";

	/// <summary>The SDK's test screens, a scene the game itself never loads.</summary>
	public const string SdkScreensSceneName = "SdkScreens";

	/// <summary>Whether the level scene gets the game's BotPlayer.</summary>
	public static bool Bot;

	/// <summary>The folder of the game's files in the build output (Resources, Levels, scene data).</summary>
	public static string BaseDir
	{
		get { return AppContext.BaseDirectory; }
	}

	public static int Main(string[] args)
	{
		string data = null;
		float seconds = 10f;
		bool bot = false;
		string scene = FirstSceneName;
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--data": data = args[++i]; break;
				case "--seconds": seconds = float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture); break;
				case "--bot": bot = true; break;
				case "--scene": scene = args[++i]; break;
				default:
					Console.Error.WriteLine("usage: Player [--data DIR] [--seconds N] [--bot] [--scene NAME]");
					return 2;
			}
		}
		Start(data, bot, 0, scene);
		Engine.RunUntil(() => Application.quitRequested, seconds);
		Console.WriteLine("[player] stopped at t=" + Time.time.ToString("0.000") + (Application.quitRequested ? " (quit)" : ""));
		Engine.Reset(data);
		return 0;
	}

	static string s_scene;
	static bool s_printing;

	/// <summary>A fresh engine on the data folder, the server stand-in up, and the first (or the named) scene loaded.</summary>
	public static void Start(string data, bool bot, int seed = 0, string scene = FirstSceneName)
	{
		Bot = bot;
		if (!s_printing)
		{
			s_printing = true;
			Engine.AfterFrame += PrintSceneLoad;
		}
		Engine.Reset(data, seed);
		Uri server = new Uri(BuildConfig.GameServerUrl);
		if (server.IsLoopback)
		{
			GameServer.Server.Start(server.Port, Path.Combine(BaseDir, "SceneData", "gameConfigData.json"));
		}
		Engine.RegisterScene(FirstSceneName, FirstScene.Build);
		Engine.RegisterScene(SdkScreensSceneName, () =>
		{
			foreach (Type screen in new[] { typeof(User), typeof(StorageTutorial), typeof(RewardTutorial), typeof(ShopTutorial), typeof(PaymentUI) })
			{
				new GameObject(screen.Name).AddComponent(screen);
			}
		});
		Engine.LoadScene(scene);
		s_scene = null;
		PrintSceneLoad();
	}

	static void PrintSceneLoad()
	{
		if (Application.loadedLevelName != s_scene)
		{
			s_scene = Application.loadedLevelName;
			Console.WriteLine("[player] scene " + s_scene + " loaded");
		}
	}
}
