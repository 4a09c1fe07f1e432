using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The level assets GameManager lists: one LevelData prefab per file in Levels/ (tagged "LevelData",
/// holding the file as its TextAsset), with the type, modifier, gate and tutorial its map and
/// popups show, and the tutorial prefabs that unlock the boosters and the diamonds.
/// </summary>
public static class LevelAssets
{
	/// <summary>Per level: type, modifier, gate, and the tutorial's booster (Unknown: diamonds; null: none).</summary>
	static readonly object[][] s_levels =
	{
		new object[] { LevelData.LevelType.Score, LevelData.LevelModifier.None, false, null },
		new object[] { LevelData.LevelType.Score, LevelData.LevelModifier.None, false, PuzzleData.BoosterId.Prismatic },
		new object[] { LevelData.LevelType.Mirror, LevelData.LevelModifier.None, false, PuzzleData.BoosterId.GoldenHammer },
		new object[] { LevelData.LevelType.Treasurebox, LevelData.LevelModifier.None, false, PuzzleData.BoosterId.MidasTouch },
		new object[] { LevelData.LevelType.Score, LevelData.LevelModifier.None, true, PuzzleData.BoosterId.Unknown },
		new object[] { LevelData.LevelType.Score, LevelData.LevelModifier.Hero, false, null },
		new object[] { LevelData.LevelType.Score, LevelData.LevelModifier.None, false, null },
		new object[] { LevelData.LevelType.Score, LevelData.LevelModifier.Hero, false, null },
	};

	static readonly Dictionary<PuzzleData.BoosterId, GameObject> s_tutorials = new Dictionary<PuzzleData.BoosterId, GameObject>();

	public static List<LevelData> Levels()
	{
		List<LevelData> levels = new List<LevelData>();
		for (int i = 0; i < s_levels.Length; i++)
		{
			string name = "Level" + (i + 1);
			GameObject go = Engine.NewPrefab(name);
			go.tag = "LevelData";
			LevelData level = go.AddComponent<LevelData>();
			level.m_data = new TextAsset(File.ReadAllText(Path.Combine(Player.BaseDir, "Levels", name + ".json"))) { name = name };
			level.m_type = (LevelData.LevelType)s_levels[i][0];
			level.m_modifier = (LevelData.LevelModifier)s_levels[i][1];
			level.m_isGate = (bool)s_levels[i][2];
			level.m_tutorial = s_levels[i][3] != null ? Tutorial((PuzzleData.BoosterId)s_levels[i][3]) : null;
			level.m_startDialogSprite = Scene.BlankSprite;
			levels.Add(level);
		}
		return levels;
	}

	/// <summary>
	/// The tutorial for a booster (its dialog holds the button that hands the booster out), or with Unknown the
	/// diamonds tutorial (an info dialog and a cell to drop into). One prefab each, shared by the
	/// level list and PuzzleData.m_tutorialDiamondsPrefab.
	/// </summary>
	public static GameObject Tutorial(PuzzleData.BoosterId boosterId)
	{
		GameObject prefab;
		if (s_tutorials.TryGetValue(boosterId, out prefab) && prefab != null)
		{
			return prefab;
		}
		prefab = Engine.NewPrefab("Tutorial" + (boosterId == PuzzleData.BoosterId.Unknown ? "Diamonds" : boosterId.ToString()));
		Tutorial tutorial = prefab.AddComponent<Tutorial>();
		Scene.Set(tutorial, "m_inputCells", new Vector2[0]);
		Scene.Set(tutorial, "m_cellMarkPrefab", ItemPrefabs.Prefab<SpriteRenderer>("CellMark", r => r.sprite = Scene.BlankSprite).gameObject);
		Scene.Set(tutorial, "m_dimOverlayPrefab", ItemPrefabs.Prefab<LMBackgroundDimOverlay>("TutorialDim", d => d.gameObject.AddComponent<SpriteRenderer>()).gameObject);
		GameObject hudLock = Scene.Node("HudLockLayer", prefab);
		hudLock.SetActive(false);
		Scene.Set(tutorial, "m_hudLockLayer", hudLock);
		Scene.Set(tutorial, "m_boosterId", boosterId);
		RectTransform dialog = Scene.Make<RectTransform>(boosterId == PuzzleData.BoosterId.Unknown ? "InfoDialog" : "BoosterDialog", prefab.transform);
		dialog.gameObject.SetActive(false);
		if (boosterId == PuzzleData.BoosterId.Unknown)
		{
			Scene.Set(tutorial, "m_infoDialog", dialog);
			Scene.Set(tutorial, "m_inputCellColumn", 2);
			Scene.Set(tutorial, "m_inputCellRow", 0);
		}
		else
		{
			Scene.Set(tutorial, "m_boosterDialog", dialog);
			Popups.NewButton("Use" + boosterId, dialog, (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), tutorial, "OnClick" + boosterId + "Button"));
		}
		s_tutorials[boosterId] = prefab;
		return prefab;
	}
}
