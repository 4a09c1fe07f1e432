// The driver of the engine stand-in (not a Unity type): the frame loop, scene builders, prefabs and Reset, for the player and the tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Anything a coroutine yields that implements this is waited on until KeepWaiting is false.</summary>
	public interface IEngineWait
	{
		bool KeepWaiting { get; }
	}

	public static class Engine
	{
		static readonly List<string> s_sceneNames = new List<string>();
		static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
		static string s_pendingScene;
		static AsyncOperation s_pendingOperation;
		static int s_building;

		/// <summary>Each frame, after Time advances, before Start/Update (input edges).</summary>
		public static event Action BeforeUpdate;
		/// <summary>Each frame, at its very end.</summary>
		public static event Action AfterFrame;
		/// <summary>Raised by Reset, for other stand-ins' statics.</summary>
		public static event Action OnReset;

		/// <summary>While a scene builder runs, Awake/OnEnable wait until it is done, as a loaded scene's objects do.</summary>
		internal static bool IsBuilding { get { return s_building > 0; } }

		/// <summary>Starts a fresh engine: every object destroyed (scene, DontDestroyOnLoad, prefabs) after
		/// OnApplicationQuit; Time, Application state and pending loads cleared; PlayerPrefs read from
		/// <paramref name="persistentDataPath"/> (null: a folder under the user's home); Random seeded.</summary>
		public static void Reset(string persistentDataPath = null, int seed = 0)
		{
			s_building = 0;
			MonoBehaviour.SendApplicationMessage(true, false);
			foreach (GameObject go in GameObject.All())
			{
				if (go.transform.parent == null) Object.DestroyNow(go);
			}
			Object.ClearPending();
			Coroutine.s_running.Clear();
			s_pendingScene = null;
			s_pendingOperation = null;
			Time.Reset();
			Application.Reset();
			Application.SetDataPath(persistentDataPath);
			PlayerPrefs.Load();
			Random.Seed(seed);
			Raise(OnReset);
		}

		/// <summary>Registers the builder that creates a scene's objects; its index is the order of registration.</summary>
		public static void RegisterScene(string name, Action build)
		{
			if (!s_builders.ContainsKey(name)) s_sceneNames.Add(name);
			s_builders[name] = build;
		}

		/// <summary>What Application.LoadLevel does, done now: the scene's objects that aren't DontDestroyOnLoad
		/// are destroyed, the builder runs, then its objects get Awake/OnEnable.</summary>
		public static void LoadScene(string name)
		{
			Action build;
			if (!s_builders.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered.");
				return;
			}
			foreach (GameObject go in GameObject.All())
			{
				if (go.transform.parent == null && !go.m_dontDestroyOnLoad && !go.m_isAsset) Object.DestroyNow(go);
			}
			Application.loadedLevelName = name;
			Application.loadedLevel = s_sceneNames.IndexOf(name);
			s_building++;
			try
			{
				build();
			}
			finally
			{
				s_building--;
			}
			foreach (GameObject go in GameObject.All())
			{
				if (go.transform.parent == null) go.RefreshTree();
			}
		}

		/// <summary>One frame of 1/60 s (deltaTime scaled by timeScale).</summary>
		public static void Frame()
		{
			int steps = Time.Advance();
			for (int i = 0; i < steps; i++) Coroutine.RunFixedStep();
			Raise(BeforeUpdate);
			MonoBehaviour.RunStart();
			MonoBehaviour.RunUpdate(m => m.Update);
			Coroutine.RunFrame();
			MonoBehaviour.RunUpdate(m => m.LateUpdate);
			MonoBehaviour.RunUpdate(m => m.OnGUI);
			Coroutine.RunEndOfFrame();
			Object.ProcessDestroys();
			if (s_pendingScene != null)
			{
				string name = s_pendingScene;
				AsyncOperation op = s_pendingOperation;
				s_pendingScene = null;
				s_pendingOperation = null;
				LoadScene(name);
				op.m_done = true;
			}
			Raise(AfterFrame);
		}

		/// <summary>Frames for that much unscaled game time.</summary>
		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / Time.FrameSeconds);
			for (int i = 0; i < frames; i++) Frame();
		}

		/// <summary>Frames until done() holds (checked before each frame) or maxSeconds of unscaled time pass; returns done().</summary>
		public static bool RunUntil(Func<bool> done, float maxSeconds)
		{
			int frames = (int)Math.Round(maxSeconds / Time.FrameSeconds);
			for (int i = 0; i < frames && !done(); i++) Frame();
			return done();
		}

		/// <summary>An asset root: outside the scene. It and its children get no messages and are not found until instantiated.</summary>
		public static GameObject NewPrefab(string name)
		{
			GameObject go = new GameObject(name);
			go.m_isAsset = true;
			return go;
		}

		/// <summary>OnApplicationPause(paused) to the behaviours of the active scene objects, as the device sends it.</summary>
		public static void SendApplicationPause(bool paused) { MonoBehaviour.SendApplicationMessage(false, paused); }

		internal static AsyncOperation RequestLoad(string name)
		{
			s_pendingScene = name;
			s_pendingOperation = new AsyncOperation();
			return s_pendingOperation;
		}

		internal static string SceneName(int index) { return index >= 0 && index < s_sceneNames.Count ? s_sceneNames[index] : null; }

		static void Raise(Action handlers)
		{
			if (handlers == null)
			{
				return;
			}
			foreach (Action a in handlers.GetInvocationList())
			{
				try
				{
					((Action)a)();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
