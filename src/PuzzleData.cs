using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The puzzle's art and prefabs: item, cell, link and effect prefabs and the sprite, colour and
/// mesh tables indexed by colour or symbol. Set up in the first scene and kept across scene loads,
/// so the map reaches it as well as the level.
/// </summary>
public class PuzzleData : MonoBehaviour
{
	/// <summary>Prefab-serialized: Unknown is no booster.</summary>
	public enum BoosterId
	{
		Unknown,
		Prismatic,
		MidasTouch,
		GoldenHammer,
	}

	/// <summary>Only named by an alias (MirrorChallenge); nothing reads its values.</summary>
	public enum LevelState
	{
	}

	[Serializable]
	public class BoosterItemPrefab
	{
		public BoosterId m_boosterId;
		public GameObject m_prefab;
	}

	public static PuzzleData Instance { get; private set; }

	/// <summary>Every item prefab a level or queue can name, keyed by its BaseItem.GetDataKey().</summary>
	[Header("Items"), SerializeField]
	GameObject[] m_itemPrefabs;
	[SerializeField]
	BoosterItemPrefab[] m_boosterItemPrefabs;
	[SerializeField]
	GameObject m_gridCellPrefab;
	public GameObject m_simpleItemPrefab;
	public GameObject m_prizmaticItemPrefab;
	public GameObject m_stoneItemPrefab;
	public GameObject m_goldenNailItemPrefab;
	public GameObject m_diamondsItemPrefab;
	public GameObject m_timeBonusItemPrefab;
	public GameObject m_tutorialDiamondsPrefab;

	[Header("By colour")]
	public Sprite[] sphereBackground;
	public Sprite[] strokeBack;
	public Sprite[] outlineMasks;
	public Sprite[] backgroundLinked;
	public Sprite[] colorLinks;
	public Sprite[] colorDiagonalLinks;
	public Sprite[] colorJointLinks;
	public Color[] electricityColors;
	public Sprite[] treasureboxColors;
	public Sprite[] treasureboxLidColors;
	public Sprite[] treasureboxLocks;
	/// <summary>Index colour + 1: slot 0 is the colourless mirror, the last the universal one.</summary>
	public Sprite[] mirrorColors;
	public Sprite[] mirrorFragmentsColors;
	public Color[] mirrorFlipCurtainColors;
	public Mesh[] m_reflectionColorMeshes;
	public Material[] m_reflectionColorMaterials;
	public List<Mesh> m_shineObjects;

	[Header("By symbol")]
	public Sprite[] symbols;
	public Sprite[] freeSymbols;
	public Sprite[] activeSymbols;
	public Sprite[] symbolMasks;
	public Sprite[] strokeSymbol;
	/// <summary>Symbol indices from SymbolsCount on, offset by SymbolsCount.</summary>
	public Sprite[] activeSpecialSymbols;
	public Mesh[] m_reflectionSymbolMeshes;
	public Material[] m_reflectionSymbolMaterials;

	[Header("Links and effects")]
	public GameObject directLinkPrefab;
	/// <summary>Needs a child "Link" with a SpriteRenderer.</summary>
	public GameObject diagonalLinkPrefab;
	public GameObject symbolLinkDiagonalBackPrefab;
	public GameObject symbolLinkDiagonalPrefab;
	public GameObject symbolLinkHorizontalPrefab;
	public GameObject symbolLinkVerticalPrefab;
	public GameObject hitTheRoofItemDecoPrefab;
	public GameObject animPuffMask;
	public GameObject chainScore;
	public GameObject psMirrorBreak;
	public GameObject psMirrorFragmentBurnedItem;
	public GameObject psSmallExplosion;
	public GameObject psTimeBonus;

	/// <summary>Prismatic, GoldenHammer, MidasTouch.</summary>
	[Header("UI")]
	public Sprite[] boosterIcons;
	public Sprite m_challengeScoreIcon;
	public Sprite m_challengeMirrorIcon;
	public Sprite m_challengeTreasureboxIcon;
	public Sprite[] m_rankRewardImages;
	public GameObject[] m_flyingRewards;
	public Color[] m_rankColors;

	[Header("Backgrounds, one per episode")]
	[SerializeField]
	Texture2D[] m_backgrounds;
	[SerializeField]
	Texture2D[] m_blurredBackgrounds;

	Dictionary<string, GameObject> m_itemPrefabsByKey;

	/// <summary>One colour per sphere background; an index equal to it means "universal".</summary>
	public int ColorsCount
	{
		get { return sphereBackground.Length; }
	}

	public int SymbolsCount
	{
		get { return symbols.Length; }
	}

	void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>The table is built on first use, once the scene has set the prefabs.</summary>
	public GameObject GetItemPrefab(string dataKey)
	{
		if (m_itemPrefabsByKey == null)
		{
			m_itemPrefabsByKey = new Dictionary<string, GameObject>();
			foreach (GameObject prefab in m_itemPrefabs)
			{
				m_itemPrefabsByKey[prefab.GetComponent<BaseItem>().GetDataKey()] = prefab;
			}
		}
		return m_itemPrefabsByKey[dataKey];
	}

	public GameObject GetItemPrefab(BoosterId boosterId)
	{
		return Array.Find(m_boosterItemPrefabs, x => x.m_boosterId == boosterId).m_prefab;
	}

	public GameObject GetGridCellPrefab()
	{
		return m_gridCellPrefab;
	}

	public Texture2D GetBackgroundTexture(int episodeIndex, bool blurred)
	{
		return (blurred ? m_blurredBackgrounds : m_backgrounds)[episodeIndex];
	}

	public Texture2D GetCurrentBackgroundTexture(bool blurred)
	{
		return GetBackgroundTexture(GameManager.Instance.GetCurrentEpisodeIndex(), blurred);
	}

	/// <summary>
	/// Each item kind lands with its own Fabric event; plain items share the common one. The item
	/// may have been burned before its sound is due, then nothing plays.
	/// </summary>
	public static void ResolveAndPlayDropSound(BaseItem item)
	{
		if (item == null)
		{
			return;
		}
		string eventName;
		if (item is PrismaticItem)
		{
			eventName = "Play/Game/Item/Prismatic/Drop";
		}
		else if (item is DiamondsItem)
		{
			eventName = "Play/Game/Diamond/Drop";
		}
		else if (item is TreasureboxItem)
		{
			eventName = "Play/Game/Item/TreasureBox/Drop";
		}
		else if (item is MirrorItem)
		{
			eventName = "Play/Game/Mirror/Drop";
		}
		else
		{
			eventName = "Play/Game/Item/Drop";
		}
		Fabric.EventManager.Instance.PostEvent(eventName, Fabric.EventAction.PlaySound, item.gameObject);
	}
}
