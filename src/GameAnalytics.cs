/*
 * Builds analytics events for game actions as string-to-string parameter dictionaries and sends
 * each through one dispatcher to two sinks: the Flurry manager, and Analytics.Log by way of a
 * StringDict copy. Shared helpers gather level context. GetLevelParams reads the object tagged
 * LevelData and the manager singletons, GetLevelEndParams adds result figures to it, and
 * GetLevelStrings falls back to "Map" and "0" when no LevelManager exists. First-time flags come
 * from GameProgress.IsFirstTime, called with keys built from a prefix plus event details. The only
 * shared state is the start time, which is captured when the load-complete event is sent.
 */
using UnityEngine;
using System.Collections.Generic;
using Ralriro;

public class GameAnalytics
{
    /// <summary>
    /// Holds Time.realtimeSinceStartup as captured by MeasureGameStarTime. It stays 0 until that
    /// method runs, and StartTime exposes it read-only.
    /// </summary>
    static float m_startTime = 0;

    /// <summary>
    /// Every member is static, so instances carry no state.
    /// </summary>
    public GameAnalytics()
    {
    }

    public static float StartTime
    {
        get
        {
            return m_startTime;
        }
    }

    /// <summary>
    /// Finds the tagged LevelData object once and reads its component for name, type and tutorial
    /// flag. With no tagged object, name and type become "Unknown" and is_tutorial is "False". The
    /// remaining values come straight from the GameManager, LevelManager, GameConfig and
    /// GameProgress singletons, so all of these must exist. level_map_number is 1-based, so
    /// CurrentLevelIndex 0 is sent as "1". level_starts_count is looked up by the resolved name,
    /// which can be "Unknown".
    /// </summary>
    static Dictionary<string,string> GetLevelParams()
    {
        GameObject levelDataObject = GameObject.FindGameObjectWithTag("LevelData");
        string levelDataName = levelDataObject != null ? levelDataObject.GetComponent<LevelData>().Name : "Unknown";
        string levelType = levelDataObject != null ? levelDataObject.GetComponent<LevelData>().m_type.ToString() : "Unknown";
        // The && short-circuit keeps GetComponent from being called on a missing object and yields
        // false in that case.
        bool isTutorial = levelDataObject != null && levelDataObject.GetComponent<LevelData>().m_tutorial != null;
        return new Dictionary<string,string>
        {
            { "level_data_name", levelDataName },
            { "level_map_number", (GameManager.Instance.CurrentLevelIndex + 1).ToString() },
            { "star_limit_bronze", LevelManager.Instance.StarLimitBronze.ToString() },
            { "max_turns_count", LevelManager.Instance.MaxTurnsCount.ToString() },
            { "config_id", GameConfig.Instance.ConfigId },
            { "sessions_count", GameProgress.Instance.GetSessionsCount().ToString() },
            { "level_starts_count", GameProgress.Instance.GetLevelStartsCount(levelDataName).ToString() },
            { "level_type", levelType },
            { "is_tutorial", isTutorial.ToString() }
        };
    }

    /// <summary>
    /// Extends the GetLevelParams dictionary using Add, which throws on an existing key. Callers
    /// that append more keys afterwards must avoid all names used here and in GetLevelParams.
    /// </summary>
    static Dictionary<string,string> GetLevelEndParams()
    {
        Dictionary<string,string> param = GetLevelParams();
        param.Add("level_score", LevelManager.Instance.Score.ToString());
        param.Add("level_stars", LevelManager.Instance.Stars.ToString());
        param.Add("total_stars", GameProgress.Instance.CountAllStars().ToString());
        param.Add("extra_turns_count", LevelManager.Instance.ExtraTurnsUsed.ToString());
        param.Add("num_of_mirrors", LevelManager.Instance.TargetMirrorsCount.ToString());
        param.Add("num_of_treasureboxes", LevelManager.Instance.TargetTreasureboxesCount.ToString());
        // LastLevelIndex is 0-based, so index 11 is reported as "12".
        param.Add("highest_map_level_number", (GameProgress.Instance.LastLevelIndex + 1).ToString());
        param.Add("level_hearts_left", Inventory.Instance.LivesCount.ToString());
        param.Add("level_turns_left", LevelManager.Instance.TurnsLeft.ToString());
        return param;
    }

    /// <summary>
    /// Stores the clock in m_startTime and reports it as loading_time. The clock is read twice, so
    /// the two values may differ slightly.
    /// </summary>
    public static void MeasureGameStarTime()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        m_startTime = Time.realtimeSinceStartup;
        param.Add("loading_time", Time.realtimeSinceStartup.ToString());
        LogEventWithParameters("app_load_complete", param);
    }

    /// <summary>
    /// Sends only the GetLevelParams fields. Unlike LevelEnd, it has no null check on
    /// LevelManager.Instance.
    /// </summary>
    public static void SendLevelStart()
    {
        Dictionary<string, string> param = GetLevelParams();
        LogEventWithParameters("level_started", param);
    }

    public static void LevelEnd(bool complete)
    {
        // Outside a level no event is sent at all.
        if (LevelManager.Instance == null) { return; }

        // Abandonment takes precedence over the complete flag. With IsLevelAbandoned set, even
        // complete == true yields "abandon"; otherwise the result is "complete" or the fail-reason
        // string.
        string levelResult = LevelManager.Instance.IsLevelAbandoned ? "abandon" : (complete ? "complete" : FailReasonDescription());
                
        Dictionary<string, string> param = GetLevelEndParams();
        // The key pairs level name with outcome, such as "lvlf.<name>_fail_time", so each outcome
        // of a level has its own first-time flag. It is read before level_outcome is added, from
        // the name resolved earlier.
        bool levelFirstTime = GameProgress.Instance.IsFirstTime("lvlf." + param["level_data_name"] + "_" + levelResult);
        param.Add("level_outcome", levelResult);
        param.Add("level_first_time", levelFirstTime.ToString());
        // "N3" gives three decimals with culture-dependent group and decimal separators; 0.5
        // becomes "0.500" under an invariant-style culture.
        param.Add("level_completeness", LevelManager.Instance.GetLevelCompleteness().ToString("N3"));
        param.Add("is_hero_challenge", GameManager.Instance.IsHeroChallengeLevel(GameManager.Instance.CurrentLevelIndex).ToString());
        param.Add("time_given", LevelManager.Instance.TimeLimit.ToString());
        param.Add("extra_time_sec", LevelManager.Instance.TotalExtraTimeGiven.ToString());

        // An abandoned level with complete == false is logged as level_failed, carrying outcome
        // "abandon".
        if (complete)
        {
            LogEventWithParameters("level_complete", param);
            int levelNumber = GameManager.Instance.CurrentLevelIndex + 1;
            // Short-circuiting means IsFirstTime("lvli.<n>") is queried only for multiples of 5.
            // It is queried before the <= 25 test, so level 30 still consults its key even though
            // it never tracks.
            if (levelNumber % 5 == 0 && GameProgress.Instance.IsFirstTime("lvli." + levelNumber) && levelNumber <= 25)
            {
                // Maps level 5 to 0, level 10 to 1, and so on up to level 25 to 4. The offset is
                // added to MapLevel5_Complete, which relies on the five milestone events being
                // consecutive enum values.
                int n = levelNumber / 5 - 1;
                AppTrack.Event appTrackEvent = AppTrack.Event.MapLevel5_Complete + n;
                Hatch.ServiceAdjust.TrackEvent(appTrackEvent);
            }
        }
        else
        {
            LogEventWithParameters("level_failed", param);
        }

        // Fires only on a completion that is first-time for this outcome, on the last level, while
        // GameProgress reports fewer than one star stored for that level name.
        if (complete && levelFirstTime && GameManager.Instance.IsLastLevel(GameManager.Instance.CurrentLevelIndex) && GameProgress.Instance.GetLevelStars(param["level_data_name"]) < 1)
        {
            LogEventWithParameters("all_content_played", param);
        }
    }

    /// <summary>
    /// Concatenates every matching reason with no separator; ClearAllMirrors plus a TimeLimit of 60
    /// gives "fail_mirrorsfail_time". A TargetItemsOnField of 0 counts, since the test is &gt;= 0.
    /// "fail_score" is returned only when none of the four conditions match.
    /// </summary>
    static string FailReasonDescription()
    {
        string reason = string.Empty;
        if (LevelManager.Instance.ClearAllMirrors) { reason += "fail_mirrors"; }
        if (LevelManager.Instance.TargetTreasureboxesCount > 0) { reason += "fail_treasureboxes"; }
        if (LevelManager.Instance.TargetItemsOnField >= 0) { reason += "fail_clear"; }
        if (LevelManager.Instance.TimeLimit > 0) { reason += "fail_time"; }
        return string.IsNullOrEmpty(reason) ? "fail_score" : reason;
    }
    
    /// <summary>
    /// Every public event passes through here. The same name and dictionary go to Flurry, then the
    /// pairs are copied one by one into a StringDict for Analytics.Log. Each call sends the
    /// dictionary as it stands at that moment.
    /// </summary>
    static void LogEventWithParameters(string eventName, Dictionary<string,string> parameters)
    {
        FlurryManager.Instance.LogEventWithParameters(eventName, parameters);

        StringDict strings = new StringDict();
        foreach (KeyValuePair<string,string> pair in parameters)
        {
            strings.Add(pair.Key, pair.Value);
        }
        Analytics.Log(eventName, strings);
    }
    
    public static void SocialNetworkConnected(string socialNetwork, string uid)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("social_network", socialNetwork);
        param.Add("user_id", uid);
        param.Add("highest_map_level_number", (GameProgress.Instance.LastLevelIndex + 1).ToString());
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        param.Add("max_hearts_allowed", GameConfig.Instance.MaxLivesCount.ToString());

        // Adjust's Signup event is tracked before the analytics event, and only when the
        // "fb.<uid>" key is first-time, so each uid signs up once.
        if (GameProgress.Instance.IsFirstTime("fb." + uid)) {
            Hatch.ServiceAdjust.TrackEvent(AppTrack.Event.Signup);
        }
        LogEventWithParameters("social_network_connected", param);
    }

    public static void SocialNetworkDisconnected(string socialNetwork, string uid)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("social_network", socialNetwork);
        param.Add("user_id", uid);
        param.Add("highest_map_level_number", (GameProgress.Instance.LastLevelIndex + 1).ToString());
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        string levelDataName, levelMapNumber;
        // Only the map number is used here; the level name from GetLevelStrings is dropped.
        GetLevelStrings(out levelDataName, out levelMapNumber);
        param.Add("level_map_number", levelMapNumber);
        LogEventWithParameters("social_network_disconnected", param);
    }

    public static void SocialNetworkRequestSent(string[] recipientUid, string requestType, bool isGiftBack, string place)
    {
        // When no social profile is logged in, both network and uid stay "unknown".
        string socialNetwork = "unknown";
        string uid = "unknown";
        Ralriro.User.SocialNetworkProfile socialProfile = Hatch.ServiceIdentity.GetUserProfile().GetLoggedInSocialNetwork();
        if (socialProfile != null) {
            socialNetwork = socialProfile.SocialNetwork.ToString();
            uid = socialProfile.Uid;
        }

        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("social_network", socialNetwork);
        param.Add("user_id", uid);
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        // This placeholder is what gets sent when there are no recipients; the loop below
        // overwrites it for each recipient.
        param.Add("recipient_user_id", "unknown");
        param.Add("request_type", requestType);
        param.Add("is_gift_back", isGiftBack.ToString());
        // place must be non-null, because ToString is called on it.
        param.Add("place", place.ToString());
        // first_time is computed once, so every per-recipient event in the loop carries the same
        // value.
        param.Add("first_time", GameProgress.Instance.IsFirstTime("fbreq." + requestType).ToString());

        string levelDataName, levelMapNumber;
        GetLevelStrings(out levelDataName, out levelMapNumber);
        param.Add("level_data_name", levelDataName);
        param.Add("level_map_number", levelMapNumber);

		// A null or empty recipient array still produces exactly one event. Three recipients
		// produce three events that differ only in recipient_user_id.
		if (recipientUid != null && recipientUid.Length > 0)
		{
	        for (int i = 0; i < recipientUid.Length; i++)
	        {
	            // The indexer replaces the existing value; Add would throw here, because the key
	            // was added above.
	            param["recipient_user_id"] = recipientUid[i];
	            LogEventWithParameters("social_network_request_sent", param);
	        }
		}
		else
		{
            LogEventWithParameters("social_network_request_sent", param);
		}
    }
    
    /// <summary>
    /// Uses the "fbaccreq." prefix, so accept flags are tracked separately from the "fbreq." send
    /// flags.
    /// </summary>
    public static void SocialNetworkRequestAccepted(string senderUid, string requestType)
    {
        string socialNetwork = "unknown";
        string uid = "unknown";
        Ralriro.User.SocialNetworkProfile socialProfile = Hatch.ServiceIdentity.GetUserProfile().GetLoggedInSocialNetwork();
        if (socialProfile != null) {
            socialNetwork = socialProfile.SocialNetwork.ToString();
            uid = socialProfile.Uid;
        }

        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("social_network", socialNetwork);
        param.Add("user_id", uid);
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        param.Add("sender_user_id", senderUid);
        param.Add("request_type", requestType);
        param.Add("first_time", GameProgress.Instance.IsFirstTime("fbaccreq." + requestType).ToString());
        param.Add("highest_map_level_number", (GameProgress.Instance.LastLevelIndex + 1).ToString());
        LogEventWithParameters("social_network_request_accepted", param);
    }

    public static void BragChallengeCompleted(GameManager.BragContract bragContract, Inventory.Rewards reward)
    {
        string socialNetwork = "unknown";
        string uid = "unknown";
        // Uses the same "unknown" fallback as the other social events when no network is logged
        // in.
        Ralriro.User.SocialNetworkProfile socialProfile = Hatch.ServiceIdentity.GetUserProfile().GetLoggedInSocialNetwork();
        if (socialProfile != null) {
            socialNetwork = socialProfile.SocialNetwork.ToString();
            uid = socialProfile.Uid;
        }

        Dictionary<string,string> param = new Dictionary<string,string>();
        param.Add("social_network", socialNetwork);
        param.Add("user_id", uid);
        string levelDataName, levelMapNumber;
        GetLevelStrings(out levelDataName, out levelMapNumber);
        param.Add("level_data_name", levelDataName);
        param.Add("level_map_number", levelMapNumber);
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        param.Add("recipient_user_id", bragContract.opponentId);
        // The key has no per-challenge part, so only the first brag completion overall reports
        // True.
        param.Add("first_time", GameProgress.Instance.IsFirstTime("bragChallengeComplete").ToString());
        param.Add("coins_given", reward.coins.ToString());
        param.Add("hearts_given", reward.stars.ToString());
        LogEventWithParameters("brag_challenge_completed", param);
    }

    /// <summary>
    /// Appends five balance keys read at call time. The dictionary passed in must not already
    /// contain any of them.
    /// </summary>
    static void AddInventoryBalanceData(Dictionary<string, string> param)
    {
        param.Add("inventory_prismatic", Inventory.Instance.GetBoostersCount(PuzzleData.BoosterId.Prismatic).ToString());
        param.Add("inventory_midastouch", Inventory.Instance.GetBoostersCount(PuzzleData.BoosterId.MidasTouch).ToString());
        param.Add("inventory_goldenhammer", Inventory.Instance.GetBoostersCount(PuzzleData.BoosterId.GoldenHammer).ToString());
        param.Add("inventory_heart", Inventory.Instance.LivesCount.ToString());
        param.Add("inventory_coins", Inventory.Instance.HardCoinsCount.ToString());

    }

    public static void InventoryGain(string itemType, string itemProductId, int discountLevelIndex, int count, int coinsSpent, string gainType)
    {
        Dictionary<string,string> param = new Dictionary<string,string>();
        param.Add("item_type", itemType);
        param.Add("item_product_id", itemProductId);
        param.Add("item_count", count.ToString());
        param.Add("coins_spent", coinsSpent.ToString());
        // The value sent under discount_level_index is GameConfig's discount value for the index,
        // not the index itself.
        param.Add("discount_level_index", GameConfig.Instance.DiscountValueByDiscountLevelIndex(discountLevelIndex).ToString());
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        param.Add("gain_type", gainType);
        // The key joins gain type and item type, such as "invg.<gain>_<item>", so each combination
        // has its own first-time flag.
        param.Add("inventory_first_time", GameProgress.Instance.IsFirstTime("invg." + gainType + "_" + itemType).ToString());
        AddInventoryBalanceData(param);
        
        string levelDataName, levelMapNumber;
        GetLevelStrings(out levelDataName, out levelMapNumber);
        param.Add("level_data_name", levelDataName);
        param.Add("level_map_number", levelMapNumber);

        LogEventWithParameters("inventory_gain", param);
    }

    public static void InventoryUse(string itemType, int count, string useType)
    {
        Dictionary<string,string> param = new Dictionary<string,string>();
        param.Add("item_type", itemType);
        param.Add("item_count", count.ToString());
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        // This is the time since application start, not an interval measured from m_startTime.
        param.Add("duration", Time.realtimeSinceStartup.ToString());
        param.Add("use_type", useType);
        param.Add("inventory_first_time", GameProgress.Instance.IsFirstTime("invu." + useType + "_" + itemType).ToString());
        AddInventoryBalanceData(param);
        // This repeats the GetLevelStrings logic inline so that turns left can also be read inside
        // a level; on the map all three fields use the "Map", "0", "0" defaults.
        if (LevelManager.Instance != null)
        {
            GameObject levelDataObject = GameObject.FindGameObjectWithTag("LevelData");
            string levelDataName = levelDataObject != null ? levelDataObject.GetComponent<LevelData>().Name : "Unknown";
            param.Add("level_data_name", levelDataName);
            param.Add("level_map_number", (GameManager.Instance.CurrentLevelIndex + 1).ToString());
            param.Add("level_turns_left", LevelManager.Instance.TurnsLeft.ToString());
        }
        else
        {
            param.Add("level_data_name", "Map");
            param.Add("level_map_number", "0");
            param.Add("level_turns_left", "0");
        }
        LogEventWithParameters("inventory_use", param);
    }

    public static void IapEvent(string productId, string receiptId, string status, int coinsCount)
    {
        bool iapFirstTime = false;
        // The check is a case-sensitive ordinal match on "ok". Any other status reports False and
        // never queries the "iap" key.
        if ("ok".Equals(status))
        {
            iapFirstTime = GameProgress.Instance.IsFirstTime("iap");
        }

        Dictionary<string,string> param = new Dictionary<string,string>();
        param.Add("product_id", productId);
        param.Add("receipt_id", receiptId);
        param.Add("coins_count", coinsCount.ToString());
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        param.Add("status", status);
        param.Add("iap_first_time", iapFirstTime.ToString());
        param.Add("inventory_coins", Inventory.Instance.HardCoinsCount.ToString());

        string levelDataName, levelMapNumber;
        GetLevelStrings(out levelDataName, out levelMapNumber);
        param.Add("level_data_name", levelDataName);
        param.Add("level_map_number", levelMapNumber);

        LogEventWithParameters("iap", param);
    }

    public static void GateUnlock(string itemProductId, int coinsSpent, int levelIndex)
    {
        Dictionary<string,string> param = new Dictionary<string,string>();
        param.Add("item_product_id", itemProductId);
        param.Add("coins_spent", coinsSpent.ToString());
        // The level comes from the argument, not the current level, and is shifted to 1-based.
        param.Add("level_map_number", (levelIndex + 1).ToString());
        // A gate is counted as opened by stars exactly when no coins were spent.
        param.Add("unlocked_by_stars", (coinsSpent == 0).ToString());
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        param.Add("total_stars", GameProgress.Instance.CountAllStars().ToString());
        
        LogEventWithParameters("gate_unlocked", param);
    }

    public static void DailyRewardClaimed(string spinType, int coinsCount)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("spin_type", spinType);
        param.Add("coins_count", coinsCount.ToString());
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        // This reports the coin balance as read at call time.
        param.Add("inventory_coins", Inventory.Instance.HardCoinsCount.ToString());
        
        LogEventWithParameters("daily_reward_claimed", param);
    }
    
    public static void SettingsChanged(string settingsName, string value)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        // The setting name becomes a key itself. A name equal to sessions_count, level_data_name
        // or level_map_number would make a later Add throw.
        param.Add(settingsName, value);
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        string levelDataName, levelMapNumber;
        GetLevelStrings(out levelDataName, out levelMapNumber);
        param.Add("level_data_name", levelDataName);
        param.Add("level_map_number", levelMapNumber);
        LogEventWithParameters("settings_changed", param);
    }

    public static void DiscountOffered(string itemProductId, int discountLevelIndex)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("item_product_id", itemProductId);
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        // Like InventoryGain, this reports the discount value looked up from the index.
        param.Add("discount_level_index", GameConfig.Instance.DiscountValueByDiscountLevelIndex(discountLevelIndex).ToString());

        string levelDataName, levelMapNumber;
        GetLevelStrings(out levelDataName, out levelMapNumber);
        param.Add("level_data_name", levelDataName);
        param.Add("level_map_number", levelMapNumber);

        LogEventWithParameters("discount_offered", param);
    }

    /// <summary>
    /// Whether LevelManager.Instance exists decides between level and map. Inside a level with no
    /// tagged LevelData, the name is "Unknown" but the map number still comes from
    /// CurrentLevelIndex.
    /// </summary>
    static void GetLevelStrings(out string levelDataName, out string levelMapNumber)
    {
        if (LevelManager.Instance != null)
        {
            GameObject levelDataObject = GameObject.FindGameObjectWithTag("LevelData");
            levelDataName = levelDataObject != null ? levelDataObject.GetComponent<LevelData>().Name : "Unknown";
            levelMapNumber = (GameManager.Instance.CurrentLevelIndex + 1).ToString();
        }
        else
        {
            levelDataName = "Map";
            levelMapNumber = "0";
        }
    }

    /// <summary>
    /// Sends the rating result with the current level context and session count.
    /// </summary>
    public static void AppraterResult(string result)
    {
        string levelDataName, levelMapNumber;
        GetLevelStrings(out levelDataName, out levelMapNumber);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("level_data_name", levelDataName);
        param.Add("level_map_number", levelMapNumber);
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());

        param.Add("rate_app_result", result);
        LogEventWithParameters("rate_app_result", param);
    }

    /// <summary>
    /// Reports progress at the moment the placeholder for further content was pressed.
    /// </summary>
    public static void ComingSoonPressed()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("highest_map_level_number", (GameProgress.Instance.LastLevelIndex + 1).ToString());
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        param.Add("total_stars", GameProgress.Instance.CountAllStars().ToString());
        LogEventWithParameters("coming_soon_pressed", param);
    }

    /// <summary>
    /// rankIndex is 0-based and is reported as 1-based. Each reward maps by item type to its own
    /// key with its count, and unlisted types are skipped. Two rewards of the same type would Add
    /// one key twice and throw.
    /// </summary>
    public static void StarTrackRankAchieved(GameConfig.Rank rank, int rankIndex)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        string levelDataName, levelMapNumber;
        GetLevelStrings(out levelDataName, out levelMapNumber);
        param.Add("level_data_name", levelDataName);
        param.Add("level_map_number", levelMapNumber);
        param.Add("highest_map_level_number", (GameProgress.Instance.LastLevelIndex + 1).ToString());
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        param.Add("rank", (rankIndex + 1).ToString());
        param.Add("total_stars", GameProgress.Instance.CountAllStars().ToString());

        for (int i = 0; i < rank.rewards.Count; i++)
        {
            switch (rank.rewards[i].itemType)
            {
                case GameConfig.ItemTypes.GoldenHammer:
                    param.Add("goldenHammer_given", rank.rewards[i].count.ToString());
                    break;
                case GameConfig.ItemTypes.MidasTouch:
                    param.Add("midasTouch_given", rank.rewards[i].count.ToString());
                    break;
                case GameConfig.ItemTypes.Prismatic:
                    param.Add("prismatic_given", rank.rewards[i].count.ToString());
                    break;
                case GameConfig.ItemTypes.ExtraLife:
                    // For ExtraLife, the reward count is not used; the current MaxLivesCount from
                    // GameConfig is recorded instead.
                    param.Add("max_hearts_allowed", GameConfig.Instance.MaxLivesCount.ToString());
                    break;
                default:
                    break;
            }
        }
        // Coins and stars are added only when positive, so a rank without them omits these keys
        // entirely.
        if (rank.coins > 0)
        {
            param.Add("coins_given", rank.coins.ToString());
        }
        if (rank.stars > 0)
        {
            param.Add("stars_given", rank.stars.ToString());
        }
        LogEventWithParameters("star_track_progressed", param);        
    }

    /// <summary>
    /// code_type is read from the GiftCodeHandler singleton as it stands at call time.
    /// </summary>
    public static void GiftCodeRedeemed()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("highest_map_level_number", (GameProgress.Instance.LastLevelIndex + 1).ToString());
        param.Add("code_type", GiftCodeHandler.Instance.CodeType.ToString());
        param.Add("sessions_count", GameProgress.Instance.GetSessionsCount().ToString());
        LogEventWithParameters("gift_code_redeemed", param);
    }
}
