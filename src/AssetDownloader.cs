using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ralriro;

/// <summary>
/// Fetches the game's downloadable files (config, levels, music) through the SDK's asset service
/// and answers with their local paths. Also tells whether the player is in the COPPA segment, which
/// is known once the SDK has signed in: then the age gate comes before the Twitter features.
/// </summary>
public class AssetDownloader : SingletonMonoBehaviour<AssetDownloader, SingletonPolicyDontDestroy>
{
	/// <summary>The SDK segment of players under the COPPA rules.</summary>
	const string COPPASegment = "coppa";

	public bool IsCOPPASegmentCheckComplete { get; private set; }

	public bool IsCOPPASegment { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		Hatch.LoggedIn += CheckCOPPASegment;
		if (Hatch.ServiceIdentity.GetStatus() != Identity.StatusCode.UserNotLoggedIn)
		{
			CheckCOPPASegment();
		}
	}

	protected override void OnDestroy()
	{
		Hatch.LoggedIn -= CheckCOPPASegment;
		base.OnDestroy();
	}

	void CheckCOPPASegment()
	{
		IsCOPPASegment = string.Equals(Hatch.ServiceIdentity.GetSegment(), COPPASegment, StringComparison.OrdinalIgnoreCase);
		IsCOPPASegmentCheckComplete = true;
	}

	/// <summary>onDone(ok, fileName, localPaths): the one path on success, null on failure.</summary>
	public void LoadFile(string fileName, Action<bool, string, string[]> onDone)
	{
		Load(new StringList { fileName }, fileName, onDone);
	}

	/// <summary>Every asset whose whole name matches the regular expression; the callback gets the pattern as its name.</summary>
	public void LoadFiles(string regexPattern, Action<bool, string, string[]> onDone)
	{
		Regex regex = new Regex("^(?:" + regexPattern + ")$");
		StringList names = new StringList();
		foreach (string name in Hatch.ServiceAssets.GetNames())
		{
			if (regex.IsMatch(name))
			{
				names.Add(name);
			}
		}
		Load(names, regexPattern, onDone);
	}

	static void Load(StringList names, string requested, Action<bool, string, string[]> onDone)
	{
		Hatch.ServiceAssets.Load(names,
			(StringDict assets) =>
			{
				List<string> paths = new List<string>();
				foreach (string name in names)
				{
					paths.Add(assets[name]);
				}
				onDone(true, requested, paths.ToArray());
			},
			(StringList assetList, StringList missing, Assets.ErrorCode status, string message) =>
			{
				UnityEngine.Debug.LogWarning("AssetDownloader: " + requested + ": " + message);
				onDone(false, requested, null);
			},
			(StringDict downloaded, StringList loading, double total, double now) => { });
	}
}
