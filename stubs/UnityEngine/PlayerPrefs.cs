// Stand-in for Unity's PlayerPrefs: int, float and string values kept in <persistentDataPath>/PlayerPrefs.json, written on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store s_store = new Store();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { int v; return s_store.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { float v; return s_store.floats.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return s_store.strings.TryGetValue(key, out v) ? v : defaultValue; }

		/// <summary>
		/// Each Set writes the whole store to the file at once, unlike Unity, which keeps changes
		/// in memory until Save or a normal quit.
		/// </summary>
		public static void SetInt(string key, int value) { Remove(key); s_store.ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Remove(key); s_store.floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); s_store.strings[key] = value; Save(); }

		public static bool HasKey(string key) { return s_store.ints.ContainsKey(key) || s_store.floats.ContainsKey(key) || s_store.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { Remove(key); Save(); }
		public static void DeleteAll() { s_store = new Store(); Save(); }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(s_store));
		}

		/// <summary>Reads the file under the current persistentDataPath (none: empty).</summary>
		internal static void Load()
		{
			s_store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
		}

		static void Remove(string key)
		{
			s_store.ints.Remove(key);
			s_store.floats.Remove(key);
			s_store.strings.Remove(key);
		}
	}
}
