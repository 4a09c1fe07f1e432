/*
 * Runs one puzzle level as a state machine. BuildFSM wires the states, some of them taken from
 * child objects under "FSMStates", into a turn loop: player drops, ghost drop, linking, burn and
 * fall cycles, opening the hatchery and moving items up. Update ticks the machine and the level
 * timer every frame. Score, turns left, time left, the move, turn and combo indices, and a wait
 * list of behaviours are shared state that the transition conditions read. Other components steer
 * the flow by adding score, reporting roof hits, joining the wait list or sending events such as
 * ItemDropped. Start and ResetLevel run LoadLevelData, which counts the goals, before starting the
 * machine, and game over or completion opens popups whose callbacks continue, restart or leave the
 * level.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using Lorvivik;
using Lorvivik.FSM;
using UnityEngine;
using Lorvivik.Common;
using Lorvivik.Highscore;

/// <summary>
/// Level manager.
/// </summary>
public class LevelManager : MonoBehaviour, IDictionarySerializable {
    /// <summary>
    /// ItemColorEnabled and ItemSymbolEnabled compare these values by equality, so SymbolsAndColors
    /// turns on both colours and symbols. The code here never tests the values as bit flags, even
    /// though 1 and 2 add up to 3.
    /// </summary>
    public enum SimpleItemType {
        OnlyColors = 1,
        OnlySymbols = 2,
        SymbolsAndColors = 3
    }

    [Header("Level settings")]
    [SerializeField]
    private LevelParams m_params;
    [SerializeField]
    private bool m_resetPatternEveryTurn;
    [SerializeField]
    private bool m_isBanksInAllLevels;

    [Header("Combo bonus rates")]
    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float[] m_comboBonusRates;

    [Header("Global settings")]
    [SerializeField]
    public int m_scoreUnit = 100;
    [SerializeField]
    public int m_mirrorScore = 1000;
    [SerializeField]
    public int m_treasureboxScore = 1000;
    [SerializeField]
    public int m_diamondScore = 90;
    [SerializeField]
    public int m_diamondFullHandScore = 1000;
    [SerializeField]
    public int m_diamondSmallFullHandScore = 500;
    [SerializeField]
    public int m_leftTurnScore = 100;
    [SerializeField]
    [Tooltip("Per left second")]
    public int m_leftTimeScore = 100;
    [SerializeField]
    int m_edgeToEdgeScore = 500;
    [SerializeField]
    public int m_hitTheRoofDestroyCount = 7;
    [SerializeField]
    float m_noTurnsTimeout = 1; // in seconds
    [SerializeField]
    public int m_smartMoveDiamondsCount = 1;
    /// <summary>
    /// Seconds taken off the timer for each item that hits the roof. The same amount is also summed
    /// for the turn into m_hitTheRoofFullTimePenalty.
    /// </summary>
    [SerializeField]
    int m_hitTheRoofTimePenalty = 10;

    [Header("References")]
    public LevelGrid m_grid; // For tests
    public TurnQueue m_turnQueue; // For tests
    public Hatchery m_hatchery; // For tests
    public LevelBanks m_banks; // For tests
    public GhostHatchery m_ghostHatchery; // For tests
    public HatcheryCover m_hatcheryCover; // For tests
    public TimeBonusSpawner m_timeBonusSpawner;
    public Starbar m_starbar;
    public Transform m_challengeIconGroup;
    public MirrorBall m_mirrorballEffect;
    public SpotlightSystem m_spotlightSystem;
    [SerializeField]
    Transform m_timeBonusesTarget;
    [SerializeField]
    LMBackgroundDimOverlay m_backgroundDimOverlay;

    [Header("Test and Debug")]
    [SerializeField]
    private FSM m_fsm = new FSM();
    [SerializeField]
    private bool m_showTestPanel;
    private Vector2 m_testPanelSize = new Vector2(160, 160);
    [SerializeField]
    private GameObject m_flyingSpark;

    /// <summary>
    /// Drops made in the current turn. DropItem increments it and OpenHatcheryEnter sets it back to
    /// 0.
    /// </summary>
    private int m_moveIndex;
    /// <summary>
    /// Counts completed turns. OpenHatcheryEnter increments it, and ResetLevel sets it back to 0.
    /// </summary>
    private int m_turnIndex;
    private int m_score;
    /// <summary>
    /// Clamped at 0 by DecrimentTurnsLeft. ContinueWithMoreTurns replaces the value rather than
    /// adding to it.
    /// </summary>
    private int m_turnsLeft; // The remaining turns left until the player loses the game.
    /// <summary>
    /// Counts down only while m_isTimerActive is set and TimeLimit is positive. Roof penalties
    /// subtract from it directly, so it can drop below zero.
    /// </summary>
    private float m_timeLeft; // The remaining time in seconds left until the player loses the game.
    /// <summary>
    /// Sum of the seconds granted by AddTimeLimit and ContinueWithMoreTime. ResetLevel sets it back
    /// to 0.
    /// </summary>
    private float m_totalExtraTimeGiven;
    /// <summary>
    /// Highest time-left value seen so far. It starts at the level's limit and is raised whenever
    /// added time pushes the remaining time above it.
    /// </summary>
    private float m_timeLimitMax;
    /// <summary>
    /// Set on entering PlayerMove once a drop has happened, and by the continues. Cleared on
    /// leaving PlayerMove and in GameOverEnter, so the clock runs only while the player can act.
    /// </summary>
    private bool m_isTimerActive;

    /// <summary>
    /// Behaviours that must finish before WaitBeforeBurnItems, WaitAfterBurnItems,
    /// WaitAfterMoveUpItems and UseBooster may advance. The list accepts duplicates and Remove
    /// drops one entry, so each add needs a matching remove.
    /// </summary>
    private List<MonoBehaviour> m_waitList = new List<MonoBehaviour>();

    /// <summary>
    /// Kept so that ResetLevel can restart the machine from WaitForTransition without building it
    /// again.
    /// </summary>
    private FSM.State m_startState;

    /// <summary>
    /// Accumulates frame time while CheckNoAvailableMoves is evaluated. Entering PlayerMove sets it
    /// back to zero.
    /// </summary>
    private float m_noTurnsCheckTimer;
    private LevelData m_levelData;

    /// <summary>
    /// FallItemsEnter increments it and TurnEnd sets it to 0. A value of 0 means no fall has
    /// happened yet this turn.
    /// </summary>
    private int m_comboIndex;

    /// <summary>
    /// Set by TestSetScreenshotMode. It skips the level brief popup and the wake-up, ghost row and
    /// lighting work at the start of a turn.
    /// </summary>
    private bool m_screenShotMode;

    /// <summary>
    /// Turn index at which a full-hand event was last sent, or -1 for none. It stops a second
    /// full-hand event within the same turn.
    /// </summary>
    private int m_smallFullHandMoveTurnIndex = -1;

    /// <summary>
    /// Component on the same object, fetched in Start. HandleItemGotNewLink passes newly linked
    /// items to it.
    /// </summary>
    private ModifiedItemGroupsProcessor m_modifiedItemGroupsProcessor;

    /// <summary>
    /// Number of treasure boxes on the grid when the level is loaded. A positive value turns
    /// treasure boxes into a special goal.
    /// </summary>
    private int m_targetTreasureboxesCount;

    /// <summary>
    /// Items that hit the roof during the current move-up. A positive count sends MoveUpItems to
    /// the HitTheRoof state.
    /// </summary>
    private int m_hitTheRoofCounter;
    /// <summary>
    /// Sum of the roof time penalties for the current move-up. It is the count reported by
    /// HitTheRoofEnter on timed levels.
    /// </summary>
    private int m_hitTheRoofFullTimePenalty;

    /// <summary>
    /// Set by Awake and cleared by OnDestroy, so it points at the manager that woke most recently.
    /// </summary>
    private static LevelManager s_instance;

    /// <summary>
    /// Cleared by NoAvailableMovesEnter when nothing more can arrive, and by HandleBombExploded.
    /// Once it is false, CanLevelComplete fails and PlayerMove goes to GameOver.
    /// </summary>
    private bool m_canLevelComplete = true; // All 'game over' conditions except 'no more available turns' are checked within 'LM Player Move' state

    // public accssors
    public LevelGrid Grid {
        get {
            return m_grid;
        }
    }

    public TurnQueue TurnQueue {
        get {
            return m_turnQueue;
        }
    }

    // only for testing!
    public GhostHatchery GhostHatchery {
        get {
            return m_ghostHatchery;
        }
    }

    public LevelBanks Banks {
        get {
            return m_banks;
        }
    }

    public TimeBonusSpawner TimeBonusSpawner {
        get {
            return m_timeBonusSpawner;
        }
    }

    public Starbar Starbar {
        get {
            return m_starbar;
        }
    }

    public Transform ChallengeIconGroup {
        get {
            return m_challengeIconGroup;
        }
    }
    public bool DiagonalLinks {
        get {
            return m_params.m_diagonalLinks;
        }
    }
    public bool AnyLinkBurn {
        get {
            return m_params.m_anyLinkBurn;
        }
    }

    public int Score {
        get {
            return m_score;
        }
    }

    public int TurnsLeft {
        get {
            return m_turnsLeft;
        }
        set {
            m_turnsLeft = value;
        }
    }

    public float TimeLeft {
        get {
            return m_timeLeft;
        }
        set {
            m_timeLeft = value;
        }
    }

    public float TotalExtraTimeGiven {
        get {
            return m_totalExtraTimeGiven;
        }
    }

    public Transform TimeBonusesTarget {
        get {
            return m_timeBonusesTarget;
        }
    }

    /// <summary>
    /// True for OnlyColors and SymbolsAndColors.
    /// </summary>
    public bool ItemColorEnabled {
        get {
            return m_params.m_itemsType == SimpleItemType.OnlyColors ||
                m_params.m_itemsType == SimpleItemType.SymbolsAndColors;
        }
    }

    public bool ItemSymbolEnabled {
        get {
            return m_params.m_itemsType == SimpleItemType.OnlySymbols ||
                m_params.m_itemsType == SimpleItemType.SymbolsAndColors;
        }
    }

    public int StarLimitBronze {
        get {
            return m_params.m_starLimitBronze;
        }
    }

    public int StarLimitSilver {
        get {
            return m_params.m_starLimitSilver;
        }
    }

    public int StarLimitGold {
        get {
            return m_params.m_starLimitGold;
        }
    }

    public int StarLimitHero {
        get {
            return m_params.m_starLimitHero;
        }
    }

    public int HeroStars {
        get {
            return m_params.m_heroStars;
        }
    }

    public int TimeLimit {
        get {
            return m_params.m_timeLimit;
        }
    }

    /// <summary>
    /// Starts at TimeLimit and grows when added time exceeds it, so it can serve as the full scale
    /// of a time bar.
    /// </summary>
    public float TimeLimitMax {
        get {
            return m_timeLimitMax;
        }
    }

    /// <summary>
    /// Set and cleared by the callbacks that Pause hands to the pause popup.
    /// </summary>
    public bool IsPaused {
        get;
        private set;
    }

    public bool ClearAllMirrors {
        get {
            return m_params.m_clearAllMirrors;
        }
    }

    public int TargetItemsOnField {
        get {
            return m_params.m_targetItemsOnField;
        }
    }

    public int LongChainsCount {
        get {
            return m_params.m_longChainsCount;
        }
    }

    public int LongChainLength {
        get {
            return m_params.m_longChainLength;
        }
    }

    public int TargetTreasureboxesCount {
        get {
            return m_targetTreasureboxesCount;
        }
    }

    private int m_targetMirrorsCount;
    public int TargetMirrorsCount {
        get {
            return m_targetMirrorsCount;
        }
    }

    public bool ResetPatternEveryTurn {
        get {
            return m_resetPatternEveryTurn;
        }
    }

    public int NumberOfTimeBonuses {
        get {
            return m_params.m_numberOfTimeBonuses;
        }
    }

    public int TotalTimeBonuses {
        get {
            return m_params.m_totalTimeBonuses;
        }
    }

    public int MirrorScore {
        get {
            return m_mirrorScore;
        }
    }

    public int TreasureboxScore {
        get {
            return m_treasureboxScore;
        }
    }

    public int DiamondScore {
        get {
            return m_diamondScore;
        }
    }

    public int DiamondFullHandScore {
        get {
            return m_diamondFullHandScore;
        }
    }

    public int DiamondSmallFullHandScore {
        get {
            return m_diamondSmallFullHandScore;
        }
    }

    public int LeftTurnScore {
        get {
            return m_leftTurnScore;
        }
    }

    public int LeftTimeScore {
        get {
            return m_leftTimeScore;
        }
    }

    public int EdgeToEdgeScore {
        get {
            return m_edgeToEdgeScore;
        }
    }

    public int SmartMoveDiamondsCount {
        get {
            return m_smartMoveDiamondsCount;
        }
    }

    public int HitTheRoofDestroyCount {
        get {
            return m_hitTheRoofDestroyCount;
        }
    }

    /// <summary>
    /// For timed levels this is the 1000000 placeholder count from LevelParams.TurnsCount.
    /// </summary>
    public int MaxTurnsCount {
        get {
            return m_params.TurnsCount;
        }
    }

    /// <summary>
    /// Sum of the turns granted by ContinueWithMoreTurns. LoadLevelData sets it back to 0.
    /// </summary>
    public int ExtraTurnsUsed {
        get;
        private set;
    }

    public int ComboIndex {
        get {
            return m_comboIndex;
        }
    }

    /// <summary>
    /// Gets the index of player turn in the current level from the beginning of the level.
    /// It's incremented when the player begins froping items.
    /// </summary>
    /// <value>The index of the turn.</value>
    public int TurnIndex {
        get {
            return m_turnIndex;
        }
    }

    /// <summary>
    /// Gets the index of player move in the current turn from the beginning of the level.
    /// It's incremented when the player requests item to drop.
    /// </summary>
    /// <value>The index of the turn.</value>
    public int MoveIndex {
        get {
            return m_moveIndex;
        }
    }

    public bool IsShowTestPanel {
        get {
            return m_showTestPanel;
        }
    }

    public Vector2 TestPanelSize {
        get {
            return m_testPanelSize;
        }
    }

    public string CurrentStateName {
        get {
            return m_fsm.CurrentStateName;
        }
    }

    public bool IsBanksInAllLevels {
        get {
            return m_isBanksInAllLevels;
        }
    }

    /// <summary>
    /// Score as a fraction of the gold limit. For example, 150 against a gold limit of 300 gives
    /// 0.5. OnScoreUpdated passes it to the audio parameter.
    /// </summary>
    public float Success {
        get {
            return (float)Score / (float)StarLimitGold;
        }
    }

    public ColorsAndSymbolsConfig ColorsAndSymbolsConfig {
        get {
            return m_params.m_colorsAndSymbolsConfig;
        }
    }

    /// <summary>
    /// Set when the player quits through the pause popup, and cleared by ResetLevel and Start.
    /// </summary>
    public bool IsLevelAbandoned {
        get;
        private set;
    }

    /// <summary>
    /// Set by the booster-bundle continues and read once on the next PlayerMove entry, which uses
    /// the level booster and then clears the flag.
    /// </summary>
    public bool UseBoosterOnPlayerMove {
        get;
        set;
    }

    /// <summary>
    /// One star for each of bronze, silver and gold that the score reaches, plus HeroStars when a
    /// positive hero limit is reached. For example, with limits 100/200/300, hero 400 and HeroStars
    /// 2, a score of 250 gives 2 stars and a score of 450 gives 5. A hero limit of zero or less is
    /// ignored.
    /// </summary>
    public int Stars {
        get {
            var stars = 0;
            if (Score >= StarLimitBronze)
                stars += 1;
            if (Score>= StarLimitSilver)
                stars += 1;
            if (Score >= StarLimitGold)
                stars += 1;
            if (StarLimitHero > 0 && Score >= StarLimitHero)
                stars += HeroStars;
            return stars;
        }
    }

    public static LevelManager Instance{
        get
        {
            return s_instance;
        }
    }

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake() {
        // A later LevelManager that wakes up replaces this one as Instance.
        s_instance = this;
    }

    void OnDestroy()
    {
        s_instance = null;
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start() {
        // LoadLevelData runs first because it counts the treasure boxes and mirrors that
        // HasSpecialGoals reads. The machine starts last, so its conditions see the timer and turn
        // values already set.
        m_modifiedItemGroupsProcessor = GetComponent<ModifiedItemGroupsProcessor>();
        LoadLevelData();
        // Both values take the level's limit. With the default of -1, every TimeLimit > 0 check
        // stays false and the timer never runs.
        m_timeLeft = m_timeLimitMax = m_params.m_timeLimit;
        m_isTimerActive = false;
        m_turnsLeft = m_params.TurnsCount;
        m_canLevelComplete = true; // All 'game over' conditions except 'no more available turns' are checked within 'LM Player Move' state
        IsLevelAbandoned = false;


        m_fsm.Start(BuildFSM(), gameObject);
        PlayIngameMusic();
    }

    /// <summary>
    /// Stops the map music, then plays the track for the current world when that world's music
    /// component exists and is active. Otherwise it plays the world 0 track. For example, world 3
    /// with an active component posts ".../World3", while a missing component posts ".../World0".
    /// </summary>
    public void PlayIngameMusic()
    {
        var worldIndex = SingletonMonoBehaviour<GameManager>.Instance.GetCurrentEpisodeIndex();

		var fabricWorldMusic = Fabric.FabricManager.Instance.GetComponentByName(MusicDownloader.FabricIngameMusicGroupPath + "_World" + worldIndex);
        Fabric.EventManager.Instance.PostEvent("Play/Music/Map", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("Play/Music/Ingame/World" + (fabricWorldMusic != null && fabricWorldMusic.gameObject.activeSelf ? worldIndex : 0), Fabric.EventAction.PlaySound);
    }

    /// <summary>
    /// Finds a state in this prefab children.
    /// </summary>
    /// <returns>The state in this prefab children.</returns>
    /// <param name="stateName">State name.</param>
    FSM.State GetStateInChildren(string stateName) {
        // The state is looked up by name under "FSMStates", and its fsm is pointed at this
        // machine, so handlers that call state.fsm.ProcessEvent reach it. BuildFSM attaches its
        // own handlers with +=, which keeps the callbacks the state already has.
        var stateObj = transform.FindChild("FSMStates").FindChild(stateName).GetComponent<StateBehaviour>().State;
        stateObj.fsm = m_fsm;
        return stateObj;
    }

    public GameObject GetStateObjectInChildren(string stateName) {
        // The child is searched by name on every call. The allowed-input methods below use this on
        // each call.
        return transform.FindChild("FSMStates").FindChild(stateName).gameObject;
    }

    /// <summary>
    /// Finds a booster in this prefab children.
    /// </summary>
    /// <returns>The booster in this prefab children.</returns>
    /// <param name="type">Type.</param>
    public BoosterBase GetBoosterInChildren(PuzzleData.BoosterId boosterId) {
        // Returns the first child under "Boosters" whose BoosterBase has the given id, or null if
        // there is none. Children without a BoosterBase are skipped.
        foreach (Transform child in transform.FindChild("Boosters")) {
            var booster = child.GetComponent<BoosterBase>();
            if (booster != null && booster.BoosterId == boosterId) {
                return booster;
            }
        }

        return null;
    }

    public PuzzleData.BoosterId GetLevelBoosterId() {
        // Returns the first child that is a level booster allowed for this level, or Unknown.
        // Unlike GetBoosterInChildren, it expects every child under "Boosters" to carry a
        // BoosterBase.
        foreach (Transform child in transform.FindChild("Boosters")) {
            var booster = child.GetComponent<BoosterBase>();
            if (booster.IsLevelBooster && booster.IsBoosterAllowedForLevel()) {
                return booster.BoosterId;
            }
        }

        return PuzzleData.BoosterId.Unknown;
    }

    /// <summary>
    /// Builds the F.S.M.
    /// </summary>
    /// <returns>The F.S.M.</returns>
    FSM.State BuildFSM() {
        // Also stored in m_startState, which ResetLevel uses to restart the machine from here.
        var stateWaitForTransition = m_startState = new FSM.State() { name = "WaitForTransition", fsm = m_fsm };
        // Sends LevelStart on exit, which happens when Continue moves the machine on to
        // WaitQueueReady.
        var stateStartDialog = new FSM.State() { name = "StartDialog", fsm = m_fsm,
            onEnter = StartDialogEnter,
			onExit = (state) => {
				   EventManager.SendSimpleEvent(Events.LevelStart);
			   }
        };
        var stateWaitQueueReady = new FSM.State() { name = "WaitQueueReady", fsm = m_fsm, 
            onEnter = StartTurnEnter
        };
        var stateGameOver = new FSM.State() { name = "GameOver", fsm = m_fsm, 
            onEnter = GameOverEnter
        };
        // Sends its event and then raises AnimationComplete from its own enter handler. Its
        // transition leads to WaitAfterMoveUpItems, so the turn refill runs again before play
        // resumes.
        var stateContinueGameOver = new FSM.State() { name = "ContinueGameOver", fsm = m_fsm, 
            onEnter = state => {
				EventManager.SendSimpleEvent(Events.LevelContinueGameOver);
                state.fsm.ProcessEvent(Events.AnimationComplete);
            },
        };
        // The time variant raises the same AnimationComplete, but its transition returns straight
        // to PlayerMove, because no new turn is needed.
        var stateContinueGameOverWithTime = new FSM.State() { name = "ContinueGameOverWithTime", fsm = m_fsm, 
            onEnter = state => {
				EventManager.SendSimpleEvent(Events.LevelContinueGameOver);
                state.fsm.ProcessEvent(Events.AnimationComplete);
            },
        };
		var stateLevelComplete = GetStateInChildren("LevelComplete");
        // Stops the time-running-out sound, hides the dim overlay and gives back the life spent on
        // the first drop of the level.
        stateLevelComplete.onEnter += state => {
			if (m_lastTenSecondsGoing)
				Fabric.EventManager.Instance.PostEvent("Play/Game/Time/Ending", Fabric.EventAction.StopSound);
            m_backgroundDimOverlay.Hide();
            SingletonMonoBehaviour<Inventory, SingletonPolicyDontDestroy>.Instance.AddLives(1);
			EventManager.SendSimpleEvent(Events.EnterLevelComplete);
		};
        var stateLevelCompleteDialog = new FSM.State() { name = "LevelCompleteDialog", fsm = m_fsm, 
            onEnter = state => { OpenDialogLevelComplete(); }
        };
        var statePlayerMove = GetStateInChildren("PlayerMove");
        statePlayerMove.onEnter += state => {
            m_noTurnsCheckTimer = 0;
            // The timer starts only after the first drop. At turn 0 and move 0 the clock stays
            // still, even on a timed level.
            m_isTimerActive = TimeLimit >= 0 && (TurnIndex > 0 || MoveIndex > 0);

            if (UseBoosterOnPlayerMove) {
                UseBooster(GetLevelBoosterId());
            }
            UseBoosterOnPlayerMove = false;
        };
        // Leaving PlayerMove stops the clock, so animation and burning phases never use up the
        // player's time.
        statePlayerMove.onExit += state => { m_isTimerActive = false; };
        var stateDropItem = new FSM.State() { name = "DropItem", fsm = m_fsm, 
            onEnter = state => {
                // MoveIndex is read right after this increment, so the first drop of the level
                // sees 1.
                m_moveIndex++;
                // A life is spent on the first drop of the level only, not when PlayerMove is
                // entered again after a booster or a continue. A completed level gives it back in
                // the LevelComplete enter handler.
                if (TurnIndex == 0 && MoveIndex == 1) {
                    SingletonMonoBehaviour<Inventory, SingletonPolicyDontDestroy>.Instance.SpendLives(1);
                }
            }
        };
        var stateGhostDropItem = new FSM.State() { name = "GhostDropItem", fsm = m_fsm,
            onEnter = state => { m_ghostHatchery.DropItems(); },
        };
        var stateLinkItems = new FSM.State() { name = "LinkItems", fsm = m_fsm, 
            onEnter = LinkItemsEnter
        };
        var stateBurnItems = GetStateInChildren("BurnItems");
        stateBurnItems.onEnter += state => {
            // Clears the request so that the LinkItems transition does not start another burn from
            // the stale flag.
            IsBurnItemsRequested = false;
            m_backgroundDimOverlay.Show();
            m_spotlightSystem.LightsOn();
        };
        // Its IsSimRunning keeps LinkItems from moving on to TurnEnd while a burn simulation is
        // still running.
        var stateBehaviourBurnItems = GetStateObjectInChildren("BurnItems").GetComponent<LMStateBurnItems>();
        var stateWaitAfterBurnItems = new FSM.State() { name = "WaitAfterBurnItems", fsm = m_fsm, 
            onEnter = state => { EventManager.SendSimpleEvent(Events.LevelAfterBurnItems); }
        };
        var stateWaitBeforeBurnItems = new FSM.State() { name = "WaitBeforeBurnItems", fsm = m_fsm, 
            onEnter = state => { EventManager.SendSimpleEvent(Events.LevelBeforeBurnItems); }
        };
        var stateFallItems = new FSM.State() { name = "FallItems", fsm = m_fsm, 
            onEnter = FallItemsEnter
        };
        var stateTurnEnd = new FSM.State() { name = "TurnEnd", fsm = m_fsm, 
            onEnter = state => {
                EventManager.SendSimpleEvent(Events.LevelTurnEnd);
                // The combo count restarts at 0 for the next turn, so the next turn's first burn
                // earns no combo bonus.
                m_comboIndex = 0;
                state.fsm.ProcessEvent(Events.AnimationComplete);
            },
        };
        // When the hatchery opens, onUpdate polls the cover and raises AnimationComplete once it
        // reports opened. OpenHatcheryEnter raises the event itself when the cover is not opened.
        var stateOpenHatchery = new FSM.State() { name = "OpenHatchery", fsm = m_fsm,
            onEnter = OpenHatcheryEnter,
            onUpdate = state => {
                if (m_hatcheryCover.IsOpened)
                    state.fsm.ProcessEvent(Events.AnimationComplete);
            }
        };
        var stateMoveUpItems = new FSM.State() { name = "MoveUpItems", fsm = m_fsm, 
            onEnter = MoveUpItemsEnter,
            onExit = MoveUpItemsExit
        };
        var stateWaitAfterMoveUpItems = new FSM.State() { name = "WaitAfterMoveUpItems", fsm = m_fsm, 
            onEnter = state => { EventManager.SendSimpleEvent(Events.LevelAfterMoveUpItems); },
            onExit = state => { m_turnQueue.FillQueue(); }
        };
        var stateHitTheRoof = new FSM.State() { name = "HitTheRoof", fsm = m_fsm, 
            onEnter = HitTheRoofEnter
        };
        var stateLevelCompleteImmediatly = new FSM.State() { name = "LevelCompleteImmediatly", fsm = m_fsm, 
            onEnter = state => { 
                m_turnQueue.BurnItemsInQueue();
                m_spotlightSystem.LightsOff();
                m_backgroundDimOverlay.Hide();
                state.fsm.ProcessEvent(Events.AnimationComplete);
            } 
        };
        var stateNoAvailableMoves = new FSM.State() { name = "NoAvailableMoves", fsm = m_fsm,
            onEnter = NoAvailableMovesEnter
        };

        // Has no handlers. It returns to PlayerMove as soon as the wait list is empty, so anything
        // that must finish first has to be on the list.
        var stateUseBooster = new FSM.State() { name = "UseBooster", fsm = m_fsm,};

        stateWaitForTransition.AddTransition(new FSM.Transition() { to = stateStartDialog, 
            condition = (f, t) => !SingletonMonoBehaviour<PopupManager>.Instance.IsCurtainOverlayActive() 
        });

        stateWaitQueueReady.AddTransition(new FSM.Transition() { to = statePlayerMove, 
            condition = (f, t) => { return m_turnQueue.IsIdle(); }
        });

        statePlayerMove.AddTransition(new FSM.Transition() { to = stateDropItem, 
            processEvent = eventId => eventId == Events.ItemDropped
        });
        statePlayerMove.AddTransition(new FSM.Transition() { to = stateLevelCompleteImmediatly, 
            condition = (f, t) => CanCompleteLevelImmediatly() && IsAllItemsIdle() && IsLevelCompleted()
        });
        statePlayerMove.AddTransition(new FSM.Transition() { to = stateLevelComplete, 
            condition = (f, t) => {
                // For a timed level without special goals, running out of time with at least the
                // bronze score completes the level.
                return TimeLimit > 0 && TimeLeft <= 0 && !HasSpecialGoals() && !(m_score < StarLimitBronze);
            }
        });
        statePlayerMove.AddTransition(new FSM.Transition() { to = stateGameOver,
            condition = (f, t) => {
                // Running out of time without meeting IsLevelCompleted ends in game over.
                return TimeLimit > 0 && TimeLeft <= 0 && !IsLevelCompleted();
            }
        });
        statePlayerMove.AddTransition(new FSM.Transition() { to = stateGameOver,
            condition = (f, t) => { return !CanLevelComplete(); }
        });
        statePlayerMove.AddTransition(new FSM.Transition() { to = stateNoAvailableMoves, condition = CheckNoAvailableMoves });
        statePlayerMove.AddTransition(new FSM.Transition() { to = stateUseBooster,
            processEvent = eventId => eventId == Events.LevelUseBooster
        });
        stateUseBooster.AddTransition(new FSM.Transition() { to = statePlayerMove,
            condition = (f, t) => IsWaitListEmpty()
        });


        stateDropItem.AddTransition(new FSM.Transition() { to = statePlayerMove, 
            condition = (f, t) => !m_turnQueue.IsEmpty
        }); // if there are still dropping items, go to the player move.
        stateDropItem.AddTransition(new FSM.Transition() { to = stateGhostDropItem, 
            condition = (f, t) => IsAllItemsIdle() && m_turnQueue.IsEmpty
        }); // otherwise, drop the ghost items
        stateGhostDropItem.AddTransition(new FSM.Transition() { to = stateLinkItems, condition = IsAllItemsIdleCondition });
        stateLinkItems.AddTransition(new FSM.Transition() { to = stateWaitBeforeBurnItems, 
            condition = (f, t) => { return IsAllItemsIdle() && (HasLinks() || IsBurnItemsRequested); } 
        });
        stateLinkItems.AddTransition(new FSM.Transition() { to = stateTurnEnd,
            condition = (f, t) => {
                return IsAllItemsIdle() && !HasLinks() && !stateBehaviourBurnItems.IsSimRunning;
            }
        });
        stateTurnEnd.AddTransition(new FSM.Transition() { to = stateOpenHatchery,
            processEvent = eventId => eventId == Events.AnimationComplete
        });
        // Each burn is framed by the wait list: before it, after it, then a fall and a return to
        // LinkItems. Chain reactions therefore repeat as combos, with one combo step per fall.
        stateWaitBeforeBurnItems.AddTransition(new FSM.Transition() { to = stateBurnItems, condition = (f, t) => IsWaitListEmpty() });
        stateBurnItems.AddTransition(new FSM.Transition() { to = stateWaitAfterBurnItems,
            processEvent = eventId => eventId == Events.AnimationComplete
        });
        stateWaitAfterBurnItems.AddTransition(new FSM.Transition() { to = stateFallItems, condition = (f, t) => IsWaitListEmpty() });
        stateFallItems.AddTransition(new FSM.Transition() { to = stateLinkItems, condition = (f, t) => IsAllItemsIdle() });

        // Open the hatchery and fill the queue with the items after the new ones are dropped:
        stateOpenHatchery.AddTransition(new FSM.Transition() { to = stateLevelComplete, 
            processEvent = eventId => eventId == Events.AnimationComplete && TimeLimit <= 0 && IsLevelCompleted()
        });
        stateOpenHatchery.AddTransition(new FSM.Transition() { to = stateLevelComplete, 
            processEvent = eventId => eventId == Events.AnimationComplete && TimeLimit > 0 && HasSpecialGoals() && IsLevelCompleted()
        });
        stateOpenHatchery.AddTransition(new FSM.Transition() { to = stateLevelComplete, 
            processEvent = eventId => eventId == Events.AnimationComplete && TimeLimit > 0 && TimeLeft <= 0 && IsLevelCompleted()
        });
        stateOpenHatchery.AddTransition(new FSM.Transition() { to = stateGameOver, 
            processEvent = eventId => eventId == Events.AnimationComplete && m_turnsLeft <= 0 && !IsLevelCompleted()
        });
        stateOpenHatchery.AddTransition(new FSM.Transition() { to = stateMoveUpItems,
            processEvent = eventId => eventId == Events.AnimationComplete
        });
        // don't fill queue, if the hatchery is still open!
        stateMoveUpItems.AddTransition(new FSM.Transition() { to = stateHitTheRoof, 
            condition = (f, t) => IsAllItemsIdle() && m_hitTheRoofCounter > 0
        });

        stateMoveUpItems.AddTransition(new FSM.Transition() { to = stateWaitAfterMoveUpItems, condition = IsAllItemsIdleCondition });
        // A new turn starts only after the wait list is empty and the hatchery cover has closed
        // again.
        stateWaitAfterMoveUpItems.AddTransition(new FSM.Transition() { to = stateWaitQueueReady, 
            condition = (f, t) => IsWaitListEmpty() && !m_hatcheryCover.IsOpened
        }); // go to the player move and start new turn
        stateHitTheRoof.AddTransition(new FSM.Transition() { to = stateGameOver,
            processEvent = eventId => eventId == Events.AnimationComplete && m_turnsLeft <= 0 && !IsLevelCompleted()
        });
        stateHitTheRoof.AddTransition(new FSM.Transition() { to = stateLevelComplete,
            processEvent = eventId => eventId == Events.AnimationComplete && m_turnsLeft <= 0 && IsLevelCompleted()
        });
        stateHitTheRoof.AddTransition(new FSM.Transition() { to = stateWaitAfterMoveUpItems,
            processEvent = eventId => eventId == Events.AnimationComplete
        });

        stateGameOver.AddTransition(new FSM.Transition() { to = stateContinueGameOver, 
            processEvent = eventId => eventId == Events.Continue
        });
        stateGameOver.AddTransition(new FSM.Transition() { to = stateContinueGameOverWithTime, 
            processEvent = eventId => eventId == Events.ContinueWithTime
        });
        stateContinueGameOver.AddTransition(new FSM.Transition() { to = stateWaitAfterMoveUpItems,
            processEvent = eventId => eventId == Events.AnimationComplete
        });
        stateContinueGameOverWithTime.AddTransition(new FSM.Transition() { to = statePlayerMove,
            processEvent = eventId => eventId == Events.AnimationComplete
        });
        stateStartDialog.AddTransition(new FSM.Transition() { to = stateWaitQueueReady, 
            processEvent = eventId => eventId == Events.Continue
        });
        stateLevelCompleteImmediatly.AddTransition(new FSM.Transition() { to = stateWaitBeforeBurnItems, 
            processEvent = eventId => eventId == Events.AnimationComplete
        });
        stateNoAvailableMoves.AddTransition(new FSM.Transition() { to = stateDropItem,
            processEvent = eventId => eventId == Events.AnimationComplete
        });
        stateLevelComplete.AddTransition(new FSM.Transition() { to = stateLevelCompleteDialog, 
            processEvent = eventId => eventId == Events.AnimationComplete
        });

        return m_startState;
    }

    public int GetRandomColor() {
        return m_params.m_colorsAndSymbolsConfig.GetRandomColor();
    }

    public int GetRandomSymbol() {
        return m_params.m_colorsAndSymbolsConfig.GetRandomSymbol();
    }

    /// <summary>
    /// Duplicates are kept, so a behaviour added twice must also be removed twice.
    /// </summary>
    public void AddToWaitList(MonoBehaviour beh) {
        m_waitList.Add(beh);
    }

    public void RemoveFromWaitList(MonoBehaviour beh) {
        m_waitList.Remove(beh);
    }

    public bool IsWaitListEmpty() {
        return m_waitList.Count == 0;
    }

    public bool IsBurnItemsRequested {
        get;
        set;
    }

    /// <summary>
    /// Decriments the turns left.
    /// </summary>
    void DecrimentTurnsLeft() {
        // Clamped so that several roof hits in one move-up cannot push the count below zero. For
        // example, 1 turn left and two hits gives 0, not -1.
        m_turnsLeft--;
        if (m_turnsLeft < 0)
            m_turnsLeft = 0;
    }

    /// <summary>
    /// Determines whether this instance has links.
    /// </summary>
    /// <returns><c>true</c> if this instance has links; otherwise, <c>false</c>.</returns>
    public bool HasLinks() {
        // Stops at the first linkable item that has a colour or symbol link.
        int n = m_grid.Count;
        for (int i = 0; i < n; i++) {
            var gridCell = m_grid[i];

            var linkableItem = gridCell.GetCellItem<LinkableItem>();
            if (linkableItem) {
                if (linkableItem.HasColorLinks() || linkableItem.HasSymbolLinks())
                    return true;
            }
        }
        return false;
    }

    public void SendEventToAllItems(Events eventId) {
        int n = m_grid.Count;
        for (int i = 0; i < n; i++) {
            m_grid[i].SendEventToItems(eventId);
        }
    }

    /// <summary>
    /// Determines whether this instance has special goals.
    /// </summary>
    /// <returns><c>true</c> if this instance has special goals; otherwise, <c>false</c>.</returns>
    public bool HasSpecialGoals() {
        // A target of 0 items on the field counts as a goal, and only -1 or lower turns it off.
        // The long-chain goal needs a positive count, and the treasure-box count comes from the
        // grid at load time.
        return m_params.m_clearAllMirrors || m_params.m_targetItemsOnField >= 0 || m_params.m_longChainsCount > 0 || m_targetTreasureboxesCount > 0;
    }

    bool AllMirrorsCleared() {
        // Reports true when the clear-all-mirrors goal is off. Otherwise any mirror still on the
        // grid makes it false.
        bool allMirrorsCleared = true;

        if (m_params.m_clearAllMirrors) {
            int n = m_grid.Count;
            for (var i = 0; i < n; i++) {
                if (m_grid[i].GetCellItem<MirrorItem>()) {
                    allMirrorsCleared = false;
                    break;
                }
            }
        }

        return allMirrorsCleared;
    }

    bool ClearFieldCompleted() {
        bool isFieldClear = true;
        // Counts simple items that can still link and compares the count with the target. For
        // example, a target of 5 with 4 linkable items left gives true. A negative target turns
        // the check off.
        if (m_params.m_targetItemsOnField >= 0) {
            int n = m_grid.Count;
            int cnt = 0;
            for (var i = 0; i < n; i++) {
                var item = m_grid[i].GetCellItem<SimpleItem>();
                if (item != null && item.CanLink)
                    cnt++;
            }

            isFieldClear = cnt <= m_params.m_targetItemsOnField;
        }

        return isFieldClear;
    }

    bool IsSpecialGoalsCompleted() {
        // Needs LongChainChallenge and TreasureboxChallenge components on this object, and
        // requires all items to be idle as well as every goal check to pass.
        return ClearFieldCompleted() && IsAllItemsIdle() && AllMirrorsCleared() && GetComponent<LongChainChallenge>().IsCompleted &&
            GetComponent<TreasureboxChallenge>().IsCompleted;
    }

    bool CanLevelComplete() {
        bool canComplete = true;
        // With treasure boxes present, the treasure box challenge can block completion, alongside
        // the shared m_canLevelComplete flag.
        if (m_targetTreasureboxesCount > 0)
            canComplete = GetComponent<TreasureboxChallenge>().CanComplete;
        return canComplete && m_canLevelComplete;
    }

    /// <summary>
    /// Determines whether this instance is level completed.
    /// </summary>
    /// <returns><c>true</c> if this instance is level completed; otherwise, <c>false</c>.</returns>
    bool IsLevelCompleted() {
        // Without special goals the required score depends on turns. For example, with bronze 100
        // and gold 300, a score of 250 is not enough while turns remain, but it is enough once
        // turns left reaches 0.
        if (HasSpecialGoals())
            return IsSpecialGoalsCompleted();

        return m_turnsLeft <= 0 ? m_score >= StarLimitBronze : m_score >= StarLimitGold;
    }

    public float GetLevelCompleteness() {
        // Returns the fraction of the goal achieved. For example, 8 mirrors at load with 2 left
        // gives 0.75. Without mirror or treasure goals it is score over bronze, which can exceed
        // 1.
        if (m_params.m_clearAllMirrors) {
            float mirrorsLeft = m_grid.CountCellItems<MirrorItem>();
            return (TargetMirrorsCount - mirrorsLeft) / TargetMirrorsCount;
        }
        else if (TargetTreasureboxesCount > 0) {
            float tbItemsLeft = GetComponent<TreasureboxChallenge>().LeftToCollect;
            return (TargetTreasureboxesCount - tbItemsLeft) / TargetTreasureboxesCount;
        } else {
            return (float)Score / (float)StarLimitBronze;    
        }
    }

    /// <summary>
    /// Condition wrapper around LevelManager.IsAllItemsIdle().
    /// </summary>
    /// <returns><c>true</c>, if all items idle was ised, <c>false</c> otherwise.</returns>
    /// <param name="f">Fuctional.</param>
    /// <param name="t">The tee.</param>
    bool IsAllItemsIdleCondition(FSM.State f, FSM.State t) {
        return IsAllItemsIdle();
    }

    /// <summary>
    /// Determines whether this instance is all items idle.
    /// </summary>
    /// <returns><c>true</c> if this instance is all items idle; otherwise, <c>false</c>.</returns>
    public bool IsAllItemsIdle() {
        // Stops scanning at the first cell whose items are not idle.
        bool isAllItemsIdle = true;
        int n = m_grid.Count;
        for (int i = 0; i < n; i++) {
            isAllItemsIdle &= m_grid[i].IsAllCellItemsIdle();
            if (!isAllItemsIdle) break;
        }
        return isAllItemsIdle;
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update() {
        // The machine is updated before the timer. The time-running-out sound starts once, when
        // the remaining time first drops below 10 seconds. The flag blocks repeats until added
        // time lifts the remaining time back above 10 or GameOverEnter clears it.
        m_fsm.Update();
        if (TimeLimit > 0 && m_isTimerActive) {
            m_timeLeft -= Time.deltaTime;
			if (!m_lastTenSecondsGoing && m_timeLeft < 10f)
			{
				m_lastTenSecondsGoing = true;
				Fabric.EventManager.Instance.PostEvent("Play/Game/Time/Ending", Fabric.EventAction.PlaySound);
			}
        }
    }

    /// <summary>
    /// Starts the dialog enter.
    /// </summary>
    /// <param name="state">State.</param>
    void StartDialogEnter(FSM.State state) {
        // In screenshot mode the brief is skipped by sending Continue at once. Otherwise the brief
        // popup is opened if needed, and its countdown is started. The popup's closing path is
        // expected to call ContinueAfterLevelBrief.
        if (m_screenShotMode) {
            m_fsm.ProcessEvent(Events.Continue);
        } else {
            var popup = SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupLevelBrief>();
            if (popup.IsOpened()) {
                popup.StartCountdownAndEnableManualClosing();
            } else {
                popup.UpdateModel(SingletonMonoBehaviour<GameManager>.Instance.CurrentLevelIndex);
                popup.Open();
                popup.StartCountdownAndEnableManualClosing();
            }
        }
    }

    /// <summary>
    /// Starts the turn enter.
    /// </summary>
    /// <param name="state">State.</param>
    void StartTurnEnter(FSM.State state) {
        // Wakes every item and generates the next ghost row, unless screenshot mode is on.
        if (!m_screenShotMode) {
            SendEventToAllItems(Events.WakeUp);
            m_ghostHatchery.GenerateNewRow();
            m_backgroundDimOverlay.Hide();
            m_spotlightSystem.LightsOff();
        }
    }

    void OpenHatcheryEnter(FSM.State state) {
        // A new turn is counted here rather than at TurnEnd, and each pass uses up one turn.
        m_moveIndex = 0;
        m_turnIndex++;

        DecrimentTurnsLeft();
        // The cover stays shut when the level is already complete, no turns are left or the next
        // row is empty. Raising AnimationComplete directly lets the OpenHatchery transitions
        // decide what comes next.
        if (IsLevelCompleted() || m_turnsLeft <= 0 || m_hatchery.IsNextRowEmpty())
        {
            state.fsm.ProcessEvent(Events.AnimationComplete);
        } else {
            Fabric.EventManager.Instance.PostEvent("Play/Game/FloorHatchery/Open", Fabric.EventAction.PlaySound);
            m_hatcheryCover.Open();
        }
    }

    /// <summary>
    /// Listens the state link items enter.
    /// </summary>
    /// <param name="state">State.</param>
    void LinkItemsEnter(FSM.State state) {
        SendEventToAllItems(Events.CreateLinks);

        // check for small full hand
        if (TurnQueue.TurnDroppedItemsCount >= TurnQueue.QueueLength) {
            if (ComboIndex == 0 && SmartMoveMark.ActiveMarksCount == 0 && TurnQueue.IsEmpty) {
                EventManager.SendSimpleEvent(Events.FullHandMove);
                m_smallFullHandMoveTurnIndex = TurnIndex;
            }

            if (ComboIndex > 0 && SmartMoveMark.ActiveMarksCount == 0 && TurnQueue.IsEmpty
                && m_smallFullHandMoveTurnIndex != TurnIndex) {
                EventManager.SendSimpleEvent(Events.SmallFullHandMove);
                m_smallFullHandMoveTurnIndex = TurnIndex;
            }
        }
    }

    /// <summary>
    /// Sets the fall item delays.
    /// </summary>
    /// <param name="column">Column.</param>
    public void SetFallItemDelays(int column) {
        // Rows are scanned upward from 0. Items below the first cell without a fallable item get
        // delay 0. From that cell on, each item gets the next delay. For example, with rows 0 and
        // 1 filled, row 2 empty and rows 3 and 4 filled, the delays are 0, 0, 0 and 1.
        var delayBetweenItems = 1.0f;
        float delay = -1;

        for (var row = 0; row < m_grid.Height; row++) {
            var item = m_grid[column, row].GetCellItemCanFall();
            if (item == null && delay < 0)
                delay = 0;

            if (item) {
                var isp = item.GetComponent<ItemStateParams>();

                if (delay >= 0) {
                    isp.StateDelay = delay;
                    delay += delayBetweenItems;   
                } else {
                    isp.StateDelay = 0;
                }
            }
        }
    }

    /// <summary>
    /// The state fall items enter callback.
    /// </summary>
    /// <param name="state">State.</param>
    public void FallItemsEnter(FSM.State state) {
        // The combo is incremented before items fall, so the burn after the first fall sees combo
        // 1 and earns the first combo bonus rate.
        for (var i = 0; i < m_grid.Width; i++) {
            SetFallItemDelays(i);
        }
        m_comboIndex++;

        SendEventToAllItems(Events.FallItem);
    }

    void HitTheRoofEnter(FSM.State state) {
        // After 0.8 s it reports the roof hit and shakes the starbar. At 1.8 s it raises
        // AnimationComplete. For timed levels the reported count is the total seconds of time
        // penalty, and for the others it is the number of hits.
        var starbarShakeDelay = 0.8f;
        LeanTween.delayedCall(gameObject, starbarShakeDelay, () => {
            EventManager.SendEvent<LevelHitTheRoofEvent>(new LevelHitTheRoofEvent() {
                count = TimeLimit > 0 ? m_hitTheRoofFullTimePenalty : m_hitTheRoofCounter
            });
            Starbar.GetComponent<Animation>().Play("StarbarHitTheRoofShake");
        });

        LeanTween.delayedCall(gameObject, starbarShakeDelay + 1.0f, () => {
            state.fsm.ProcessEvent(Events.AnimationComplete);
        });
    }

    void MoveUpItemsEnter(FSM.State state) {
        // Counters are reset before items move, so that HandleItemHitRoof calls made during this
        // move-up start from zero.
        m_hitTheRoofCounter = 0;
        m_hitTheRoofFullTimePenalty = 0;

        // Each cell is flagged by the flat index row * Width + col. For example, with width 6,
        // column 2 in row 1 is index 8.
        var itemsToMove = new bool[m_grid.Count];

        for (int col = 0; col < m_grid.Width; col++) {
            if (m_hatchery.HasItemAtColumn(col)) {
                // In each column with a hatchery item, every cell from the bottom up to the first
                // open cell is marked. A column with no open cell is marked to the top.
                for (int row = 0; row < m_grid.Height; row++) {
                    var gridCell = m_grid[col, row];

                    if (gridCell.IsOpen())
                        break;

                    itemsToMove[row * m_grid.Width + col] = true;
                }
            }
        }

        int gridItemsCount = m_grid.Count;
        for (var i = 0; i < gridItemsCount; i++) {
            if (itemsToMove[i])
                m_grid[i].SendEventToItems(Events.MoveUpItem);
        }

        m_hatchery.HandleMoveUpItems();

        m_timeBonusSpawner.SpawnTimeBonuses();
    }

    /// <summary>
    /// Closing the cover here is what lets WaitAfterMoveUpItems, which waits for it to be closed,
    /// go on to the next turn.
    /// </summary>
    void MoveUpItemsExit(FSM.State state) {
        m_hatcheryCover.Close();
        Fabric.EventManager.Instance.PostEvent("Play/Game/FloorHatchery/Close", Fabric.EventAction.PlaySound);
    }

    void NoAvailableMovesEnter(FSM.State state) {
        // With no next hatchery row and no prismatic items on the grid, nothing more can arrive,
        // so completion is blocked.
        if (m_hatchery.IsNextRowEmpty() && m_grid.CountCellItems<PrismaticItem>() == 0)
            m_canLevelComplete = false;

        m_turnQueue.BurnItemsInQueue();
        state.fsm.ProcessEvent(Events.AnimationComplete); // go further
    }

    public void HandleBombExploded() {
        m_canLevelComplete = false;
    }

    bool CheckNoAvailableMoves(FSM.State from, FSM.State to) {
        // The grid is tested at most once per m_noTurnsTimeout seconds of accumulated time. The
        // result is true only when no top cell is open.
        m_noTurnsCheckTimer += Time.deltaTime;
        if (m_noTurnsCheckTimer >= m_noTurnsTimeout) {
            m_noTurnsCheckTimer = 0;
            if (!m_grid.HasTopOpenCells())
                return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the score for roup items
    /// </summary>
    /// <returns>The group score</returns>
    /// <param name="groupLength"></param>
    public int GetGroupScore(int groupLength) {
        // Quadratic up to 24 items, then 20 units for each item past 25. For example, with a unit
        // of 100, length 3 gives (9 + 3) * 100 = 1200, length 25 gives 650 * 100 = 65000, and
        // length 30 gives (650 + 100) * 100 = 75000.
        int first25count = 25;
        int next20count = 20;

        return groupLength < first25count ? (groupLength * groupLength + groupLength) * m_scoreUnit : (first25count * first25count + first25count + next20count * (groupLength - first25count)) * m_scoreUnit;
    }

    public int GetMinComboBonusScore() {
        // Uses the first rate on a group of 2. For example, a rate of 0.1 with a unit of 100 gives
        // (int)(0.1 * 600) = 60.
        return (int)(m_comboBonusRates[0] * GetGroupScore(2));
    }

    public int GetGroupComboBonusScore(int groupScore) {
        // Combo 1 uses rates[0], and combos past the end of the array use the last rate. For
        // example, with rates {0.1, 0.2, 0.5}, combo 5 and a group score of 1200, the bonus is
        // 600. Combo 0 gives no bonus.
        float rate = m_comboBonusRates[Mathf.Clamp(m_comboIndex - 1, 0, m_comboBonusRates.Length - 1)];

        return m_comboIndex > 0 ? (int)(rate * groupScore) : 0;
    }

    /// <summary>
    /// The three score adders differ only in how the score is computed and in which starbar event
    /// they send afterwards.
    /// </summary>
    public void AddGroupScore(int groupLength) {
        m_score += GetGroupScore(groupLength);
        OnScoreUpdated();

        EventManager.SendSimpleEvent(Events.StarbarScoreUpdated);
    }

    /// <summary>
    /// Adds score.
    /// </summary>
    /// <param name="score">Score.</param>
    public void AddScore(int score) {
        m_score += score;
        OnScoreUpdated();

        EventManager.SendSimpleEvent(Events.StarbarScoreUpdated);
    }

    public void AddBonusScore(int score) {
        m_score += score;
        OnScoreUpdated();

        EventManager.SendSimpleEvent(Events.StarbarGotItem);
    }

    /// <summary>
    /// Adds the score for left time. Set game time to 0.
    /// </summary>
    public void AddScoreForLeftTime() {
        // Converts the remaining seconds into score and zeroes the timer, so a second call adds
        // nothing. For example, 12.7 s at 100 per second adds 1270.
        if (TimeLimit > 0 && TimeLeft > 0) {
            AddBonusScore((int)(TimeLeft * LeftTimeScore));
            m_timeLeft = 0;
        }
    }

    /// <summary>
    /// Needs ScoreChallenge and HeroChallenge components on this object. The audio Success
    /// parameter is updated only while turns remain.
    /// </summary>
    void OnScoreUpdated() {
        GetComponent<ScoreChallenge>().HandleScoreUpdated();
        GetComponent<HeroChallenge>().HandleScoreUpdated();

        if (m_turnsLeft > 0)
            Fabric.EventManager.Instance.SetParameter("Parameters/SuccessChanged", "Success", Success);
    }

    /// <summary>
    /// Adds the time limit.
    /// </summary>
    /// <param name="seconds">Seconds.</param>
    public void AddTimeLimit(int seconds) {
        // Also lifts TimeLimitMax when the new total exceeds it. The ending sound stops once the
        // remaining time is above 10 seconds again.
        m_timeLeft += seconds;
        m_totalExtraTimeGiven += seconds;
        if (m_timeLeft > m_timeLimitMax)
            m_timeLimitMax = m_timeLeft;

		if (m_lastTenSecondsGoing && m_timeLeft > 10f)
		{
			m_lastTenSecondsGoing = false;
			Fabric.EventManager.Instance.PostEvent("Play/Game/Time/Ending", Fabric.EventAction.StopSound);
		}
    }

    public void HandleItemHitRoof(int column) {
        // Each hit costs a turn and, on timed levels, penalty seconds, and it breaks the bank of
        // that column. For example, with a penalty of 10, three hits remove 30 s and three turns.
        m_hitTheRoofCounter++;
        m_hitTheRoofFullTimePenalty += m_hitTheRoofTimePenalty;
        if (TimeLimit > 0)
            m_timeLeft -= m_hitTheRoofTimePenalty;

        DecrimentTurnsLeft();

        m_banks.BreakBank(column);

        Fabric.EventManager.Instance.PostEvent("Play/Game/Item/HitGridTop", Fabric.EventAction.PlaySound);
    }

    public void HandleItemGotNewLink(LinkableItem item) {
        m_modifiedItemGroupsProcessor.AddLinkedItem(item);
    }

    /// <summary>
    /// Loads the level data from the scene.
    /// </summary>
    /// <returns><c>true</c>, if level data was loaded , <c>false</c> otherwise.</returns>
    bool LoadLevelData() {
        // Returns true only when a LevelData object exists and gives a non-null string. The start
        // count and the goal counts are still updated without that string, and analytics reports a
        // level start on every call, including each ResetLevel.
        bool success = false;

        var goLevelData = GameObject.FindGameObjectWithTag("LevelData");
        if (goLevelData != null) {
            m_levelData = goLevelData.GetComponent<LevelData>();
            var levelDataString = m_levelData.GetStringData();
            if (levelDataString != null) {
                LevelData.LoadData(levelDataString, m_levelData);

                // The tutorial prefab is instantiated only when it is flagged to run on load.
                if (m_levelData.m_tutorial != null && m_levelData.m_tutorial.GetComponent<Tutorial>().IsRunOnLoad) {
                    Instantiate(m_levelData.m_tutorial);
                }

                success = true;
            }

            SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.IncLevelStartsCount(m_levelData.Name);
        }

        ExtraTurnsUsed = 0;

        // Counted after the data load, and kept as the targets used by the special-goal and
        // completeness checks.
        m_targetTreasureboxesCount = m_grid.CountCellItems<TreasureboxItem>();
        m_targetMirrorsCount = m_grid.CountCellItems<MirrorItem>();

        GameAnalytics.SendLevelStart();

        if (success)
            EventManager.SendSimpleEvent(Events.LevelDataLoaded);

        return success;
    }

    /// <summary>
    /// Reset the level.
    /// </summary>
    public void ResetLevel() {
        // Tweens, coroutines and the wait list are cleared first, so stale waits cannot block the
        // restarted machine. The level data is reloaded before the machine restarts from the
        // stored start state.
        Time.timeScale = 1.0f;
        StopAllCoroutines();
        LeanTween.cancel(LeanTween.tweenEmpty);
        m_waitList.Clear();
        IsLevelAbandoned = false;
        IsBurnItemsRequested = false;
        LoadLevelData();
        m_fsm.Start(m_startState, gameObject);
        IsPaused = false;
        m_turnIndex = 0;
        m_moveIndex = 0;
        m_comboIndex = 0;
        m_timeLeft = m_timeLimitMax = m_params.m_timeLimit;
        m_totalExtraTimeGiven = 0;
        m_isTimerActive = false;
        m_turnsLeft = m_params.TurnsCount;
        m_score = 0;
        m_smallFullHandMoveTurnIndex = -1;
        m_canLevelComplete = true;

        SingletonMonoBehaviour<GameManager>.Instance.IsNewHighscore = false;

        m_mirrorballEffect.ResetBall();
        m_hatchery.Reset();
        m_hatcheryCover.Reset();
        m_spotlightSystem.ResetLightSystem();
        m_turnQueue.Reset();
        m_ghostHatchery.Reset();
        m_timeBonusSpawner.Reset();
        m_backgroundDimOverlay.Reset();

        EventManager.SendSimpleEvent(Events.LevelReset);
    }

    void ContinueWithMoreTurns() {
        // Time scale is restored because OpenOutOfTurnsOrTime froze it. Turns are set to the
        // configured extra count rather than added, and Continue takes GameOver through
        // ContinueGameOver to the next turn refill.
        Time.timeScale = 1.0f;
        GameAnalytics.InventoryUse(GameConfig.ItemTypes.Turns.ToString(), SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ExtraTurnsCount,
            "level_continued");
        m_turnsLeft = SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ExtraTurnsCount;
        ExtraTurnsUsed += m_turnsLeft;

        m_isTimerActive = true;
        m_fsm.ProcessEvent(Events.Continue);
    }

    void ContinueWithMoreTurnsAndBooster() {
        // The flag is set before continuing, so the next PlayerMove entry uses the level booster.
        UseBoosterOnPlayerMove = true;
        ContinueWithMoreTurns();
    }

    void ContinueWithMoreTime() {
        // The extra time is added to what is left, and ContinueWithTime sends the machine straight
        // back to PlayerMove.
        Time.timeScale = 1.0f;
        GameAnalytics.InventoryUse(GameConfig.ItemTypes.Time.ToString(), SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ExtraTime,
            "level_continued");
        m_timeLeft += SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ExtraTime;
        m_totalExtraTimeGiven += SingletonMonoBehaviour<GameConfig, SingletonPolicyDontDestroy>.Instance.ExtraTime;
        if (m_timeLeft > m_timeLimitMax) {
            m_timeLimitMax = m_timeLeft;
        }

		if (m_lastTenSecondsGoing && m_timeLeft > 10f)
		{
			m_lastTenSecondsGoing = false;
			Fabric.EventManager.Instance.PostEvent("Play/Game/Time/Ending", Fabric.EventAction.StopSound);
		}

        m_isTimerActive = true;
        m_fsm.ProcessEvent(Events.ContinueWithTime);
    }

    void ContinueWithMoreTimeAndBooster() {
        UseBoosterOnPlayerMove = true;
        ContinueWithMoreTime();
    }

    void GoToMap() {
        // The map is loaded in the interstitial's callback, after the ad has finished.
        LeanTween.cancel(LeanTween.tweenEmpty);
        Fabric.EventManager.Instance.PostEvent("Play/Music/Ingame", Fabric.EventAction.StopSound);
        SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.ShowInterstitial(() => {
            SingletonMonoBehaviour<GameManager>.Instance.GoToMap();
        });
    }

    /// <summary>
    /// The player can complete the level immediatly after all items are at position.
    /// </summary>
    bool CanCompleteLevelImmediatly() {
        // Immediate completion applies only when the field-clear goal is off and the level has
        // treasure boxes or the clear-all-mirrors goal.
        return m_params.m_targetItemsOnField < 0 && (m_targetTreasureboxesCount > 0 || m_params.m_clearAllMirrors);
    }
	/// <summary>
	/// Set when the running timer first drops below 10 seconds, which starts the ending sound.
	/// Cleared when time rises above 10 or the game ends, and read by the pause and popup code to
	/// stop or restart that sound.
	/// </summary>
	private bool m_lastTenSecondsGoing;

    public void Pause() {
        // A time scale of 0 makes Time.deltaTime zero, so the level timer stops. Of the three
        // callbacks, the first resumes play, the second abandons the level and opens the failed
        // popup, and the third marks the game paused.
        Time.timeScale = 0;
        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupLevelPause>().
            UpdateModel(SingletonMonoBehaviour<GameManager>.Instance.CurrentLevelIndex, () => {
                SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.HideNews();
                IsPaused = false;
                Time.timeScale = 1;

                if (m_lastTenSecondsGoing)
        			Fabric.EventManager.Instance.PostEvent("Play/Game/Time/Ending", Fabric.EventAction.PlaySound);
            }, () => {
                SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.HideNews();
                IsLevelAbandoned = true;
                SingletonMonoBehaviour<GameManager>.Instance.ClearMapEvents();
                OpenLevelFailed();

				if (m_lastTenSecondsGoing)
        			Fabric.EventManager.Instance.PostEvent("Play/Game/Time/Ending", Fabric.EventAction.StopSound);
            }, () => {
                SingletonMonoBehaviour<AdsManager, SingletonPolicyDontDestroy>.Instance.ShowNews();
                IsPaused = true;

                if (m_lastTenSecondsGoing)
        			Fabric.EventManager.Instance.PostEvent("Play/Game/Time/Ending", Fabric.EventAction.StopSound);
            });
        SingletonMonoBehaviour<PopupManager>.Instance.
            GetPopup<PopupLevelPause>().Open();
    }

    public void ContinueAfterLevelBrief() {
        m_fsm.ProcessEvent(Events.Continue);
    }

    /// <summary>
    /// Handlers the state game over enter.
    /// </summary>
    /// <param name="state">State.</param>
    void GameOverEnter(FSM.State state) {
		if (m_lastTenSecondsGoing)
		{
			m_lastTenSecondsGoing = false;
			Fabric.EventManager.Instance.PostEvent("Play/Game/Time/Ending", Fabric.EventAction.StopSound);
		}

        m_isTimerActive = false;

        OpenDialogGameOver();
    }

    void RestartLevel() {
        if (SingletonMonoBehaviour<Inventory, SingletonPolicyDontDestroy>.Instance.LivesCount > 0) {
            ResetLevel();
        } else {
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupOutOfHearts>().
                UpdateMode(PopupOutOfHearts.Mode.OutOfHearts);
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupOutOfHearts>().
                UpdateModel(() => {
                    ResetLevel();
                }, () => {
                    PopupManager.ShowPopupNotifications(GoToMap);
                });
            SingletonMonoBehaviour<PopupManager>.Instance.
                GetPopup<PopupOutOfHearts>().Open();
            
        }
    }

    void OpenDialogGameOver() {
        // Out of turns on a level with more than one turn that can still be completed offers extra
        // turns. A timed-out level offers extra time, and anything else fails the level.
        if (TurnsLeft <= 0) {
            if (MaxTurnsCount > 1 && CanLevelComplete()) {
                OpenOutOfTurnsOrTime(PopupOutOfTurns.Mode.OutOfTurns, ContinueWithMoreTurns,
                    ContinueWithMoreTurnsAndBooster);
            }
            else {
                OpenLevelFailed();
            }
        } else if (TimeLimit > 0 && TimeLeft <= 0) {
            OpenOutOfTurnsOrTime(PopupOutOfTurns.Mode.OutOfTime, ContinueWithMoreTime,
                ContinueWithMoreTimeAndBooster);
        } else {
            OpenLevelFailed();
        }
    }

    void OpenOutOfTurnsOrTime(PopupOutOfTurns.Mode mode, System.Action onContinue, System.Action onContinueWithBundle) {
		// Freezes time while the offer is open. The continue callbacks restore it, and declining
		// goes to OpenLevelFailed.
		if (m_lastTenSecondsGoing)
			Fabric.EventManager.Instance.PostEvent("Play/Game/Time/Ending", Fabric.EventAction.StopSound);

        Time.timeScale = 0;
        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupOutOfTurns>().
            UpdateModel(mode, onContinue, onContinueWithBundle, OpenLevelFailed,
                SingletonMonoBehaviour<GameManager>.Instance.GetTurnsDiscountIndex());
        SingletonMonoBehaviour<PopupManager>.Instance.
            GetPopup<PopupOutOfTurns>().Open();
    }

    void OpenLevelFailed() {
        // Timed levels follow the failed popup with the character challenge popup, and other
        // levels follow it with the leaderboard. An active brag is always reported as lost.
        SingletonMonoBehaviour<GameManager>.Instance.HandleLevelFailed();
        EventManager.SendEvent<LevelEndEvent>(new LevelEndEvent());

        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupLevelFailed>().
            UpdateModel(SingletonMonoBehaviour<GameManager>.Instance.CurrentLevelIndex, () => {
                RestartLevel();
            }, () => {
                GoToMap();
            });
        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupLevelFailed>().Open();
        if (TimeLimit > 0) {
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupCharacterChallenge>().
                UpdateModel(SingletonMonoBehaviour<GameManager>.Instance.CurrentLevelIndex,
                    PopupCharacterChallenge.StartingPopup.LevelFailed);
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupCharacterChallenge>().Open();
        } else {
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupLeaderboard>().UpdateModel(SingletonMonoBehaviour<GameManager>.Instance.CurrentLevelIndex);
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupLeaderboard>().Open();
        }

        var bragContract = SingletonMonoBehaviour<GameManager>.Instance.CurrentBrag;
        if (bragContract != null) {
            OpenBragFailure(bragContract);
        }
    }

    void OpenDialogLevelComplete() {
        // A brag counts as won only with a strictly higher score, so a tie opens the failure
        // dialog.
        SingletonMonoBehaviour<GameManager>.Instance.HandleLevelComplete(m_score, Stars);
        EventManager.SendEvent<LevelEndEvent>(new LevelEndEvent() {
            m_complete = true
        });

        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupLevelComplete>().
            UpdateModel(SingletonMonoBehaviour<GameManager>.Instance.CurrentLevelIndex, Stars, m_score, () => {
                GoToMap();
            });
        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupLevelComplete>().Open();
        if (TimeLimit > 0) {
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupCharacterChallenge>().
                UpdateModel(SingletonMonoBehaviour<GameManager>.Instance.CurrentLevelIndex, 
                    PopupCharacterChallenge.StartingPopup.LevelComplete);
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupCharacterChallenge>().Open();
        } else {
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupLeaderboard>().UpdateModel(SingletonMonoBehaviour<GameManager>.Instance.CurrentLevelIndex);
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupLeaderboard>().Open();
        }

        var bragContract = SingletonMonoBehaviour<GameManager>.Instance.CurrentBrag;
        if (bragContract != null) {
            if (m_score > bragContract.opponentScore) {
                OpenBragSuccess(bragContract);
            } else {
                OpenBragFailure(bragContract);
            }
        }
    }

    void OpenBragSuccess(GameManager.BragContract bragContract) {
        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupBragDialog>().
            UpdateModel(PopupBragDialog.BragMode.BragSuccess, bragContract);
        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupBragDialog>().Open();
    }

    void OpenBragFailure(GameManager.BragContract bragContract) {
        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupBragDialog>().
            UpdateModel(PopupBragDialog.BragMode.BragFailure, bragContract);
        SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupBragDialog>().Open();
    }

    public void UseBooster(PuzzleData.BoosterId boosterId, bool isTutorial = false) {
        // Returns null when no child booster has this id, so the id must match a booster under
        // "Boosters". With stock or in a tutorial, a usable booster switches the machine to
        // UseBooster before it runs. Stock is spent only for boosters that cannot be cancelled.
        // Without stock, the buy popup opens instead.
        var booster = GetBoosterInChildren(boosterId);
        var inventoryCount = SingletonMonoBehaviour<Inventory, SingletonPolicyDontDestroy>.Instance.GetBoostersCount(boosterId);
        if (inventoryCount > 0 || isTutorial) {
            if (booster.CanUseBooster()) {
                Fabric.EventManager.Instance.PostEvent("Play/Game/Powerup/Selected", Fabric.EventAction.PlaySound);
                m_fsm.ProcessEvent(Events.LevelUseBooster);
                booster.UseBooster();

                if (!isTutorial && !booster.IsCancelable)
                    SingletonMonoBehaviour<Inventory, SingletonPolicyDontDestroy>.Instance.SpendBoosters(boosterId, 1);
            }
        } else {
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupBuyBooster>().
                UpdateModel(boosterId);
            SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupBuyBooster>().Open();
        }
    }

    public void SetAllowedInputCell(int col, int row) {
        // A negative column or row sets a 1x1 rect at (-1000, -1000) instead of a grid cell.
        // ResetAllowedInputCell sets an empty Rect instead, which is a different value.
        if (col >= 0 && row >= 0)
            GetStateObjectInChildren("PlayerMove").GetComponent<LMStatePlayerMove>().SetAllowedInputRect(m_grid.GetCellRect(col, row));
        else
            GetStateObjectInChildren("PlayerMove").GetComponent<LMStatePlayerMove>().SetAllowedInputRect(new Rect(-1000, -1000, 1, 1));
    }

    public Rect GetAllowedInputRect() {
        return GetStateObjectInChildren("PlayerMove").GetComponent<LMStatePlayerMove>().AllowedInputRect;
    }

    public void ResetAllowedInputCell() {
        GetStateObjectInChildren("PlayerMove").GetComponent<LMStatePlayerMove>().SetAllowedInputRect(new Rect());
    }

    #region Serialization
	/// <summary>
	/// Serialized in the inspector and coerced from JSON by LoadLevelParams. The field defaults
	/// apply wherever the data leaves a field unset.
	/// </summary>
	[Serializable]
	public class LevelParams
	{
		public bool m_anyLinkBurn;
		public bool m_clearAllMirrors;
		[Tooltip("Stars user will get if passes hero star limit")]
		public int m_heroStars;
		[Header("Colors and Symbols")]
		public ColorsAndSymbolsConfig m_colorsAndSymbolsConfig;
		public bool m_diagonalLinks = true;
		public int m_turnsCount = 15;
		public SimpleItemType m_itemsType = SimpleItemType.SymbolsAndColors;
		/// <summary>
		/// -1 turns the clear-field goal off. Any value of 0 or more makes it a special goal.
		/// </summary>
		[Range(-1.0f, 25.0f)]
		public int m_targetItemsOnField = -1;
		/// <summary>
		/// A negative value gives a turn-based level. A positive value makes the level timed.
		/// </summary>
		public int m_timeLimit = -1;
		public int m_numberOfTimeBonuses = 3;
		public int m_totalTimeBonuses = 5;
		[Header("Starlimits")]
		public int m_starLimitBronze = 100;
		public int m_starLimitSilver = 200;
		public int m_starLimitGold = 300;
		/// <summary>
		/// Zero or less turns off the hero limit in Stars.
		/// </summary>
		public int m_starLimitHero = -1;
		[Header("LongChain Challenge")]
		public int m_longChainLength = 10;
		/// <summary>
		/// Only a positive count makes the long-chain goal a special goal.
		/// </summary>
		public int m_longChainsCount = -1;

		public int TurnsCount {
			get {
				// For example, a time limit of 60 gives 1000000 turns, so a timed level is decided
				// by its clock and roof hits, not by its turn count.
				return m_timeLimit < 0 ? m_turnsCount : 1000000;
			}
		}

	}


    public Dictionary<string, object> GetData() {
        var data = new Dictionary<string, object>();
        // SetData reads the same "Params" key back through LoadLevelParams.
        data.Add("Params", m_params);

        return data;
    }

    public string GetDataKey() {
        return GetDataKeyStatic();
    }

    public static string GetDataKeyStatic()
    {
        // The key is the class name, "LevelManager".
        return typeof(LevelManager).Name;
    }

    public void SetData(Dictionary<string, object> data) {
        LoadLevelParams(data, out m_params);    
    }

    public static void LoadLevelParams(Dictionary<string, object> data, out LevelParams levelParam) {
        // The dictionary indexer throws when "Params" is missing. A missing colours-and-symbols
        // config is replaced by a new default one.
        levelParam = JsonReader.CoerceType<LevelParams>(data["Params"]);

        if (levelParam.m_colorsAndSymbolsConfig == null) {
            levelParam.m_colorsAndSymbolsConfig = new ColorsAndSymbolsConfig();
        }
    }
    #endregion

    #region Debug
    public void DebugLevelFailed() { 
        OpenLevelFailed();
    }

    public void DebugLevelComplete(int stars, int extraScores) {
        // Stars 1 to 3 set the score to that limit plus the extra. Any other value keeps the
        // current score. The life is returned only after a drop, matching when DropItem spends it.
        switch (stars) {
            case 1:
                m_score = m_params.m_starLimitBronze + extraScores;
                break;
            case 2:
                m_score = m_params.m_starLimitSilver + extraScores;
                break;
            case 3:
                m_score = m_params.m_starLimitGold + extraScores;
                break;
        }

        if (TurnIndex > 0 || MoveIndex > 0)
            SingletonMonoBehaviour<Inventory, SingletonPolicyDontDestroy>.Instance.AddLives(1);

        OpenDialogLevelComplete();
    }

    public void TestSetScreenshotMode() {
        // Skips the level brief and the start-of-turn effects from the next StartDialog or
        // WaitQueueReady entry on.
        m_screenShotMode = true;
    }

    #endregion

}
