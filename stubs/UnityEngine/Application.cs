// Stand-in for Unity's Application on an Android device build: scene loads through Engine, paths, reachability, and OpenURL/Quit recorded.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static LogCallback s_logCallback;

		/// <summary>The URLs OpenURL was asked to open, in order (nothing is opened).</summary>
		public static readonly List<string> openedURLs = new List<string>();

		static Application()
		{
			Reset();
			persistentDataPath = DefaultDataPath;
		}

		static string DefaultDataPath { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".puzzle-player"); } }

		/// <summary>False: the game runs as a device build. Settable for tests.</summary>
		public static bool isEditor { get; set; }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Always Android in this stub, whatever the host; Unity reports the platform the player
		/// actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string persistentDataPath { get; internal set; }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static NetworkReachability internetReachability { get; set; }
		public static int targetFrameRate { get; set; }

		/// <summary>Set by Quit; the player stops when it sees it.</summary>
		public static bool quitRequested { get; private set; }

		public static string loadedLevelName { get; internal set; }
		public static int loadedLevel { get; internal set; }

		public static void LoadLevel(string name) { Engine.RequestLoad(name); }
		public static void LoadLevel(int index) { Engine.RequestLoad(Engine.SceneName(index)); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return Engine.RequestLoad(levelName); }

		public static void RegisterLogCallback(LogCallback handler) { s_logCallback = handler; }

		public static void OpenURL(string url)
		{
			openedURLs.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>
		/// Unity closes the application on Quit; this stub only sets quitRequested and logs.
		/// </summary>
		public static void Quit()
		{
			quitRequested = true;
			Debug.Log("Application.Quit");
		}

		/// <summary>
		/// No file is written here; Unity saves a PNG screenshot under the given filename.
		/// </summary>
		public static void CaptureScreenshot(string filename) { Debug.Log("Application.CaptureScreenshot: " + filename + " (nothing is drawn)"); }

		internal static void Reset()
		{
			isEditor = false;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			targetFrameRate = -1;
			quitRequested = false;
			openedURLs.Clear();
			s_logCallback = null;
			loadedLevelName = "";
			loadedLevel = -1;
		}

		internal static void SetDataPath(string path)
		{
			persistentDataPath = path ?? DefaultDataPath;
			Directory.CreateDirectory(persistentDataPath);
		}
	}
}
