/*
 * Exposes build settings read from a JSON TextAsset named "gameConfig" in Resources. Each property
 * calls ReadConfig, which parses the file on first access and caches every value in static fields;
 * BuildVersion re-reads in the editor outside play mode, and IsTestFlightBuild re-reads on every
 * call. A missing file or missing key falls back to the default given in ReadGameConfig. GetInfo
 * joins several values into a one-line summary.
 */
using System.Collections.Generic;
using JsonFx.Json;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using UnityEngine;

public static class BuildConfig {
	public static string BuildType {
		get {
			ReadConfig();
			return s_buildType;
		}
	}
	
	public static string BuildRevision {
		get {
			ReadConfig();
			return s_buildRevision;
		}
	}

	public static string BuildVersion {
		get {
			// Reload on editor only.
			ReadConfig(Application.isEditor && !Application.isPlaying);
			return s_buildVersion;
		}
	}

	public static bool IsCheatsEnabled {
		get {
			ReadConfig();
			return s_isCheatsEnabled;
		}
	}
	
	public static string MilenorBackend {
		get {
			ReadConfig();
			return s_milenorBackend;
		}
	}
	
	public static string MilenorDistribChannel {
		get {
			ReadConfig();
			return s_milenorDistribChannel;
		}
	}
	
	public static bool IsTestConfigsEnabled {
		get {
			ReadConfig();
			return s_isTestConfigsEnabled;
		}
	}
	
	public static string PackageName {
		get {
			ReadConfig();
			return s_packageName;
		}
	}
	
	public static string GameServerType {
		get {
			ReadConfig();
			return s_gameServerType;
		}
	}
	
	public static string GameServerUrl {
		get {
			ReadConfig();
			return s_gameServerUrl ?? "https://game-" + GameServerType + ".server.example/api/v1";
		}
	}
	
	public static bool IsAdsEnabled {
		get {
			ReadConfig();
			return s_isAdsEnabled;
		}
	}
	
	public static bool IsTwitterEnabled {
		get {
			ReadConfig();
			return s_isTwitterEnabled;
		}
	}
	
	public static bool IsTestFlightBuild {
		get {
			ReadConfig(true);
			return s_isTestFlightBuild;
		}
	}
	
	private static void ReadConfig(bool force = false) {
		// force bypasses the cache and re-parses the whole file, refreshing every field, not just
		// the one asked for.
		if (!s_hasReadData || force) {
			ReadGameConfig();
			// Set only after a full read, so if parsing or a cast throws, the next access tries
			// again.
			s_hasReadData = true;
		}
	}
	
	private static void ReadGameConfig() {
		Dictionary<string, object> gameConfigData = null;
		TextAsset gameConfigTextAsset = Resources.Load<TextAsset>("gameConfig");
		if (gameConfigTextAsset != null) {
			gameConfigData = JsonReader.Deserialize<Dictionary<string, object>>(gameConfigTextAsset.text);
		}
		
		// Do not use default not null buildType parameter.
		s_buildType = GetGameConfigOption(gameConfigData, "buildType", "unknown");
		s_buildVersion = GetGameConfigOption(gameConfigData, "buildVersion", "0.0.0");
		s_buildRevision = GetGameConfigOption(gameConfigData, "buildRevision", "0");

		s_isCheatsEnabled = GetGameConfigOption(gameConfigData, "cheats", false);
		s_milenorBackend = GetGameConfigOption(gameConfigData, "milenorBackend", "staging");
		s_milenorDistribChannel = GetGameConfigOption(gameConfigData, "milenorDistribChannel", "apple");
		
		s_isTestConfigsEnabled = GetGameConfigOption(gameConfigData, "testConfigs", false);

		s_packageName = GetGameConfigOption(gameConfigData, "packageName", string.Empty);

		s_gameServerType = GetGameConfigOption(gameConfigData, "gameServerType", "stage");
		// The explicit type argument is needed because a null default gives nothing to infer T
		// from.
		s_gameServerUrl = GetGameConfigOption<string>(gameConfigData, "gameServerUrl", null);

		s_isAdsEnabled = GetGameConfigOption(gameConfigData, "ads", false);
		s_isTwitterEnabled = GetGameConfigOption(gameConfigData, "twitter", false);
		s_isTestFlightBuild = GetGameConfigOption(gameConfigData, "testflight", false);
	}
	
	private static T GetGameConfigOption<T>(Dictionary<string, object> data, string keyName, T defaultValue) {
		if (data != null && data.ContainsKey(keyName)) {
			// A direct cast, so a value whose runtime type is not T, such as a number stored under
			// a bool key, throws InvalidCastException.
			return (T)data[keyName];
		}
		
		return defaultValue;
	}
	
	public static string GetInfo() {
		// Disabled flags still leave their separating spaces; with no config file the result is
		// "0.0.0 (0) unknown staging" followed by two spaces.
		return  BuildVersion + " (" + BuildRevision + ") " + BuildType + " " + MilenorBackend + " " + (IsCheatsEnabled ? "Cheats" : string.Empty)
			    + " " + (IsTestConfigsEnabled ? "TestConfigs" : string.Empty);
	}
	
	/// <summary>
	/// All these fields are written only by ReadGameConfig and read through the properties above.
	/// </summary>
	private static string s_buildType = null;
		
	private static string s_buildRevision;
	private static string s_buildVersion;
	
	private static bool s_isCheatsEnabled;
	private static string s_milenorBackend;
	private static string s_milenorDistribChannel;
	private static bool s_isTestConfigsEnabled;
	private static string s_packageName;
	private static string s_gameServerType;
	private static string s_gameServerUrl;

	private static bool s_isAdsEnabled;
	private static bool s_isTwitterEnabled;
	private static bool s_isTestFlightBuild;
	
	private static bool s_hasReadData = false;
}
