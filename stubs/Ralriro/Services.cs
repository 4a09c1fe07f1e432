// Stand-in for the SDK's small services: storage and assets in local folders, this machine's clock,
// push registration, and the Adjust and analytics trackers, which print one line each to stdout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace Ralriro
{
	public class Storage
	{
		public enum ErrorCode { KeyNotFound }
	}

	/// <summary>
	/// Key/value storage of the account, kept in a file under persistentDataPath. A key another device
	/// changed since this one last read it is a conflict on the next Set: the conflict callback
	/// chooses the value kept.
	/// </summary>
	public class ServiceStorage : Storage
	{
		public delegate void SetSuccessCallback(string key);
		public delegate void GetSuccessCallback(string key, string value);
		public delegate void ErrorCallback(string key, ErrorCode errorCode);
		public delegate string ConflictCallback(string key, string localValue, string remoteValue);

		static readonly HashSet<string> s_changedElsewhere = new HashSet<string>();

		static ServiceStorage() { Engine.OnReset += s_changedElsewhere.Clear; }

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "ralriro-storage.json"); } }

		/// <summary>A test's own call: another device of the account stores this value.</summary>
		public static void StandInSetOnOtherDevice(string key, string value)
		{
			Write(key, value);
			s_changedElsewhere.Add(key);
		}

		public void Set(string key, string value, SetSuccessCallback success, ErrorCallback error, ConflictCallback conflict)
		{
			SdkQueue.Post(() =>
			{
				string remote;
				Write(key, s_changedElsewhere.Remove(key) && Read().TryGetValue(key, out remote) && remote != value ? conflict(key, value, remote) : value);
				success(key);
			});
		}

		static void Write(string key, string value)
		{
			Dictionary<string, string> values = Read();
			values[key] = value;
			File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
		}

		public void Get(string key, GetSuccessCallback success, ErrorCallback error)
		{
			string value;
			s_changedElsewhere.Remove(key);
			bool found = Read().TryGetValue(key, out value);
			SdkQueue.Post(() =>
			{
				if (found) success(key, value);
				else error(key, ErrorCode.KeyNotFound);
			});
		}

		static Dictionary<string, string> Read()
		{
			return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
		}
	}

	public class Assets
	{
		public enum ErrorCode { AssetsMissing }
	}

	/// <summary>The downloaded assets: the files in Hatch.AssetsFolder. Nothing is downloaded, so Load reports no progress.</summary>
	public class ServiceAssets : Assets
	{
		public delegate void LoadSuccessCallback(StringDict assets);
		public delegate void LoadErrorCallback(StringList assetList, StringList assetsMissing, ErrorCode status, string message);
		public delegate void LoadProgressCallback(StringDict downloaded, StringList loading, double totalToDownload, double nowDownloaded);

		/// <summary>The full path of the asset's local file; null when it is missing.</summary>
		public string Get(string name)
		{
			string path = Path.Combine(global::Hatch.AssetsFolder, name);
			return File.Exists(path) ? Path.GetFullPath(path) : null;
		}

		/// <summary>The names of the assets there are, in name order.</summary>
		public StringList GetNames()
		{
			StringList names = new StringList();
			if (Directory.Exists(global::Hatch.AssetsFolder))
			{
				foreach (string path in Directory.GetFiles(global::Hatch.AssetsFolder)) names.Add(Path.GetFileName(path));
			}
			names.Sort(StringComparer.Ordinal);
			return names;
		}

		public void Load(StringList names, LoadSuccessCallback success, LoadErrorCallback error, LoadProgressCallback progress)
		{
			StringList asked = new StringList();
			StringList missing = new StringList();
			StringDict found = new StringDict();
			foreach (string name in names)
			{
				asked.Add(name);
				string path = Get(name);
				if (path == null) missing.Add(name);
				else found[name] = path;
			}
			SdkQueue.Post(() =>
			{
				if (missing.Count > 0)
				{
					error(asked, missing, ErrorCode.AssetsMissing, "missing assets: " + string.Join(", ", missing));
				}
				else
				{
					success(found);
				}
			});
		}
	}

	public class ServiceTime
	{
		public delegate void TimeGetSuccessCallback(long serverTime);
		public delegate void TimeGetFailureCallback(int errorCode, string message);

		/// <summary>The backend's time: this machine's clock in milliseconds since 1970 (UTC), as the game server counts.</summary>
		public void Get(TimeGetSuccessCallback success, TimeGetFailureCallback failure)
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			SdkQueue.Post(() => success(now));
		}
	}

	public class ServiceNotifications
	{
		public delegate void RegisterSuccessCallback();
		public delegate void RegisterErrorCallback(int errorCode, string message);

		readonly string m_pushToken;

		internal ServiceNotifications(string pushToken) { m_pushToken = pushToken; }

		public void RegisterDevice(RegisterSuccessCallback success, RegisterErrorCallback error)
		{
			SdkQueue.Post(() => success());
		}
	}

	public static class AppTrack
	{
		public enum Event { Signup, MapLevel5_Complete, MapLevel10_Complete, MapLevel15_Complete, MapLevel20_Complete, MapLevel25_Complete }
	}

	public class ServiceAdjust
	{
		public void TrackEvent(AppTrack.Event trackedEvent) { Console.WriteLine("[adjust] " + trackedEvent); }
	}

	public static class Analytics
	{
		/// <summary>One line per event, e.g. "[analytics] level_complete score=1234 stars=2".</summary>
		public static void Log(string eventName, StringDict parameters)
		{
			StringBuilder line = new StringBuilder("[analytics] ").Append(eventName);
			foreach (KeyValuePair<string, string> pair in parameters)
			{
				line.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
			}
			Console.WriteLine(line.ToString());
		}
	}
}
