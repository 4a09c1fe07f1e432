using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The game started as the player starts it, on a data folder of its own, with the console
/// captured so a test can read the analytics and server lines.
/// </summary>
public sealed class GameRun : IDisposable
{
	public readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	readonly StringWriter m_output = new StringWriter();
	readonly TextWriter m_console = Console.Out;

	/// <summary>A first launch goes straight to level 1; a later one opens the map.</summary>
	public GameRun(bool firstLaunch = false, bool bot = false)
	{
		Console.SetOut(m_output);
		Start(firstLaunch, bot);
	}

	public string Output
	{
		get { return m_output.ToString(); }
	}

	/// <summary>Starts the game again on the same data folder, as a player reopening it.</summary>
	public void Start(bool firstLaunch = false, bool bot = false)
	{
		Player.Start(Data, bot);
		if (!firstLaunch)
		{
			PlayerPrefs.SetInt("FirstTimeStart", 0);
		}
	}

	public void Run(float seconds)
	{
		Engine.Run(seconds);
	}

	/// <summary>Runs frames until done() holds; fails the test if it doesn't within the time.</summary>
	public void RunUntil(Func<bool> done, float maxSeconds = 30f)
	{
		if (!Engine.RunUntil(done, maxSeconds))
		{
			throw new TimeoutException("not reached in " + maxSeconds + " s of game time; log:\n" + Tail());
		}
	}

	public void RunToScene(string scene)
	{
		RunUntil(() => Application.loadedLevelName == scene);
		Run(1f);
	}

	string Tail()
	{
		string text = Output;
		return text.Length > 4000 ? text.Substring(text.Length - 4000) : text;
	}

	public void Dispose()
	{
		Engine.Reset(Data);
		Console.SetOut(m_console);
		Directory.Delete(Data, true);
	}
}
