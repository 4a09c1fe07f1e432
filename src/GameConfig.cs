/*
 * Holds the game's tunable settings in one ConfigData object, which starts from inspector values
 * and is replaced whenever a JSON config is loaded. Awake builds a build-version file name,
 * derives the comma-joined level order, drops IAP products not enabled in the shop, restores the
 * cached Twitter flag and subscribes to Hatch.LoggedIn. On login, LoadFromAssets asks
 * AssetDownloader for the file. Success goes through SetData and raises ServerGameConfigUpdate;
 * failure falls back to LoadLocalData and marks a retry for the next resume. The remaining members
 * are getters and lookups over whatever m_data currently holds.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using JsonFx.Json;
using System.IO;
using System.Linq;

public class GameConfig : SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>
{
	public enum ItemTypes
	{
		Hearts,
		Turns,
		Prismatic,
		GoldenHammer,
		MidasTouch,
		ExtraLife,
		FasterHeartRegen,
		Time,
	}

    public enum IapProductLabel
    {
        None,
        BestValue,
        MostPopular,
    }

    [System.Serializable]
    public class ItemProductInfo
    {
        public string itemProductId;
        public int priceHardCoins;
        public bool cancelable;
        [Space(20)]
        public ItemTypes itemType;
        public int index;  // used for position in shop
        public int count;
        public BundleItemInfo[] bundleItems;
    }

    [System.Serializable]
    public class BundleItemInfo
    {
        public ItemTypes itemType;
        public int count;
    }

    [System.Serializable]
    public class RankRewardInfo
    {
        public ItemTypes itemType;
        public int count;
    }

    [System.Serializable]
    public class IapProductInfo
    {
        public string productId;
        public int coins;
        /// <summary>
        /// Fraction from 0 to 1; the Range attribute limits it only in the inspector, not in loaded
        /// JSON.
        /// </summary>
        [Range(0f, 1f)] public float discount;
        public IapProductLabel label;
        public BundleItemInfo[] bundleItems;
        /// <summary>
        /// Products with this set to false are removed from iapProducts in both Awake and SetData,
        /// so the lookups below normally see only enabled products.
        /// </summary>
        public bool enabledInShop = true;
    }

    [System.Serializable]
    public class IntRange
    {
        public int min;
        public int max;
    }

    [System.Serializable]
    public class LevelInfo
    {
        public string levelDataName;
        public bool isGate;
    }

    [System.Serializable]
    public class WheelRewardParams
    {
        public IntRange coins;
        public float probability;
        public float firstTimeProbability;
    }

    [System.Serializable]
    public class MessageTypeParams
    {
        public string name;
        public string type;
        public int maxCount;
        public bool onePerUser;
    }

    [System.Serializable]
    public class Rank
    {
        public int stars;
        public System.Collections.Generic.List<RankRewardInfo> rewards;
        public int coins;
    }

    [Serializable]
    public class ConfigData
    {
        public string assetsTag = "default_assets_tag";
        public string configId;
        public int initialHardCoinsCount = 1000;
        public int extraTurnsCount = 3;
        public int extraTime = 20;
        public int tutorialBoostersCount = 3;
        public int timeToRefillLifeSec = 600;
        /// <summary>
        /// Unity's FormerlySerializedAs lets values saved under the old field name still load into
        /// this field.
        /// </summary>
        [FormerlySerializedAs("maxLivesCountSoft")]
        public int maxLivesCount = 3;
        public int timerOutOfTurns = 5;
        public bool outOfHeartsVideoRefill = true;
        public bool extraTurnsDialogTimer = false;
        public bool extraTurnsDialogBundle = false;
        public bool shopDialogLimitOptions = true;
        public bool shopShowDiscountPercentage = true;
        public bool offerMostPopularInNotEnoughCoins = true;
        public string twitterSearchQuery;
        public bool twitterEnabled = true;

        /// <summary>
        /// The three arrays below are read through a clamped index by the Discount… methods, so
        /// each needs at least one entry.
        /// </summary>
        [Range(0, 1)]public float[] discountLevels;
        [Range(0, 1)]public float[] discountBoosterProbabilities;
        [Range(0, 1)]public float[] discountTurnsProbabilities;

        public ItemProductInfo[] shopProducts;
        public IapProductInfo[] iapProducts;
        public WheelRewardParams[] dailyWheelRewards;
        public LevelInfo[] levelOrder;
        public int levelOrderHash;

        public MessageTypeParams[] messageTypes;

        public Rank[] ranks;
    }
		
	[Tooltip("Works only in Editor. Don't load any data")]
	[SerializeField]  bool		 m_loadLocalAssets;
	[SerializeField]  ConfigData m_data;

    /// <summary>
    /// Awake replaces this with a name that carries the build version.
    /// </summary>
    string m_fileName = "serverGameConfig.json";

    public bool OutOfHeartsVideoRefill { get { return m_data.outOfHeartsVideoRefill; } }
    public bool ExtraTurnsDialogTimer
    {
        get { return m_data.extraTurnsDialogTimer; }
        set { m_data.extraTurnsDialogTimer = value; }
    }
    public bool ExtraTurnsDialogBundle
    {
        get { return m_data.extraTurnsDialogBundle; }
        set { m_data.extraTurnsDialogBundle = value; }
    }
    public bool ShopDialogLimitOptions { get { return m_data.shopDialogLimitOptions; } }
    public bool ShopShowDiscountPercentage { get { return m_data.shopShowDiscountPercentage; } }
    public bool OfferMostPopularInNotEnoughCoins
    {
        get { return m_data.offerMostPopularInNotEnoughCoins; }
        set { m_data.offerMostPopularInNotEnoughCoins = value; }
    }


    public int   InitialHardCoinsCount    { get { return m_data.initialHardCoinsCount; } }
	public int   ExtraTurnsCount          { get { return m_data.extraTurnsCount; } }
	public int   ExtraTime                { get { return m_data.extraTime; } }
	public int   TutorialBoostersCount    { get { return m_data.tutorialBoostersCount; } }
	public int   TimeToRefillLifeSec      { get { return m_data.timeToRefillLifeSec; } }
    public int LevelOrderHash { get { return m_data.levelOrderHash; } }
    /// <summary>
    /// Comma-joined level names, recomputed in Awake and SetData.
    /// </summary>
    public string LevelOrderStrData { get; private set; }
    public LevelInfo[] LevelOrder { get { return m_data.levelOrder; } }
    public string AssetsTag { get { return m_data.assetsTag; } }
	public string ConfigId                { get { return m_data.configId; } }
    /// <summary>
    /// Adds the player's extra lives from GameProgress, so that singleton must exist whenever this
    /// is read.
    /// </summary>
    public int MaxLivesCount { get { return m_data.maxLivesCount + GameProgress.Instance.GetExtraLivesCount(); } }
    public int TimerOutOfTurns      { get { return m_data.timerOutOfTurns; } }
    public Rank[] Ranks { get { return m_data.ranks; } }
    public string TwitterSearchQuery { get { return m_data.twitterSearchQuery; } }
    /// <summary>
    /// True only when both the loaded config and the build allow Twitter.
    /// </summary>
    public bool IsTwitterEnabled { get { return m_data.twitterEnabled && BuildConfig.IsTwitterEnabled; } }

    /// <summary>
    /// Only the three boosters mapped in GetItemProductInfoByBoosterId have a price. Any other id
    /// makes that dictionary lookup throw KeyNotFoundException.
    /// </summary>
    public int BoosterPrice(PuzzleData.BoosterId boosterId)
    {
        var boosterInfo = GetItemProductInfoByBoosterId(boosterId);
        return boosterInfo.priceHardCoins;
    }

    public float DiscountValueByDiscountLevelIndex(int discountLevelIndex)
    {
        // Out-of-range indexes take the nearest end of the array. For example, with three levels
        // an index of 5 reads entry 2 and an index of -1 reads entry 0.
        discountLevelIndex = Mathf.Clamp(discountLevelIndex, 0, m_data.discountLevels.Length - 1);
        return m_data.discountLevels[discountLevelIndex];
    }

    public float DiscountTurnsProbabilityByDiscountLevelIndex(int discountLevelIndex)
    {
        discountLevelIndex = Mathf.Clamp(discountLevelIndex, 0, m_data.discountTurnsProbabilities.Length - 1);
        return m_data.discountTurnsProbabilities[discountLevelIndex];
    }

    public float DiscountBoosterProbabilityByDiscountLevelIndex(int discountLevelIndex)
    {
        discountLevelIndex = Mathf.Clamp(discountLevelIndex, 0, m_data.discountBoosterProbabilities.Length - 1);
        return m_data.discountBoosterProbabilities[discountLevelIndex];
    }


    protected override void Awake()
    {
        base.Awake();

        // For example, a BuildVersion of "1.2.3" gives "serverGameConfig_Ver1_2_3.json", so each
        // build downloads its own config.
        m_fileName = "serverGameConfig_Ver" + BuildConfig.BuildVersion.Replace('.', '_') + ".json";

        // For example, levels named "A" and "B" give "A,B".
        LevelOrderStrData = string.Join(",", m_data.levelOrder.Select(x => x.levelDataName).ToArray());

        m_data.iapProducts = m_data.iapProducts.Where(x => x.enabledInShop).ToArray();

        // A value cached by an earlier SetData wins over the inspector default. The inspector
        // value is used only when nothing has been cached yet.
        m_data.twitterEnabled = PlayerPrefs.GetInt("cache.twitterEnabled", m_data.twitterEnabled ? 1 : 0) == 0 ? false : true;

        // Logging in is what triggers the first download. OnDestroy removes this handler so the
        // event never calls into a destroyed object.
        Hatch.LoggedIn += OnIdentityLoggedIn;
    }

    protected override void OnDestroy()
    {
        Hatch.LoggedIn -= OnIdentityLoggedIn;

        base.OnDestroy();
    }

    void OnIdentityLoggedIn()
    {
        LoadFromAssets();
    }

    private void OnApplicationPause(bool pause)
    {
        // Retries only when the app comes back to the foreground after a failed download.
        if(!pause && m_reloadOnResume)
        {
            // Cleared before loading so that another failure can set it again.
            m_reloadOnResume = false;
            LoadFromAssets();
        }
    }

    void SetData(string jsonData)
    {
        // Replaces the whole settings object. Every load path, whether downloaded, local or test,
        // goes through here.
        m_data = JsonReader.Deserialize<ConfigData>(jsonData);

        // Runs the same filter and level-string steps as Awake, because deserialized data has not
        // been through them.
        m_data.iapProducts = m_data.iapProducts.Where(x => x.enabledInShop).ToArray();

        LevelOrderStrData = string.Join(",", m_data.levelOrder.Select(x => x.levelDataName).ToArray());

        // Cached so that the next Awake starts with this value before any download finishes.
        PlayerPrefs.SetInt("cache.twitterEnabled", m_data.twitterEnabled ? 1 : 0);
    }

    void LoadLocalData()
    {
        // In the Editor with m_loadLocalAssets on, this does nothing and the inspector data stays.
        if(!Application.isEditor || !m_loadLocalAssets)
        {
            // A null or empty path skips the load, and no event is raised.
            var filePath = Hatch.ServiceAssets.Get(m_fileName);
            if(!string.IsNullOrEmpty(filePath))
            {
                var jsonData = File.ReadAllText(filePath);
                if(!string.IsNullOrEmpty(jsonData))
                {
                    SetData(jsonData);
                    // Raised only after the data has actually been replaced.
                    EventManager.SendSimpleEvent(Events.ServerGameConfigUpdate);
                }
            }
        }
    }

    public void LoadTestConfig(string configName = "")
    {
        if(BuildConfig.IsTestConfigsEnabled)
        {
            // The stored index is clamped into the array, so at least one test config is needed.
            int index = Mathf.Clamp(PlayerPrefs.GetInt("TestConfigIndex", 0), 0, m_testConfigs.Length - 1);

            // A config whose name matches overrides the stored index. With no match, the stored
            // index is kept.
            if (!string.IsNullOrEmpty(configName))
            {
                for (int i = 0; i < m_testConfigs.Length; i++)
                {
                    if (m_testConfigs[i].name.Equals(configName))
                    {
                        index = i;
                        break;
                    }
                }
            }

            var testConfig = m_testConfigs[index];
            SetData(testConfig.text);

            // Stored so that a later call without a name picks the same config again.
            PlayerPrefs.SetInt("TestConfigIndex", index);

            EventManager.SendSimpleEvent(Events.ServerGameConfigUpdate);
        }
    }

    [Header("Test and Debug")]
    public TextAsset[]  m_testConfigs;

    /// <summary>
    /// Set when the download fails and read by OnApplicationPause.
    /// </summary>
    bool m_reloadOnResume;
    void LoadFromAssets()
    {
        // On success, the first returned path is read as the config JSON.
        SingletonMonoBehaviour<AssetDownloader, SingletonPolicyDontDestroy>.Instance.LoadFile(m_fileName, (bool res, string fileName, string[] filePaths)=>
            {
                if(res)
                {
                    var jsonData = File.ReadAllText(filePaths[0]);

                    SetData(jsonData);
                    EventManager.SendSimpleEvent(Events.ServerGameConfigUpdate);
                }
                else
                {
                    // assets failed to load
                    // set flag to reload on next resume
                    m_reloadOnResume = true;
                    // Meanwhile, uses an earlier downloaded copy if Hatch.ServiceAssets has one.
                    LoadLocalData();
                }
            });

        // Also requests the level data files for this build, for example the pattern
        // "LevelData.*Ver1_2_3.*". The result callback ignores the outcome.
        var verSuffixes = "Ver" + BuildConfig.BuildVersion.Replace('.', '_');
        SingletonMonoBehaviour<AssetDownloader, SingletonPolicyDontDestroy>.Instance.LoadFiles("LevelData.*" + verSuffixes+".*", (success, f, p) => {});
    }

    public static string GetConfigFilesDefaultDir()
	{
		// Resolves to a folder beside the project's data folder, with ".." collapsed by
		// GetFullPath.
		return Path.GetFullPath(Application.dataPath + "/../milenor/assets/");
	}

	/// <summary>
	/// SaveLocal, LoadLocal and LoadLocalFromFile return false without touching any file.
	/// </summary>
	public  bool SaveLocal(string fileName)
	{
		return false;
	}

	public bool LoadLocal()
	{
		return false;
	}

	public bool LoadLocalFromFile(string fileName)
	{
		return false;
	}

	public ItemProductInfo GetItemProductInfo(string itemProductId)
	{
		// Returns the first shop product with this id, or null if there is none;
		// GetItemProductInfoByItemProductId does the same.
		return m_data.shopProducts.FirstOrDefault(x => x.itemProductId == itemProductId);
	}

	public ItemProductInfo GetItemProductInfoByBoosterId(PuzzleData.BoosterId boosterId)
	{
		// The map is rebuilt on every call and covers only these three boosters.
		var boosterToItemType = new System.Collections.Generic.Dictionary<PuzzleData.BoosterId, ItemTypes>
			{
				{PuzzleData.BoosterId.Prismatic, ItemTypes.Prismatic},
				{PuzzleData.BoosterId.MidasTouch, ItemTypes.MidasTouch},
				{PuzzleData.BoosterId.GoldenHammer, ItemTypes.GoldenHammer},
			};

		var itemType = boosterToItemType[boosterId];
		// Returns the first shop product of that item type, or null.
		return m_data.shopProducts.FirstOrDefault(x => x.itemType == itemType);
	}

	public ItemProductInfo GetItemProductInfoByItemType(ItemTypes itemType)
	{
		return m_data.shopProducts.FirstOrDefault(x => x.itemType == itemType);
	}

	public ItemProductInfo GetItemProductInfoByItemProductId(string itemProductId)
	{
		return m_data.shopProducts.FirstOrDefault(x => x.itemProductId == itemProductId);
	}

	public IapProductInfo GetIapProductInfo(string iapProductInfo)
	{
		return m_data.iapProducts.FirstOrDefault(x => x.productId == iapProductInfo);
	}

    /// <summary>
    /// Gives the product's position among enabled products sorted by ascending coins, or -1 if it
    /// is not found. For example, coins 100, 500 and 250 sort to 100, 250, 500, so the 500 product
    /// gets index 2.
    /// </summary>
    public int GetIapProductInfoIndex(string iapProductInfo)
    {
        var iapProducts = new System.Collections.Generic.List<IapProductInfo>();
        foreach(var p in m_data.iapProducts)
        {
            if(p.enabledInShop)
            {
                iapProducts.Add(p);
            }
        }
        iapProducts.Sort((x, y) => x.coins.CompareTo(y.coins));

        return iapProducts.IndexOf(GetIapProductInfo(iapProductInfo));
    }

    /// <summary>
    /// Finds the enabled product with the most coins. The strict greater-than keeps the earlier one
    /// on ties, and index 0 is returned if nothing beats it. An empty array makes the final read
    /// throw.
    /// </summary>
    public IapProductInfo GetBiggestIapProductInfo()
    {
        int index = 0;
        for(int i = 0; i < m_data.iapProducts.Length; i++)
        {
            if(m_data.iapProducts[i].enabledInShop && m_data.iapProducts[i].coins > m_data.iapProducts[index].coins)
            {
                index = i;
            }
        }

        return m_data.iapProducts[index];
    }

    /// <summary>
    /// Returns the first product labelled MostPopular, or null if none has that label.
    /// </summary>
    public IapProductInfo GetMostPopularProductInfo()
    {
        foreach(var p in m_data.iapProducts)
        {
            if(p.label == IapProductLabel.MostPopular)
            {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Picks the product whose coins cover missingCoins with the least surplus. Otherwise it
    /// returns the first product, both when none is large enough and when missingCoins is zero or
    /// less. For example, with coins 100, 250 and 500 and 200 missing, it picks 250; with 600
    /// missing, it picks the first product.
    /// </summary>
    public string GetProductIdForNotEnoughCoins(int missingCoins)
    {
        string productId = m_data.iapProducts[0].productId;
        if(missingCoins > 0)
        {
            int lessCoinsDif = int.MaxValue;
            for(int i = 0; i < m_data.iapProducts.Length; i++)
            {
                // The strict less-than keeps the earlier product when two have the same surplus.
                if(m_data.iapProducts[i].coins >= missingCoins && m_data.iapProducts[i].coins - missingCoins < lessCoinsDif)
                {
                    lessCoinsDif = m_data.iapProducts[i].coins - missingCoins;
                    productId = m_data.iapProducts[i].productId;
                }
            }
        }
        return productId;
    }

    public string GetJsonData()
    {
        // Pretty-printed with "\n" line endings, whatever the platform's newline is.
        return JsonWriter.Serialize(m_data, new JsonWriterSettings() { PrettyPrint = true, NewLine = "\n" });
    }

    public void FillLevelOrder(GameManager gameManager)
    {
        // Rebuilds the order from the GameManager's levels, so every isGate becomes false.
        // LevelOrderStrData keeps its earlier value until the next Awake or SetData.
        m_data.levelOrder = gameManager.m_levels.Select(x => new LevelInfo() { levelDataName = x.Name }).ToArray();
        // The hash is taken over the same comma-joined form used for LevelOrderStrData.
        m_data.levelOrderHash = string.Join(",", m_data.levelOrder.Select(x => x.levelDataName).ToArray()).GetHashCode();
    }
}
