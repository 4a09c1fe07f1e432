using System;
using System.IO;
using System.Reflection;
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
		ClearEventHandlers();
		Player.Start(Data, bot);
		if (!firstLaunch)
		{
			PlayerPrefs.SetInt("FirstTimeStart", 0);
		}
	}

	/// <summary>
	/// A new process starts with no event handlers; here the last run's objects would stay
	/// subscribed to EventManager and to the game's static events.
	/// </summary>
	static void ClearEventHandlers()
	{
		const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		Type simple = typeof(EventManager).GetNestedType("HolderSimple", flags);
		((System.Collections.IDictionary)simple.GetField("s_eventMap", flags).GetValue(null)).Clear();
		Type typed = typeof(EventManager).GetNestedType("Holder`1", flags);
		foreach (Type type in typeof(EventManager).Assembly.GetTypes())
		{
			if (!type.IsClass || type.IsGenericTypeDefinition)
			{
				continue;
			}
			((System.Collections.IDictionary)typed.MakeGenericType(type).GetField("s_eventMap", flags).GetValue(null)).Clear();
			foreach (FieldInfo field in type.GetFields(flags))
			{
				Delegate handlers = typeof(Delegate).IsAssignableFrom(field.FieldType) ? (Delegate)field.GetValue(null) : null;
				foreach (Delegate handler in handlers != null ? handlers.GetInvocationList() : new Delegate[0])
				{
					if (handler.Target is UnityEngine.Object)
					{
						field.SetValue(null, Delegate.Remove((Delegate)field.GetValue(null), handler));
					}
				}
			}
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
