/*
 * Runs level progression for a puzzle game as a singleton. It keeps the ordered list of level
 * assets and starts a level by instantiating that level's data and loading the level scene. When a
 * level is completed or failed, it updates saved progress, map events, the leaderboard and server
 * state. When the server game config reports a different order, the list is re-sorted and the
 * cached tutorial-level lookups are reset. Level parameters are parsed lazily and cached by level
 * name, while retry discounts and audio switches are kept in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using System.Linq;

public class GameManager : SingletonMonoBehaviour<GameManager>
{
    /// <summary>
    /// StartLevel and GoToMap pass these scene names to LoadSceneAsync; StartLevel skips the load
    /// when the level scene is already active.
    /// </summary>
    public readonly string MAP_SCENE_NAME = "MapMeadow";
    public readonly string LEVEL_SCENE_NAME = "GameLevel";

    [SerializeField]
    private int m_lastPlayedLevelIndex;

    /// <summary>
    /// The list order is the level order: every index used by this class refers to a position in
    /// this list, and OnGameConfigUpdate can re-sort it at runtime.
    /// </summary>
    [SerializeField, HideInInspector]
    public List<LevelData> m_levels;
    int m_currLevelIndex;

    /// <summary>
    /// Starts at -1 to mean "not yet looked up"; OnGameConfigUpdate resets it to -1 after
    /// reordering.
    /// </summary>
    int m_diamondsTutorialLevelIndex = -1;
    bool m_isNewHighscore;
    bool m_isHeroChallengeCompleted;
    List<MapEvent> m_mapEvents = new List<MapEvent>();
    /// <summary>
    /// Null means not yet built; it is built on first lookup and set back to null after a reorder
    /// so the next lookup rebuilds it.
    /// </summary>
    private Dictionary<PuzzleData.BoosterId, int> m_boosterTutorialLevelIndices; 
    /// <summary>
    /// Together with the string below, this describes the level order currently in use, so that a
    /// server config can be compared cheaply by hash first.
    /// </summary>
    private int m_curLevelOrderHash;
    private string m_curLevelOrderStrData;
    /// <summary>
    /// Starts true and becomes false on the first GoToMap call; no shown code sets it back to true.
    /// </summary>
    bool m_isMapFocusingAtLastLevel = true;
    /// <summary>
    /// Keyed by level name rather than index, so cached entries stay valid when the list is
    /// reordered.
    /// </summary>
    Dictionary<string, LevelManager.LevelParams> m_levelParamsCache;
    /// <summary>
    /// The name of the last failed level; both discount counters below apply only while the current
    /// level matches this name.
    /// </summary>
    private readonly string KeyLastLevelFailed = "LastLevelFailed";
    private readonly string KeyBoosterDiscountLevel = "BoosterDiscountLevel";
    private readonly string KeyTurnsDiscountLevel = "TurnsDiscountLevel";
    /// <summary>
    /// Holds a JSON object that maps level names to brag message ids whose server submission
    /// failed.
    /// </summary>
    public readonly string KeyBragsPending = "BragsPending";
    #region Properties

    public int CurrentLevelIndex { get { return m_currLevelIndex; } }
    public string CurrentLevelDataName { get { return GetLevelDataNameByLevelIndex(m_currLevelIndex); } }
    public bool IsNewHighscore { get { return m_isNewHighscore; } set { m_isNewHighscore = value; } }
    public bool IsHeroChallengeJustCompleted { get { return m_isHeroChallengeCompleted; } set { m_isHeroChallengeCompleted = value; } }
    public int LevelsCount { get { return m_levels.Count; } }
    public int LastPlayedLevelIndex { get { return m_lastPlayedLevelIndex; } }
    public List<MapEvent> MapEvents { get { return m_mapEvents; } }
    public BragContract CurrentBrag { get { return m_currentBrag; } set { m_currentBrag = value; } }
    public bool IsMapFocusingAtLastLevel { get { return m_isMapFocusingAtLastLevel; } }
    public float LevelLoadingTime { get; private set; }
    BragContract m_currentBrag;

    #endregion

    #region Callbacks
    /// <summary>
    /// Calls action after specified delay.
    /// </summary>
    public void DelayedCall(float delay, System.Action action)
    {
        // The coroutine runs on this object, so the action is lost if the object is destroyed
        // before the delay ends.
        StartCoroutine(CoDelayedCall(delay, action));
    }

    /// <summary>
    /// Calls action after specified delay.
    /// </summary>
    IEnumerator CoDelayedCall(float delay, System.Action action)
    {
        // WaitForSeconds uses scaled time, so a zero Time.timeScale postpones the action;
        // DelayedLeanTweenCall is the variant that runs in real time.
        yield return new WaitForSeconds(delay);
        if (action != null)
            action();
    }

    /// <summary>
    /// Calls action after specified delay.
    /// </summary>
    public void DelayedLeanTweenCall(float delay, System.Action action)
    {
        // With estimated time, LeanTween counts the delay independently of Time.timeScale, so the
        // call still fires while the game is paused.
        LeanTween.delayedCall(delay, action).setUseEstimatedTime(true);
    }

    #endregion

    /// <summary>
    /// Returns true whether level of the specified index has tutorial.
    /// </summary>
    public bool IsLevelHasTutorial(int levelIndex)
    {
        return m_levels[levelIndex].m_tutorial != null;
    }

    /// <summary>
    /// Returns true whether level of the specified index has hero challenge.
    /// </summary>
    public bool IsHeroChallengeLevel(int levelIndex)
    {
        return m_levels[levelIndex].m_modifier == LevelData.LevelModifier.Hero;
    }

    /// <summary>
    /// Returns true if specified booster id is allowed to use.
    /// </summary>
    public bool IsBoosterAllowed(PuzzleData.BoosterId boosterId)
    {
        // A booster unlocks once the furthest unlocked level reaches the level whose tutorial
        // teaches it.
        int lastLevel = GameProgress.Instance.LastLevelIndex;
        return lastLevel >= GetBoosterTutorialLevelIndex(boosterId);
    }

    /// <summary>
    /// Returns true if diamonds are allowed to use.
    /// </summary>
    public bool IsDiamondsAllowed()
    {
        // If no level uses the diamonds tutorial, the index is -1, so this returns true for any
        // unlocked progress.
        int lastLevel = GameProgress.Instance.LastLevelIndex;
        return lastLevel >= GetDiamondsTutorialLevelIndex();
    }

    int GetDiamondsTutorialLevelIndex()
    {
        // FindIndex returns -1 when no level matches, which leaves the cache below zero; the
        // search then repeats on every call.
        if (m_diamondsTutorialLevelIndex < 0)
            m_diamondsTutorialLevelIndex = m_levels.FindIndex(x => x.m_tutorial != null && x.m_tutorial == PuzzleData.Instance.m_tutorialDiamondsPrefab);
        return m_diamondsTutorialLevelIndex;
    }

    public int GetBoosterTutorialLevelIndex(PuzzleData.BoosterId boosterId)
    {
        // The dictionary is rebuilt lazily. A booster that no level teaches has no key, and the
        // indexer then throws KeyNotFoundException.
        if (m_boosterTutorialLevelIndices == null)
            UpdateBoosterTutorialLevelIndeices();

        return m_boosterTutorialLevelIndices[boosterId];
    }

    /// <summary>
    /// Maps each booster to the index of the level whose tutorial prefab carries a Tutorial
    /// component for it. Dictionary.Add throws if two levels teach the same booster.
    /// </summary>
    void UpdateBoosterTutorialLevelIndeices()
    {
        if (m_boosterTutorialLevelIndices == null)
            m_boosterTutorialLevelIndices = new Dictionary<PuzzleData.BoosterId, int>();
        else
            m_boosterTutorialLevelIndices.Clear();
        for (int i = 0; i < m_levels.Count; i++)
        {
            // Unity's implicit bool check skips levels with no tutorial object as well as
            // destroyed ones.
            if (m_levels[i].m_tutorial)
            {
                Tutorial t = m_levels[i].m_tutorial.GetComponent<Tutorial>();
                if (t && t.BoosterId != PuzzleData.BoosterId.Unknown)
                    m_boosterTutorialLevelIndices.Add(t.BoosterId, i);
            }
        }
    }

    #region SOUNDS

    public bool IsMusicOn()
    {
        return m_musicState;
    }

    public bool IsSfxOn()
    {
        return m_sfxState;
    }

    /// <summary>
    /// Returns true only when music was on and has now been muted, so a caller can restore it later
    /// with UnmuteMusic.
    /// </summary>
    public bool MuteMusic()
    {
        if (m_musicState)
        {
            ToggleMusic();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same contract as MuteMusic: true only if sound effects were actually switched off by this
    /// call.
    /// </summary>
    public bool MuteSfx()
    {
        if (m_sfxState)
        {
            ToggleSfx();
            return true;
        }
        return false;
    }

    public void UnmuteMusic()
    {
        if (!m_musicState)
            ToggleMusic();
    }

    public void UnmuteSfx()
    {
        if (!m_sfxState)
            ToggleSfx();
    }

    /// <summary>
    /// Applies the stored flags to the two Fabric components found by name; both components must
    /// exist in the Fabric setup, or the Mute assignments fail.
    /// </summary>
    void UpdateAudio()
    {
        var ffMusic = Fabric.FabricManager.Instance.
            GetComponentByName("FabricAudio_Music");
        var ffSfx = Fabric.FabricManager.Instance.
            GetComponentByName("FabricAudio_Sfx");

        ffMusic.Mute = !m_musicState;
        ffSfx.Mute = !m_sfxState;
    }

    /// <summary>
    /// Each toggle persists the new state as 1 or 0 before applying it, so the setting survives
    /// restarts.
    /// </summary>
    public void ToggleMusic()
    {
        m_musicState = !m_musicState;
        PlayerPrefs.SetInt("KeyMusic", m_musicState ? 1 : 0);
        UpdateAudio();
    }

    public void ToggleSfx()
    {
        m_sfxState = !m_sfxState;
        PlayerPrefs.SetInt("KeySfx", m_sfxState ? 1 : 0);
        UpdateAudio();
    }
    #endregion

    /// <summary>
    /// For example, with 120 levels only index 119 returns true.
    /// </summary>
    public bool IsLastLevel(int levelIndex)
    {
        return levelIndex == m_levels.Count - 1;
    }

    /// <summary>
    /// Both flags are loaded in Awake; the default of 1 means audio is on for a first launch.
    /// </summary>
    bool m_musicState;
    bool m_sfxState;

    protected override void Awake()
    {
        base.Awake();
        Application.targetFrameRate = 60;
        // cache parsed data to make operations faster
        m_curLevelOrderStrData = string.Join(",", m_levels.Select(x=>x.Name).ToArray());
        m_curLevelOrderHash = m_curLevelOrderStrData.GetHashCode();
        m_lastPlayedLevelIndex = GameProgress.Instance.GetLastPlayedLevel();

        // The flags must be read before UpdateAudio at the end of Awake, because otherwise both
        // channels would be applied as muted from their default false values.
        m_musicState = PlayerPrefs.GetInt("KeyMusic", 1) == 1;
        m_sfxState = PlayerPrefs.GetInt("KeySfx", 1) == 1;

        // Paired with the Disconnect in OnDestroy so that no callback reaches a destroyed manager.
        EventManager.Connect(Events.ServerGameConfigUpdate, OnGameConfigUpdate);

        UpdateAudio();
    }

    void Start()
    {
        Fabric.EventManager.Instance.PostEvent("Play/Map/FirstLoaded");
    }

    protected override void OnDestroy()
    {
        EventManager.Disconnect(Events.ServerGameConfigUpdate, OnGameConfigUpdate);
        base.OnDestroy();
    }


    void OnGameConfigUpdate()
    {
        // A different hash always means a different order. An equal hash is also checked against
        // the full string, so two different orders that share a hash still trigger a reorder.
        if (GameConfig.Instance.LevelOrderHash != m_curLevelOrderHash ||
            GameConfig.Instance.LevelOrderHash == m_curLevelOrderHash && !m_curLevelOrderStrData.Equals(GameConfig.Instance.LevelOrderStrData))
        {
            // updating order of maps

            // prepare name-index list
            Dictionary<string, int> nameToIndex = new Dictionary<string, int>();
            // Maps each level name to its position in the server order. A name that appears twice
            // in the config makes Add throw.
            GameConfig.Instance.LevelOrder.ForEachIndex((i,x) => { nameToIndex.Add(x.levelDataName, i); });

            // check whether our level list contains all necessary 
            bool isValid = true;
            // Every local level must appear in the server order, or the sort comparer would fail
            // to find a key. Server entries with no local level are ignored.
            for (int i = 0; i < m_levels.Count; i++ )
            {
                if (!nameToIndex.ContainsKey(m_levels[i].Name))
                {
                    isValid = false;
                    break;
                }
            }

            // When the check fails, the current order, hash and caches are all left untouched.
            if (isValid)
            {
                m_levels.Sort((LevelData l, LevelData r) => { return nameToIndex[l.Name].CompareTo(nameToIndex[r.Name]); });
                m_curLevelOrderHash = GameConfig.Instance.LevelOrderHash;
                m_curLevelOrderStrData = GameConfig.Instance.LevelOrderStrData;
                // Both tutorial caches hold positions in the old order, so they are invalidated
                // here and rebuilt on next use.
                m_diamondsTutorialLevelIndex = -1;
                m_boosterTutorialLevelIndices = null;
            }
        }
    }

    public void ClearMapEvents()
    {
        m_mapEvents.Clear();
    }

    /// <summary>
    /// Reads the previous best score and stars before they are overwritten at the end, because the
    /// highscore, hero, map-event and server decisions all compare against the earlier values.
    /// </summary>
    public void HandleLevelComplete(int score, int stars)
    {
        GameAnalytics.LevelEnd(true);

        int prevBestScore = GameProgress.Instance.GetLevelScore(GameManager.Instance.GetLevelDataNameByLevelIndex(CurrentLevelIndex));
        m_isNewHighscore = score > prevBestScore;
        var levelParams = GameManager.Instance.GetLevelParams(CurrentLevelIndex);
        // Both comparisons are strict. For example, with a hero limit of 5000, a previous best of
        // 4000 and a score of 6000 counts as completed, but a score of exactly 5000 does not.
        m_isHeroChallengeCompleted = prevBestScore < levelParams.m_starLimitHero && score > levelParams.m_starLimitHero;
        
        ClearMapEvents();

        if (m_currLevelIndex >= 0)
        {
            // For example, finishing level 4 while LastLevelIndex is 4 unlocks level 5. Replaying
            // an earlier level changes nothing here.
            bool isNextLevelNewlyActivated = m_currLevelIndex + 1 > GameProgress.Instance.LastLevelIndex;
            if (isNextLevelNewlyActivated)
            {
                // The clamp keeps the final level's index in range. For the final level, no
                // activation event is added, because there is no next level to show.
                int newLastLevelIndex = Mathf.Clamp(m_currLevelIndex + 1, 0, m_levels.Count-1);
                GameProgress.Instance.SetLastLevelIndex(newLastLevelIndex);
                LeaderboardManager.Instance.SubmitScore(LeaderboardManager.MAP_LEADERBOARD_NAME, newLastLevelIndex);

                if (m_currLevelIndex < m_levels.Count -1)
                    m_mapEvents.Add(new MapEventLevelActivated() { m_levelIndex = newLastLevelIndex });
            }
        }

        string currLevelDataName = GetLevelDataNameByLevelIndex(m_currLevelIndex);   
        int prevStars = GameProgress.Instance.GetLevelStars(currLevelDataName);
        // A map event is raised only when the star count improves; it carries the old count so the
        // map can show the change.
        if (prevStars < stars)
            m_mapEvents.Add(new MapEventLevelCompleted(){ m_levelIndex = m_currLevelIndex, m_previousStars = prevStars });

        // The server receives the result only for a new best score or a first score; any other
        // result just refreshes the player status.
        if (prevBestScore == 0 || prevBestScore < score)
        {
            LeaderboardManager.Instance.AddMyScoresToLeaderboard(currLevelDataName, score);

            var levelProgressData = new System.Collections.Generic.Dictionary<string, RequestStatusLevel.LevelProgressUpdate>() {
                { currLevelDataName, new RequestStatusLevel.LevelProgressUpdate()
                    { 
                        score = score,
                        stars = stars,
                        bragMessageId = m_currentBrag == null ? "0" : m_currentBrag.messageId.ToString()}}};
            GameClient.Instance.SubmitLevelProgress(
                GameProgress.Instance.LastLevelIndex,
                string.Empty, 
                levelProgressData,
                (GameRequestError err, srv.PlayerStatusResponse r) => 
                {
                    // If the submission fails while a brag is active, its message id is stored
                    // under the level name in the pending-brag JSON, replacing any earlier entry
                    // for that level.
                    if (err != GameRequestError.ResponseOk && m_currentBrag != null)
                    {
                        var pending = JsonReader.Deserialize<Dictionary<string, string>>(PlayerPrefs.GetString(GameManager.Instance.KeyBragsPending, "{}"));
                        pending[m_currentBrag.level] = m_currentBrag.messageId.ToString();
                        PlayerPrefs.SetString(GameManager.Instance.KeyBragsPending, JsonWriter.Serialize(pending));
                        PlayerPrefs.Save();
                    }
                });
        }
        else
        {
            GameClient.Instance.PlayerStatus();
        }
        // These are written after the server call is queued, and they do not depend on its
        // outcome.
        GameProgress.Instance.SetLevelScore(currLevelDataName, score);
        GameProgress.Instance.SetLevelStars(currLevelDataName, stars);
    }

    public void HandleLevelFailed()
    {
        GameAnalytics.InventoryUse(GameConfig.ItemTypes.Hearts.ToString(), 1, LevelManager.Instance.IsLevelAbandoned ? "level_abandoned" : "level_failed");
        GameAnalytics.LevelEnd(false);

        // Records an analytics end for the level, then updates the retry discount counters.
        string levelDataName = m_levels[CurrentLevelIndex].Name;
        bool boosterUsable = true;
        Inventory inventory = Inventory.Instance;
        PuzzleData.BoosterId boosterId = LevelManager.Instance.GetLevelBoosterId();
        // The booster discount does not grow when the level's booster is Prismatic or GoldenHammer
        // and the player already owns at least one.
        if (boosterId.Equals(PuzzleData.BoosterId.Prismatic) && inventory.GetCountOfPrismatics() > 0)
        {
            boosterUsable = false;
        }
        else
        if (boosterId.Equals(PuzzleData.BoosterId.GoldenHammer) && inventory.GetCountOfGoldenHammers() > 0)
        {
            boosterUsable = false;
        }

        // Consecutive failures on the same level raise the counters. For example, failing level A
        // three times in a row leaves the turns discount at 3. Failing a different level restarts
        // both counters at 1.
        if (PlayerPrefs.GetString(KeyLastLevelFailed).Equals(levelDataName))
        {
            int boosterDiscountLevel = PlayerPrefs.GetInt(KeyBoosterDiscountLevel, 0);
            int turnsDiscountLevel = PlayerPrefs.GetInt(KeyTurnsDiscountLevel, 0);

            if (boosterUsable)
                PlayerPrefs.SetInt(KeyBoosterDiscountLevel, boosterDiscountLevel+1);
            PlayerPrefs.SetInt(KeyTurnsDiscountLevel, turnsDiscountLevel+1);
        }
        else
        {
            PlayerPrefs.SetString(KeyLastLevelFailed, m_levels[CurrentLevelIndex].Name);
            if (boosterUsable)
                PlayerPrefs.SetInt(KeyBoosterDiscountLevel, 1);
            PlayerPrefs.SetInt(KeyTurnsDiscountLevel, 1);
        }

        GameClient.Instance.PlayerStatus();
    }

    /// <summary>
    /// The requested index is capped at the furthest unlocked level, so a locked level cannot be
    /// started.
    /// </summary>
    public void StartLevel(int index)
    {
        if (index > GameProgress.Instance.LastLevelIndex)
            index = GameProgress.Instance.LastLevelIndex;

        m_lastPlayedLevelIndex = index;
        m_currLevelIndex = index;
        m_isNewHighscore = false;
        m_isHeroChallengeCompleted = false;

        // Removes the previous level's data object so that only one object tagged LevelData exists
        // when the new copy is created.
        GameObject oldLevelData = GameObject.FindGameObjectWithTag("LevelData");
        DestroyImmediate(oldLevelData);

        var instance = Instantiate(m_levels[m_currLevelIndex].gameObject) as GameObject;
        // The copy is given the level name, so it is identified by name instead of by Unity's
        // "(Clone)" suffix.
        instance.name = m_levels[m_currLevelIndex].Name;

        // When the level scene is already loaded, as on a replay, no scene load is started and the
        // new data object is used in place.
        if (!Application.loadedLevelName.Equals(LEVEL_SCENE_NAME))
            StartCoroutine(LoadSceneAsync(LEVEL_SCENE_NAME));

        GameProgress.Instance.SetLastPlayedLevel(m_lastPlayedLevelIndex);

        string levelDataName = m_levels[CurrentLevelIndex].Name;
        // Starting any level other than the last failed one discards all retry discounts.
        if (!PlayerPrefs.GetString(KeyLastLevelFailed).Equals(levelDataName))
        {
            PlayerPrefs.DeleteKey(KeyLastLevelFailed);
            PlayerPrefs.DeleteKey(KeyBoosterDiscountLevel);
            PlayerPrefs.DeleteKey(KeyTurnsDiscountLevel);
        }
    }

    public void GoToMap()
    {
        m_isMapFocusingAtLastLevel = false;
        m_currentBrag = null;
        Fabric.EventManager.Instance.SetParameter("Parameters/SuccessChanged", "Success", 0, null);
        // The map scene starts loading only once the loading screen reports it is shown, through
        // this callback.
        PopupManager.Instance.ShowLoadingScreen(() => { StartCoroutine(LoadSceneAsync(MAP_SCENE_NAME)); });
    }

    /// <summary>
    /// Polls every frame until loading finishes, then records the elapsed real time in
    /// LevelLoadingTime.
    /// </summary>
    IEnumerator LoadSceneAsync(string sceneName)
    {
        float startLoadingTime = Time.realtimeSinceStartup;
        AsyncOperation async = Application.LoadLevelAsync(sceneName);
        while (!async.isDone)
        {
            yield return async.isDone;
        }

        LevelLoadingTime = Time.realtimeSinceStartup - startLoadingTime;

        // The time scale is reset to 1 after each scene load, so a pause left over from the
        // previous scene does not carry into the new one.
        Time.timeScale = 1;
        PopupManager.Instance.HideOverlayCurtain();
        PopupManager.Instance.Refresh();
        EventManager.SendSimpleEvent(Events.GameManagerSceneLoaded);
    }

    public void UnlockAllLevels()
    {
        GameProgress.Instance.SetLastLevelIndex(LevelsCount - 1);
    }

    /// <summary>
    /// The argument counts levels from 1. For example, 5 unlocks up to index 4, and any value of 1
    /// or less unlocks only index 0.
    /// </summary>
    public void UnlockLevelsUpTo(int upTo)
    {
        GameProgress.Instance.SetLastLevelIndex(Mathf.Clamp(upTo-1, 0, LevelsCount-1));
    }

    /// <summary>
    /// Parses a level's JSON only on the first request, takes the sub-object under LevelManager's
    /// data key and caches the parsed parameters by level name.
    /// </summary>
    public LevelManager.LevelParams GetLevelParams(int levelIndex)
    {
        if (m_levelParamsCache == null)
            m_levelParamsCache = new Dictionary<string, LevelManager.LevelParams>();

        LevelData levelData = m_levels[levelIndex];
        if (!m_levelParamsCache.ContainsKey(levelData.Name))
        {
            string jsonString = levelData.GetStringData();
            Dictionary<string, object> rootData = JsonReader.Deserialize<Dictionary<string, object>>(jsonString);
            Dictionary<string, object> subdata = (Dictionary<string, object>)rootData[LevelManager.GetDataKeyStatic()];

            LevelManager.LevelParams output;
            LevelManager.LoadLevelParams(subdata, out output);
            m_levelParamsCache.Add(levelData.Name, output);
        }

        return m_levelParamsCache[levelData.Name];
    }

    public string GetLevelDataNameByLevelIndex(int levelIndex)
    {
        return m_levels[levelIndex].Name;
    }

    public int GetLevelIndexByLevelDataName(string levelData)
    {
        // Returns -1 when no level has this name.
        return m_levels.FindIndex(l => l.Name.Equals(levelData));
    }

    /// <summary>
    /// The counter starts at -1 and grows at each gate level, so the first gate matches 0. For
    /// example, with gates at indices 3 and 7, gate 0 gives 3, gate 1 gives 7, and gate 2 gives -1.
    /// </summary>
    public int GetLevelIndexByGateIndex(int gateIndex)
    {
        int foundLevelIndex = -1;
        for (int i = 0; i < m_levels.Count; i++)
        {
            if (m_levels[i].IsGate)
            {
                foundLevelIndex++;
            }

            if (foundLevelIndex == gateIndex)
            {
                return i;
            }
        }
        return -1;
    }

    #region Episode
    public int GetCurrentEpisodeIndex()
    {
        return GetEpisodeIndexByLevelIndex(m_currLevelIndex);
    }

    /// <summary>
    /// Counts the gates strictly before the level, so a gate closes its episode. With a gate at
    /// index 3, levels 0 to 3 are in episode 0 and level 4 starts episode 1.
    /// </summary>
    public int GetEpisodeIndexByLevelIndex(int levelIndex)
    {
        int episodeIndex = 0;
        for (int currentIndex = 1; currentIndex < m_levels.Count && currentIndex <= levelIndex; currentIndex++)
        {
            if (m_levels[currentIndex-1].IsGate)
                episodeIndex++;
        }
        return episodeIndex;
    }
    #endregion

    /// <summary>
    /// Turns add nothing to the inventory here, but they still clear the turns discount. Hearts and
    /// ExtraLife never touch either discount.
    /// </summary>
    public void ProsessGiveItem(GameConfig.ItemTypes itemType, int count, bool resetDiscounts = true)
    {
        switch (itemType)
        {
            case GameConfig.ItemTypes.Hearts:
                Inventory.Instance.AddLives(count);
                break;

            case GameConfig.ItemTypes.Turns:
                break;

            case GameConfig.ItemTypes.Prismatic:
                Inventory.Instance.AddBoosters(PuzzleData.BoosterId.Prismatic, count);
                break;

            case GameConfig.ItemTypes.MidasTouch:
                Inventory.Instance.AddBoosters(PuzzleData.BoosterId.MidasTouch, count);
                break;

            case GameConfig.ItemTypes.GoldenHammer:
                Inventory.Instance.AddBoosters(PuzzleData.BoosterId.GoldenHammer, count);
                break;

            case GameConfig.ItemTypes.ExtraLife:
                GameProgress.Instance.AddExtraLivesCount(count);
                break;
        }

        if (resetDiscounts)
        {
            switch (itemType)
            {
                case GameConfig.ItemTypes.Turns:
                    PlayerPrefs.DeleteKey(KeyTurnsDiscountLevel);
                    break;

                case GameConfig.ItemTypes.Prismatic:
                case GameConfig.ItemTypes.GoldenHammer:
                case GameConfig.ItemTypes.MidasTouch:
                    PlayerPrefs.DeleteKey(KeyBoosterDiscountLevel);
                    break;
            }
        }

        // Both stores are saved on every call, even when the item type matched no case.
        Inventory.Instance.Save();
        GameProgress.Instance.Save();
    }

    /// <summary>
    /// Returns 0 unless the current level is the one last failed. A missing key also reads as 0.
    /// </summary>
    public int GetTurnsDiscountIndex()
    {
        if (PlayerPrefs.GetString(KeyLastLevelFailed).Equals(m_levels[CurrentLevelIndex].Name))
        {
            return PlayerPrefs.GetInt(KeyTurnsDiscountLevel);
        }
        return 0;
    }

    public int GetBoosterDiscountIndex()
    {
        if (PlayerPrefs.GetString(KeyLastLevelFailed).Equals(m_levels[CurrentLevelIndex].Name))
        {
            return PlayerPrefs.GetInt(KeyBoosterDiscountLevel);
        }
        return 0;
    }

    /// <summary>
    /// Copies the message's sender, level and score. HandleLevelComplete sends the message id with
    /// the score, and GoToMap clears the brag.
    /// </summary>
    public void SetCurrentBrag(MailboxManager.MailboxMessage message)
    {
        m_currentBrag = new BragContract() { 
            messageId = message.messageId, 
            opponentId = message.senderId, 
            level = message.level,
            opponentScore = message.score };
    }

    public void AcceptBrag(MailboxManager.MailboxMessage message)
    {
        // Requests the level's scores before the level starts; the index lookup returns -1 for a
        // name that is not in the list.
        LeaderboardManager.Instance.FetchScores(message.level, "level");
        StartLevel(GetLevelIndexByLevelDataName(message.level));
    }

    public class BragContract
    {
        public long messageId;
        public string opponentId;
        public string level;
        public int opponentScore;

        /// <summary>
        /// Returns null when there is no opponent id or when no friend has a matching social id.
        /// </summary>
        public SocialFriend GetSocialFriend()
        {
            if (!string.IsNullOrEmpty(opponentId))
                return SocialFriends.Instance.AllFriends.Find(f => f.SocialId == opponentId);
            return null;
        }
    }
}
