/*
 * A MonoBehaviour debug overlay whose public methods are bound to UI buttons and toggles to
 * inspect and change game state, open popups, call the game server and capture screenshots. Start
 * restores the tab that ActivateTab saved in PlayerPrefs and hooks a log callback that fills the
 * stack trace text, while Update redraws the inventory summary every frame. Most popup methods
 * follow one pattern: fetch the popup from PopupManager, fill its model, then open it.
 * StartScreenshotPopups chains those same methods in a fixed list and captures each popup once per
 * locale into a folder next to the project's data path.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Xml.Serialization;
using System;


public class DebugPanel : MonoBehaviour
{
    /// <summary>
    /// Redrawn every frame by Update while an Inventory instance exists.
    /// </summary>
    [SerializeField] private Text m_inventory;

    /// <summary>
    /// Extra score passed by CompleteLevel; empty or non-numeric text gives 0 through TryParse.
    /// </summary>
    [SerializeField] private InputField m_extraScores;
    /// <summary>
    /// Target level for UnlockUpTo; parsed with TryParse, so bad input unlocks up to level 0.
    /// </summary>
    [SerializeField] private InputField m_unlockUpTo;
    /// <summary>
    /// Count of levels ThreeStarUpTo fills with three stars; 0, unparsable text or a value at or
    /// past the level count makes it return without changes.
    /// </summary>
    [SerializeField] private InputField m_threeStarUpTo;
    /// <summary>
    /// The labels of these two buttons are rewritten only while the buttons are active in the
    /// hierarchy, so ActivateTab and Start refresh them after the visible tab changes.
    /// </summary>
    [SerializeField] private Button m_currentNetworkButton;
    [SerializeField] private Button m_isDummyConnectedButton;

    /// <summary>
    /// Its direct children are the tab panels; Start and ActivateTab walk them by transform
    /// enumeration, and StartScreenshotPopups hides the whole root during captures.
    /// </summary>
    [SerializeField] private RectTransform m_panelsRoot;
    /// <summary>
    /// A child of m_panelsRoot that ActivateTab skips, so it stays visible while the other panels
    /// swap.
    /// </summary>
    [SerializeField] private RectTransform m_tabPanel;

    /// <summary>
    /// Shared output for the server, config and ad test methods; most overwrite it, while the
    /// callbacks in CoShowVideoReward append to it.
    /// </summary>
    [SerializeField] private Text m_serverOutput;

    /// <summary>
    /// Hidden together with m_panelsRoot for the screenshot run and shown again when the run
    /// finishes.
    /// </summary>
    [SerializeField]
    private GameObject m_shadow;

    [Header("Configs Panel")]
    [SerializeField]
    private Text m_configsConfigText;

    [SerializeField]
    private GameObject m_configsButtonPrefab;

    [SerializeField]
    private Transform m_configsButtonParent;
    [SerializeField]
    private Text m_configsCurrentConfigId;

    [SerializeField] private Text m_stacktrace;

    /// <summary>
    /// Accumulated exception text shown in m_stacktrace; grown by the log callback set up in Start
    /// and emptied by CleanLogs.
    /// </summary>
    private string stacktrace = string.Empty;

    private float m_startTime;

    /// <summary>
    /// Set by OnAlwaysShowDiscount from a Toggle and exposed read-only through AlwaysOfferDiscount.
    /// </summary>
    private bool m_alwaysOfferDiscount;

    [SerializeField] private InputField m_starsInputField;

    /// <summary>
    /// Static, so the values live apart from any panel instance; they start empty and are printed
    /// to the server output on request.
    /// </summary>
    public static string s_lastHatchFriendsData = string.Empty;
    public static string s_lastHatchLeaderboardData = string.Empty;

    public bool AlwaysOfferDiscount { get { return m_alwaysOfferDiscount; } }

    void Start()
    {
        // Restores the tab last chosen through ActivateTab; if the key is missing or no child has
        // that name, the panels keep their scene state.
        string activeTabName = PlayerPrefs.GetString("DebugPanelActiveTab", string.Empty);
        if (string.IsNullOrEmpty(activeTabName) == false)
        {
            foreach (RectTransform tab in m_panelsRoot)
            {
                if (tab.name.Equals(activeTabName))
                {
                    ActivateTab(tab.gameObject);
                    break;
                }
            }
        }
        // Labels are set after the tab restore, so buttons inside the restored tab, now active,
        // get their text.
        UpdateCurrentNetworkButton();
        UpdateIsDummyConnected();

        // The handler runs for every log message, but only exceptions are appended, each as
        // condition and trace after a blank line. The 20000 check comes before appending, so the
        // buffer can pass that length by one entry, after which nothing more is added until
        // CleanLogs.
        Application.RegisterLogCallback((condition, trace, type) =>
        {
            if (type == LogType.Exception && stacktrace.Length < 20000)
                stacktrace += "\n\n" + condition + " \n" + trace;
            m_stacktrace.text = stacktrace;
        });
    }

    private void Update()
    {
        if (Inventory.Instance != null)
        {
            m_inventory.text = "hui";
            // The whole summary string is rebuilt each frame; StartTime uses the "F" format, a
            // full date with long time.
            m_inventory.text =
                "Inventory: " +
                "\n Coins     " + Inventory.Instance.HardCoinsCount +
                "\n Lives     " + Inventory.Instance.LivesCount +
                "\n Prismatic " + Inventory.Instance.GetBoostersCount(PuzzleData.BoosterId.Prismatic) +
                "\n Golden H  " + Inventory.Instance.GetBoostersCount(PuzzleData.BoosterId.GoldenHammer) +
                "\n Midas T   " + Inventory.Instance.GetBoostersCount(PuzzleData.BoosterId.MidasTouch) +
                "\n Mirrors   " + GameProgress.Instance.GetAllBrokenMirrorsCount() +
                "\n Diamonds  " + GameProgress.Instance.GetAllCollectedDiamondsCount() +
                "\n Treasures " + GameProgress.Instance.GetAllCollectedTreasureboxesCount() +
                "\n StartTime " + GameAnalytics.StartTime.ToString("F");
        }
    }

    /// <summary>
    /// Saves the tab name for Start, then enables the panel equal to tab and disables every other
    /// child except m_tabPanel; if tab is not a child of m_panelsRoot, all those panels end up
    /// hidden.
    /// </summary>
    public void ActivateTab(GameObject tab)
    {
        PlayerPrefs.SetString("DebugPanelActiveTab", tab.name);

        foreach (RectTransform panel in m_panelsRoot)
        {
            if (panel != m_tabPanel)
            {
                panel.gameObject.SetActive(panel.gameObject == tab);

                // The check is on the visited child's name, not on which tab was chosen, so the
                // config view is rebuilt on every tab switch.
                if (panel.gameObject.name == "ConfigsPanel")
                {
                    OnActivateConfigsTab();
                }
            }
        }

        UpdateCurrentNetworkButton();
        UpdateIsDummyConnected();
    }

    /// <summary>
    /// Shows the active config id and its JSON, then, when test configs are enabled, adds one
    /// button per entry of m_testConfigs that loads that config by asset name.
    /// </summary>
    void OnActivateConfigsTab()
    {
        m_configsButtonParent.DestroyAllChildren(true);
        m_configsCurrentConfigId.text = GameConfig.Instance.ConfigId;
        m_configsConfigText.text = GameConfig.Instance.GetJsonData();
        if (BuildConfig.IsTestConfigsEnabled == true)
        {
            for (int i = 0; i < GameConfig.Instance.m_testConfigs.Length; i++)
            {
                // assetName is declared inside the loop, so each listener captures its own name
                // rather than the last one.
                string assetName = GameConfig.Instance.m_testConfigs[i].name;
                GameObject go = (GameObject)Instantiate(m_configsButtonPrefab);
                // SetParent keeps the world transform by default, which can change the local
                // scale, so the scale is reset to one further down.
                go.transform.SetParent(m_configsButtonParent);
                go.transform.FindChild("Text").GetComponent<Text>().text = assetName;
                go.transform.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // After loading, the id and JSON labels are refreshed; when the map scene
                        // is loaded it is reloaded so it is rebuilt under the new config.
                        GameConfig.Instance.LoadTestConfig(assetName);
                        m_configsCurrentConfigId.text = GameConfig.Instance.ConfigId;
                        m_configsConfigText.text = GameConfig.Instance.GetJsonData();
                        if (Application.loadedLevelName.Equals(GameManager.Instance.MAP_SCENE_NAME))
                        {
                            Application.LoadLevel(Application.loadedLevel);
                        }
                    });
                go.transform.localScale = Vector3.one;
                go.SetActive(true);
            }
        }
    }

    //------------------------------------------------------------------
    // Screenshots
    public void ScreenshotPopups()
    {
        // Runs as a coroutine because the capture sequence waits between steps.
        StartCoroutine(StartScreenshotPopups());
    }

    /// <summary>
    /// Sets the two GameConfig flags that the out-of-turns and out-of-time popups are captured
    /// under; the sweep tries all four true/false pairs.
    /// </summary>
    void UpdateOutOfTurnsABParameters(bool isTimer, bool isBundle)
    {
        GameConfig.Instance.ExtraTurnsDialogTimer = isTimer;
        GameConfig.Instance.ExtraTurnsDialogBundle = isBundle;
    }

    private void PrepareCurtainOverlay(int loadingScreenRotation, int levelNumber)
    {
        // The curtain is hidden first, the rotation is written to PlayerPrefs before UpdateModel
        // and ShowOverlay run, and the loading screen is then shown with a null argument.
        PopupManager.Instance.HideOverlay(PopupManager.Instance.CurtainOverlay, true);

        PlayerPrefs.SetInt("LoadingScreenRotation", loadingScreenRotation);

        PopupManager.Instance.CurtainOverlay.UpdateModel(levelNumber);
        PopupManager.Instance.ShowOverlay(PopupManager.Instance.CurtainOverlay, true);

        PopupManager.Instance.ShowLoadingScreen(null);
    }

    /// <summary>
    /// Hides the panel and m_shadow, runs each open action in list order, captures the resulting
    /// screen per locale, closes all popups, then shows the panel again. Order matters: the social
    /// actions disconnect, then connect without dummy friends, then with them, so the leaderboard
    /// shots cover each state. After the run SocialFriends keeps IsDummyConnected and
    /// HasDummyFriends true, and both out-of-turns flags are left false.
    /// </summary>
    private IEnumerator StartScreenshotPopups()
    {
        m_shadow.SetActive(false);

        m_panelsRoot.gameObject.SetActive(false);
        
        List<Action> openActions = new List<Action>();
        openActions.Add(() => OnAlbumGiveaway());
        // Curtain shots use rotation 0 at levels 1, 51 and 101, plus rotations 1 to 4 at level 51.
        openActions.Add(() => PrepareCurtainOverlay(0, 1));
        openActions.Add(() => PrepareCurtainOverlay(0, 51));
        openActions.Add(() => PrepareCurtainOverlay(1, 51));
        openActions.Add(() => PrepareCurtainOverlay(2, 51));
        openActions.Add(() => PrepareCurtainOverlay(3, 51));
        openActions.Add(() => PrepareCurtainOverlay(4, 51));
        openActions.Add(() => PrepareCurtainOverlay(0, 101));
        openActions.Add(() =>
            {
                // First leaderboard set, with the curtain hidden and the social network
                // disconnected.
                PopupManager.Instance.HideOverlayCurtain();
                SocialFriends.Instance.Disconnect();
                OnLevelInfo();
                OnLevelBrief();
                OnLeaderboard();
            });
        openActions.Add(() =>
            {
                SocialFriends.Instance.HasDummyFriends = false;
                SocialFriends.Instance.Connect();
                OnLevelInfo();
                OnLevelBrief();
                OnLeaderboard();
            });
        openActions.Add(() =>
            {
                SocialFriends.Instance.HasDummyFriends = true;
                OnLevelInfo();
                OnLevelBrief();
                OnLeaderboard();
            });
        openActions.Add(() =>
            {
                OnLevelFailed();
                OnLeaderboard();
            });
        openActions.Add(() =>
            {
                OnLevelComplete();
                OnLeaderboard();
            });
        openActions.Add(() => OnOutOfHearts());
        openActions.Add(() =>
            {
                UpdateOutOfTurnsABParameters(true, true);
                OnOutOfTurns();
            });
        openActions.Add(() =>
            {
                UpdateOutOfTurnsABParameters(true, false);
                OnOutOfTurns();
            });
        openActions.Add(() =>
            {
                UpdateOutOfTurnsABParameters(false, true);
                OnOutOfTurns();
            });
        openActions.Add(() =>
            {
                UpdateOutOfTurnsABParameters(false, false);
                OnOutOfTurns();
            });
        openActions.Add(() =>
            {
                UpdateOutOfTurnsABParameters(true, true);
                OnOutOfTime();
            });
        openActions.Add(() =>
            {
                UpdateOutOfTurnsABParameters(true, false);
                OnOutOfTime();
            });
        openActions.Add(() =>
            {
                UpdateOutOfTurnsABParameters(false, true);
                OnOutOfTime();
            });
        openActions.Add(() =>
            {
                UpdateOutOfTurnsABParameters(false, false);
                OnOutOfTime();
            });
        openActions.Add(() => OnNotEnoughCoins());
        openActions.Add(() => OpenBuyBooster(PuzzleData.BoosterId.GoldenHammer));
        openActions.Add(() => OpenBuyBooster(PuzzleData.BoosterId.MidasTouch));
        openActions.Add(() => OpenBuyBooster(PuzzleData.BoosterId.Prismatic));
        openActions.Add(() => OnShop());
        openActions.Add(() => OnSettings());
        openActions.Add(() => OnNotifications());
        openActions.Add(() => OnCredits());
        openActions.Add(() => OnExtraBoostersOrTurns());
        openActions.Add(() => OnGenericError());
        openActions.Add(() => OnLevelPause());
        openActions.Add(() => OnMessagesEmpty());
        openActions.Add(() => OnMessages());
        openActions.Add(() => OnAskForHearts());
        openActions.Add(() => OnBragDialogSuccess());
        openActions.Add(() => OnBragDialogFailure());

        // Invoked right after OnSendLifes opens and before the first wait, so that capture shows
        // the send view after the dummy connect.
        Action connectAndGenerateMessages = () =>
            {
                SocialFriends.Instance.IsDummyConnected = true;
                SocialFriends.Instance.Connect();
            };
        openActions.Add(() =>
            {
                OnSendLifes();
                connectAndGenerateMessages();

            });
        openActions.Add(() =>
            {
                OnMessages();
                MailboxManager.Instance.GenerateDummyMessages();
            });
        openActions.Add(() => OnMessages());
        openActions.Add(() => OnAskForHearts());
        openActions.Add(() => OnSendLifes());
        openActions.Add(() =>
            {
                OnLevelComplete();
                OnLeaderboard();
            });
        openActions.Add(() =>
            {
                OnLevelComplete();
                OnCharacterChallenge(PopupCharacterChallenge.Mode.Brief);
            });
        openActions.Add(() =>
            {
                OnLevelComplete();
                OnCharacterChallenge(PopupCharacterChallenge.Mode.Failure);
            });
        openActions.Add(() =>
            {
                OnLevelComplete();
                OnCharacterChallenge(PopupCharacterChallenge.Mode.Success);
            });
        openActions.Add(() => OnFacebookPromo());
        openActions.Add(() => OnAppRator());
        openActions.Add(() => OnFeedback());
        openActions.Add(() => OnEpisodeUnlocked(0));
        openActions.Add(() => OnEpisodeUnlocked(1));
        openActions.Add(() => OnEpisodeUnlocked(2));
        openActions.Add(() => OnComingSoon());
        openActions.Add(() => OnGamerServices());
        openActions.Add(() => OnFirstRankTutorial());
        openActions.Add(() => OnRankReward(0, true));
        openActions.Add(() => OnRankReward(1, true));
        openActions.Add(() => OnRankReward(2, true));
        openActions.Add(() => OnRankReward(3, true));

        // The folder is the parent of Application.dataPath, for example /Game/Assets gives /Game.
        // The name joins the screen size with the current year, month, day, hour and minute
        // without zero padding, so two runs in the same minute share a folder and overwrite its
        // files.
        string projectFolder = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/'));
        string targetFolder = projectFolder + "/PopupScreenshots_" + Screen.width + "x" + Screen.height + "_" + DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + "_" + DateTime.Now.Hour + "h" + DateTime.Now.Minute + "m";
        if (!Directory.Exists(targetFolder))
        {
            Directory.CreateDirectory(targetFolder);
        }

        int counter = 0;
        // Each action costs three waits of delay seconds plus two frames per locale.
        float delay = 1.0f;
        foreach (Action action in openActions)
        {
            action.Invoke();
            // WaitForSeconds runs on scaled time, so the scale is forced to 1 in case an opened
            // popup changed it; a zero scale would otherwise stall the wait.
            Time.timeScale = 1.0f;
            yield return new WaitForSeconds(delay);
            // The bound is < Locales.Length, so each popup is captured once per locale and
            // NextLocale wraps back to the first locale afterward. With 3 locales, 3 files
            // are written per popup.
            for (int locale = 0; locale < Localizer.Instance.Locales.Length; ++locale)
            {
                Application.CaptureScreenshot(targetFolder + "/" + counter + Localizer.Instance.CurrentLocale + ".png");
                // CaptureScreenshot writes at the end of the frame, so the locale only changes
                // after that frame is done, and a frame passes so the new locale renders.
                yield return null;
                Localizer.Instance.NextLocale();
                yield return null;
            }

            // counter advances once per action, not per locale; action 5, for example, writes
            // files named 5 followed by each locale.
            ++counter;

            yield return new WaitForSeconds(delay);
            // Popups are closed and given another delay before the next action opens its own.
            PopupManager.Instance.CloseAllPopups();
            yield return new WaitForSeconds(delay);
        }

        // Restores the UI hidden at the start; if the coroutine is stopped early, both stay
        // hidden.
        m_shadow.SetActive(true);

        m_panelsRoot.gameObject.SetActive(true);
    }

    //----------------------------------------------------------------------
    public void OnLevelInfo()
    {
        // Like the other popup openers, the model is set before Open, here from GameManager's
        // current level index.
        PopupManager.Instance.GetPopup<PopupLevelInfo>().UpdateModel(GameManager.Instance.CurrentLevelIndex);
        PopupManager.Instance.GetPopup<PopupLevelInfo>().Open();
    }

    public void OnLevelBrief()
    {
        PopupManager.Instance.GetPopup<PopupLevelBrief>().UpdateModel(GameManager.Instance.CurrentLevelIndex);
        PopupManager.Instance.GetPopup<PopupLevelBrief>().Open();
    }

    public void OnOutOfHearts()
    {
        PopupManager.Instance.GetPopup<PopupOutOfHearts>().UpdateMode(PopupOutOfHearts.Mode.OutOfHearts);
        PopupManager.Instance.GetPopup<PopupOutOfHearts>().Open();
    }

    public void OnRefillHearts()
    {
        PopupManager.Instance.GetPopup<PopupOutOfHearts>().UpdateMode(PopupOutOfHearts.Mode.RefillHearts);
        PopupManager.Instance.GetPopup<PopupOutOfHearts>().Open();
    }

    public void OnOutOfTurns()
    {
        // The trailing nulls and 0 are fixed debug arguments; only the mode differs between
        // OnOutOfTurns and OnOutOfTime.
        PopupManager.Instance.GetPopup<PopupOutOfTurns>().UpdateModel(PopupOutOfTurns.Mode.OutOfTurns, null, null, null, 0);
        PopupManager.Instance.GetPopup<PopupOutOfTurns>().Open();
    }

    public void OnOutOfTime()
    {
        PopupManager.Instance.GetPopup<PopupOutOfTurns>().UpdateModel(PopupOutOfTurns.Mode.OutOfTime, null, null, null, 0);
        PopupManager.Instance.GetPopup<PopupOutOfTurns>().Open();
    }

    public void OnNotEnoughCoins()
    {
        // Fixed 50-coin shortfall; when GetMostPopularProduct returns null, the no-internet error
        // popup opens instead.
        int coinsToSpend = 50;
        PaymentService.Product product = PopupUtils.GetMostPopularProduct();
        if (product == null)
        {
            /// Show a popup that no internet connection is available & payments are not available.
            PopupManager.Instance.GetPopup<PopupGenericError>().UpdateModel(PopupGenericError.Mode.NoInternetConnection, "TID_GENERIC_ERROR_NO_INTERNET");
            PopupManager.Instance.GetPopup<PopupGenericError>().Open();
        }
        else
        {
            PopupManager.Instance.GetPopup<PopupNotEnoughCoins>().UpdateModel(coinsToSpend, product, null, null);
            PopupManager.Instance.GetPopup<PopupNotEnoughCoins>().Open();
        }
    }

    public void OnLevelFailed()
    {
        PopupManager.Instance.GetPopup<PopupLevelFailed>().UpdateModel(GameManager.Instance.CurrentLevelIndex, null, null);
        PopupManager.Instance.GetPopup<PopupLevelFailed>().Open();
    }

    public void OnLevelComplete()
    {
        // IsNewHighscore is set on GameManager before the model is filled; the model arguments are
        // fixed sample values.
        GameManager.Instance.IsNewHighscore = true;
        PopupManager.Instance.GetPopup<PopupLevelComplete>().UpdateModel(100, 2, 12345, null);
        PopupManager.Instance.GetPopup<PopupLevelComplete>().Open();
    }

    public void OnLevelPause()
    {
        PopupManager.Instance.GetPopup<PopupLevelPause>().UpdateModel(1, null, null, null);
        PopupManager.Instance.GetPopup<PopupLevelPause>().Open();
    }

    public void OnLeaderboard()
    {
        PopupManager.Instance.GetPopup<PopupLeaderboard>().Open();
    }

    public void OnRankReward(int rankId = 0, bool internetConnection = true)
    {
        // rankId indexes GameConfig.Instance.Ranks directly, so it must be a valid index there;
        // the sweep uses 0 to 3.
        PopupManager.Instance.GetPopup<PopupRankReward>().UpdateModel(GameConfig.Instance.Ranks[rankId], rankId, internetConnection);
        PopupManager.Instance.GetPopup<PopupRankReward>().Open();
    }


    /// <summary>
    /// Parameterless overload that shows rank 0 with a connection.
    /// </summary>
    public void OnRankReward()
    {
        OnRankReward(0, true);
    }

    public void OnFirstRankTutorial()
    {
        PopupManager.Instance.GetPopup<PopupFirstRankTutorial>().Open();
    }

    public void OnComingSoon()
    {
        PopupManager.Instance.GetPopup<PopupComingSoon>().Open();
    }

    public void OnCharacterChallenge(PopupCharacterChallenge.Mode mode)
    {
        // This overload fills the popup with UpdateDebugModel and an explicit mode, while the
        // parameterless one below uses UpdateModel starting from LevelComplete.
        PopupManager.Instance.GetPopup<PopupCharacterChallenge>().UpdateDebugModel(100, mode);
        PopupManager.Instance.GetPopup<PopupCharacterChallenge>().Open();
    }
    public void OnCharacterChallenge()
    {
        PopupManager.Instance.GetPopup<PopupCharacterChallenge>().UpdateModel(100, PopupCharacterChallenge.StartingPopup.LevelComplete);
        PopupManager.Instance.GetPopup<PopupCharacterChallenge>().Open();
    }

    public void OnBuyBooster()
    {
        OpenBuyBooster(PuzzleData.BoosterId.Prismatic);
    }

    /// <summary>
    /// Shared by OnBuyBooster, which always passes Prismatic, and by the screenshot sweep, which
    /// passes each of the three boosters.
    /// </summary>
    void OpenBuyBooster(PuzzleData.BoosterId boosterId)
    {
        PopupManager.Instance.GetPopup<PopupBuyBooster>().UpdateModel(boosterId);
        PopupManager.Instance.GetPopup<PopupBuyBooster>().Open();
    }

    public void OnShop()
    {
        PopupManager.Instance.GetPopup<PopupShop>().UpdateModel();
        PopupManager.Instance.GetPopup<PopupShop>().Open();
    }

    public void OnSettings()
    {
        PopupManager.Instance.GetPopup<PopupSettings>().Open();
    }

	public void OnCytavikNews()
	{
		PopupManager.Instance.GetPopup<PopupCytavikNews>().Open();
	}

    public void OnAreYouSure()
    {
        PopupManager.Instance.GetPopup<PopupAreYouSure>().Open();
    }

    public void OnDailyReward()
    {
        PopupManager.Instance.GetPopup<PopupDailyReward>().Open();
    }

    public void OnExtraBoostersOrTurns()
    {
        PopupManager.Instance.GetPopup<PopupExtraBoosterOrTurns>().UpdateModel(2, true);
        PopupManager.Instance.GetPopup<PopupExtraBoosterOrTurns>().Open();

    }

    public void OnNotifications()
    {
        PopupManager.Instance.GetPopup<PopupNotifications>().Open();
    }

    public void OnCredits()
    {
        PopupManager.Instance.GetPopup<PopupCredits>().Open();
    }

    public void OnMessagesEmpty()
    {
        // Make sure there are no messages in the inbox.
        MailboxManager.Instance.RemoveDummyMessages();
        PopupManager.Instance.GetPopup<PopupMessages>().UpdateModel(PopupMessages.MessagesMode.Inbox, "debug");
        PopupManager.Instance.GetPopup<PopupMessages>().Open();
    }

    public void OnMessages()
    {
        // Dummy messages are generated before the model is filled, so the inbox opens with
        // content, whereas OnMessagesEmpty removes them.
        MailboxManager.Instance.GenerateDummyMessages();
        PopupManager.Instance.GetPopup<PopupMessages>().UpdateModel(PopupMessages.MessagesMode.Inbox, "debug");
        PopupManager.Instance.GetPopup<PopupMessages>().Open();
    }

    public void OnAskForHearts()
    {
        PopupManager.Instance.GetPopup<PopupMessages>().UpdateModel(PopupMessages.MessagesMode.RequestHearts, "debug");
        PopupManager.Instance.GetPopup<PopupMessages>().Open();
    }

    public void OnSendLifes()
    {
        PopupManager.Instance.GetPopup<PopupMessages>().UpdateModel(PopupMessages.MessagesMode.SendHearts, "debug");
        PopupManager.Instance.GetPopup<PopupMessages>().Open();
    }

    public void OnGenericError()
    {
        PopupManager.Instance.GetPopup<PopupGenericError>().Open();
    }

    public void OnBragDialogSuccess()
    {
        // LastReward is set to 3 coins before the popup is filled; success and failure differ only
        // in BragMode, both with opponent id "3".
        Inventory.Instance.LastReward = new Inventory.Rewards() { coins = 3 };
        PopupManager.Instance.GetPopup<PopupBragDialog>().UpdateModel(PopupBragDialog.BragMode.BragSuccess, new GameManager.BragContract() { opponentId = "3" });
        PopupManager.Instance.GetPopup<PopupBragDialog>().Open();
    }

    public void OnBragDialogFailure()
    {
        Inventory.Instance.LastReward = new Inventory.Rewards() { coins = 3 };
        PopupManager.Instance.GetPopup<PopupBragDialog>().UpdateModel(PopupBragDialog.BragMode.BragFailure, new GameManager.BragContract() { opponentId = "3" });
        PopupManager.Instance.GetPopup<PopupBragDialog>().Open();
    }

    public void OnAppRator()
    {
        PopupManager.Instance.GetPopup<PopupAppRator>().Open();
    }

    public void OnFeedback()
    {
        PopupManager.Instance.GetPopup<PopupFeedback>().Open();
    }

    public void OnFacebookPromo()
    {
        PopupManager.Instance.GetPopup<PopupFacebookPromo>().Open();
    }

    /// <summary>
    /// episode defaults to 0; the sweep opens 0, 1 and 2.
    /// </summary>
    public void OnEpisodeUnlocked(int episode = 0)
    {
        PopupManager.Instance.GetPopup<PopupEpisodeUnlocked>().UpdateModel(episode);
        PopupManager.Instance.GetPopup<PopupEpisodeUnlocked>().Open();
    }

    public void OnGamerServices()
    {
        PopupManager.Instance.GetPopup<PopupGamerServices>().Open();
    }

    public void OnAlbumGiveaway()
    {
        PopupManager.Instance.GetPopup<PopupAlbumGiveaway>().Open();
    }

    //---------------------------------------------------------------------------
    public void RegisterNotifications()
    {
        NotificationManager.Instance.Register();
    }

    public void Map()
    {
        // Loads the map scene by the name GameManager holds.
        Application.LoadLevel(GameManager.Instance.MAP_SCENE_NAME);
    }

    public void SetTurnsLeftToOne()
    {
        // Both the turn and time counters are set to 1.
        LevelManager.Instance.TurnsLeft = 1;
        LevelManager.Instance.TimeLeft = 1.0f;
    }

    public void SpendLife()
    {
        Inventory.Instance.SpendLives(1);
    }

    public void Spend1000Coins()
    {
        // Clamped at zero, so 300 coins gives max(0, -700) = 0; the new total goes through the
        // debug server call rather than being changed locally.
        GameClient.Instance.DebugPlayerSetCoins(Mathf.Max(0, Inventory.Instance.HardCoinsCount - 1000));
    }

    public void SpendAllCoins()
    {
        GameClient.Instance.DebugPlayerSetCoins(0);
    }

    public void SpendAllBoosters()
    {
        // Walks every BoosterId except Unknown and spends the current count of each.
        var values = Enum.GetValues(typeof(PuzzleData.BoosterId));
        foreach (PuzzleData.BoosterId booster in values)
        {
            if (booster != PuzzleData.BoosterId.Unknown)
            {
                Inventory.Instance.SpendBoosters(booster, Inventory.Instance.GetBoostersCount(booster));
            }
        }
    }

    public void ResetLocalData()
    {
        // DeleteAll also clears DebugPanelActiveTab and KeyMusic. The in-memory inventory and
        // progress are reset afterwards, and GameProgressUpdated is broadcast so listeners can
        // refresh.
        PlayerPrefs.DeleteAll();
        Inventory.Instance.Reset();
        GameProgress.Instance.Reset();
        EventManager.SendSimpleEvent(Events.GameProgressUpdated);
    }

    public void ResetServerData()
    {
        GameClient.Instance.PlayerReset();
    }

    public void UnlockAll()
    {
        // Unlike UnlockUpTo, this does not reload the scene; it raises ServerGameConfigUpdate
        // instead.
        GameManager.Instance.UnlockAllLevels();
        EventManager.SendSimpleEvent(Events.ServerGameConfigUpdate);
    }

    public void UnlockUpTo()
    {
        int num;
        // TryParse leaves num at 0 on empty or bad text; the current scene is then reloaded to
        // show the new unlock state.
        Int32.TryParse(m_unlockUpTo.text, out num);
        GameManager.Instance.UnlockLevelsUpTo(num);
        Application.LoadLevel(Application.loadedLevel);
    }

    public void ThreeStarUpTo()
    {
        int num;
        Int32.TryParse(m_threeStarUpTo.text, out num);

        // Returns on 0, which includes a failed parse, and on values at or past the level count.
        // With 50 levels and num 10, levels up to index min(11, 49) = 11 are unlocked, and indices
        // 0 to 9 get three stars plus their gold-limit score.
        if (num == 0 || num >= GameManager.Instance.m_levels.Count)
            return;

        GameManager.Instance.UnlockLevelsUpTo(Mathf.Min(num + 1, GameManager.Instance.m_levels.Count - 1));

        int index = 0;
        foreach (LevelData level in GameManager.Instance.m_levels)
        {
            if (index < num)
            {
                GameProgress.Instance.SetLevelStars(level.Name, 3);
                GameProgress.Instance.SetLevelScore(level.Name, GameManager.Instance.GetLevelParams(index).m_starLimitGold, false);
            }

            index++;
        }
        // The star total is submitted to the stars leaderboard after all levels are set, then the
        // scene reloads.
        LeaderboardManager.Instance.SubmitScore(LeaderboardManager.STARS_LEADERBOARD_NAME, GameProgress.Instance.CountAllStars());

        Application.LoadLevel(Application.loadedLevel);
    }

    public void Mute()
    {
        // Reads KeyMusic, default 1, flips it and applies it: a stored 1 becomes 0, which sets
        // volume 0 and saves 0; the next call restores volume 1.
        bool muted = PlayerPrefs.GetInt("KeyMusic", 1) == 1;
        muted = (!muted);

        AudioListener.volume = (muted ? 1.0f : 0.0f);
        PlayerPrefs.SetInt("KeyMusic", muted ? 1 : 0);
    }

    public void ToggleMapHud()
    {
        PopupManager.Instance.DebugToggleMapHud();
    }

    public void ToggleNetwork()
    {
        SocialFriends.Instance.NextNetwork();
        UpdateCurrentNetworkButton();
    }

    public void ToggleIsDummyConnected()
    {
        SocialFriends.Instance.IsDummyConnected = !SocialFriends.Instance.IsDummyConnected;
        UpdateIsDummyConnected();
    }

    public void CleanLogs()
    {
        // Emptying the buffer also resets the 20000-character check in the log callback, so
        // exceptions are recorded again.
        stacktrace = string.Empty;
        m_stacktrace.text = stacktrace;
    }

    public void ThrowException()
    {
        // Dereferencing null throws a NullReferenceException, which the log callback from Start
        // appends to the stack trace text.
        GameObject dummy = null;
        dummy.name = "name";
    }

    public void OnAlwaysShowDiscount(GameObject toggle)
    {
        m_alwaysOfferDiscount = toggle.GetComponent<Toggle>().isOn;
    }

    void UpdateCurrentNetworkButton()
    {
        // Writes the label only while the button is active in the hierarchy; a hidden button keeps
        // its old text until a later call finds it active.
        if (m_currentNetworkButton.gameObject.activeInHierarchy)
        {
            m_currentNetworkButton.GetComponentInChildren<Text>().text = "Network : " + SocialFriends.Instance.CurrentSocialNetwork;
        }
    }

    void UpdateIsDummyConnected()
    {
        if (m_isDummyConnectedButton.gameObject.activeInHierarchy)
        {
            m_isDummyConnectedButton.GetComponentInChildren<Text>().text = "Is Dummy Connected : " + (SocialFriends.Instance.IsDummyConnected ? "YES" : "NO");
        }
    }

    public void OneStarLevel()
    {
        CompleteLevel(1);
    }

    public void TwoStarLevel()
    {
        CompleteLevel(2);
    }

    public void ThreeStarLevel()
    {
        CompleteLevel(3);
    }

    public void FailLevel()
    {
        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.DebugLevelFailed();
        }
    }

    /// <summary>
    /// Does nothing when LevelManager.Instance is null. The extra score comes from m_extraScores:
    /// "250" with TwoStarLevel calls DebugLevelComplete(2, 250), and empty text gives 0.
    /// </summary>
    void CompleteLevel(int stars)
    {
        if (LevelManager.Instance != null)
        {
            int num;
            Int32.TryParse(m_extraScores.text, out num);
            LevelManager.Instance.DebugLevelComplete(stars, num);
        }
    }

    public void AddStarsToStarTrackFromMap()
    {
        // int.Parse throws on empty or non-numeric text, so in that case no stars are added and
        // the panel is not toggled.
        int addStars = int.Parse(m_starsInputField.text);
        StarTrackManager.Instance.DebugAddStars(addStars);

        PopupManager.Instance.ToggleDebugPanel();
    }


    public void ServerGiveCoins(GameObject inputField)
    {
        string arg = inputField.GetComponent<InputField>().text;
        // Convert.ToInt32 throws on non-numeric text before any request; this value becomes the
        // new absolute total, whereas the int overload below adds to the current count.
        var coins = System.Convert.ToInt32(arg);
        GameClient.Instance.DebugPlayerSetCoins(coins);
    }

    public void ServerGiveCoins(int coins)
    {
        GameClient.Instance.DebugPlayerSetCoins(Inventory.Instance.HardCoinsCount + coins);
    }

    public void ServerGetStatus()
    {
        // The callback writes either the serialized response or the error name to m_serverOutput.
        GameClient.Instance.PlayerStatus((err, data) =>
            {
                if (err == GameRequestError.None)
                {
                    m_serverOutput.text = JsonFx.Json.JsonWriter.Serialize(data);
                }
                else
                {
                    m_serverOutput.text = err.ToString();
                }
            });
    }

    public void ServerSetFailBuyItem(GameObject toggle)
    {
        GameClient.Instance.IsFailBuyItem = toggle.GetComponent<Toggle>().isOn;
    }

    public void ServerCheckWallet()
    {
        GameClient.Instance.CheckWallet((err, data) =>
            {
            });
    }

    public void ServerResetLevelProgress()
    {
        GameClient.Instance.PlayerResetLevelProgress();
    }

    public void ServerLogWallet()
    {
        // Fetches only when a payment service exists, using the payment service's static success
        // and error handlers.
        if(Hatch.ServicePayment!= null)
        Hatch.ServicePayment.FetchWallet(MilenorPaymentService.OnFetchWalletSuccess, MilenorPaymentService.OnFetchWalletError);
    }

    public void ServerSpinDailyReward()
    {
        // The two spin methods differ only in freeRespin; both show the reply and then request the
        // player status again with no callback.
        const bool freeRespin = false;
        GameClient.Instance.SpinDailyReward(freeRespin, (err, data) =>
            {
                if (err == GameRequestError.None)
                {
                    m_serverOutput.text = JsonFx.Json.JsonWriter.Serialize(data);
                }
                else
                {
                    m_serverOutput.text = err.ToString();
                }
                GameClient.Instance.PlayerStatus();
            });
    }

    public void ServerSpinDailyRewardVideo()
    {
        const bool freeRespin = true;
        GameClient.Instance.SpinDailyReward(freeRespin, (err, data) =>
            {
                if (err == GameRequestError.None)
                {
                    m_serverOutput.text = JsonFx.Json.JsonWriter.Serialize(data);
                }
                else
                {
                    m_serverOutput.text = err.ToString();
                }
                GameClient.Instance.PlayerStatus();
            });
    }

    public void ServerLogConfig()
    {
        m_serverOutput.text = GameConfig.Instance.GetJsonData();
    }

    public void ShowVideoReward()
    {
        StartCoroutine(CoShowVideoReward());
    }

    private IEnumerator CoShowVideoReward()
    {
        // Continues only when a reward video is ready for the heart placement.
        bool isReady = AdsManager.Instance.IsVideoRewardReady(AdsManager.PlacementVideoHeart);
        m_serverOutput.text = "Is video ready: " + isReady;
        if (isReady)
        {
            bool isRewardDone = false;

            // Appends every reward event and marks the wait finished on a confirmed, failed or
            // closed result.
            var onRewardChanged = new Ralriro.ServiceAds.RewardResultHandler((placement, result, voucherId) =>
                {
                    m_serverOutput.text += "[RewardChanged] " + placement + " " + result.ToString() + " " + voucherId + "\n";
                    if (result == Ralriro.Ads.RewardResult.RewardConfirmed || result == Ralriro.Ads.RewardResult.RewardFailed || result == Ralriro.Ads.RewardResult.VideoClosed)
                    {
                        isRewardDone = true;
                    }
                });
            Hatch.ServiceAds.SetRewardResultHandler(onRewardChanged);

            AdsManager.Instance.ShowVideoAd(AdsManager.PlacementVideoHeart, (AdsManager.Result res) =>
                {
                    m_serverOutput.text += "AdsManager RESULT = " + res + "\n";
                });

            // Polls once per frame; if none of those three results arrives, the coroutine keeps
            // waiting and the handler stays installed.
            while (isRewardDone == false)
            {
                yield return null;
            }

            // The handler is cleared only after a final result has arrived.
            Hatch.ServiceAds.SetRewardResultHandler(null);
        }
    }

    /// <summary>
    /// Assigned before the registration callback runs, so later presses return early whether or not
    /// the first registration succeeded; the callback writes the device model or "Failed!" to the
    /// given object's Text.
    /// </summary>
    private Ralriro.TestDevice m_ralriroTestDevice = null;
    public void ServerRegisterTestDevice(GameObject textName)
    {
        if (m_ralriroTestDevice != null)
        {
            return;
        }
        string name = SystemInfo.deviceModel;

        m_ralriroTestDevice = new Ralriro.TestDevice(Hatch.ServiceIdentity);
        m_ralriroTestDevice.RegisterDevice(name, (isOk) =>
            {
                textName.GetComponent<Text>().text = (isOk == true ? name : "Failed!");
            });
    }

    public void ServerClaimAllGifts()
    {
    }

    public void ServerShowHatchData()
    {
        m_serverOutput.text = "Friends\n" + s_lastHatchFriendsData + "\nLeaderboard\n" + s_lastHatchLeaderboardData;
    }

    public void ServerResetAchievements()
    {
        AchievementManager.Instance.ResetAchievements();
    }

    public void SendGift()
    {
        // Sends one SEND_HEART message to id "2000" with an empty extra string, shows the reply,
        // then refreshes the player status.
        GameClient.Instance.MessageFriend("2000", "SEND_HEART", 1, string.Empty, (err, data) =>
            {
                if (err == GameRequestError.None)
                {
                    m_serverOutput.text = JsonFx.Json.JsonWriter.Serialize(data);
                }
                else
                {
                    m_serverOutput.text = err.ToString();
                }
                GameClient.Instance.PlayerStatus();
            });
    }

    public void ConfigToggleShadows()
    {
        // FindObjectsOfType returns only active lights. Each directional light flips between None
        // and Hard; a light with Soft shadows counts as not None and becomes None.
        Light[] lights = GameObject.FindObjectsOfType<Light>();
        foreach (Light l in lights)
        {
            if (l.type == LightType.Directional)
            {
                l.shadows = l.shadows == LightShadows.None ? LightShadows.Hard : LightShadows.None;
            }
        }
    }
}
