/*
 * Builds the first scene's popup canvas. Manager creates the canvas root, then the HUDs, overlays,
 * debug panels and camera, and stores each in a PopupManager field; Prefabs builds one detached
 * prefab per popup class. Every popup and list row passes through the same steps in order. A
 * per-class setup sets any outlets it needs to be specific, then Fill gives each outlet still
 * empty a generated child, then Wire binds button handlers from a space-separated spec, then Rects
 * runs. Handlers are looked up by name through reflection, so a handler name that matches no
 * method throws while the canvas is built.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// What the first scene's PopupManager canvas holds: one prefab per popup class with its outlets
/// and wired buttons, the overlays (the curtain with the loading screen), the top and bottom HUDs
/// with the star track, the debug panels, build info and popup camera.
/// </summary>
public static class Popups
{
	/// <summary>
	/// The portrait reference size is used three times: for the root's size, for the CanvasScaler's
	/// reference resolution and for the popup camera's orthographic size.
	/// </summary>
	const float Width = 1080f, Height = 1920f;

	/// <summary>The PopupManager canvas (tagged HUDCanvas), built as its scene object.</summary>
	public static PopupManager Manager()
	{
		GameObject root = Ui("PopupManager", null);
		root.tag = "HUDCanvas";
		((RectTransform)root.transform).sizeDelta = new Vector2(Width, Height);
		root.AddComponent<Canvas>();
		root.AddComponent<CanvasScaler>().referenceResolution = new Vector2(Width, Height);
		Transform t = root.transform;

		// The manager is added before the panels and HUDs because the debug toggle buttons below
		// bind to its instance methods.
		PopupManager manager = root.AddComponent<PopupManager>();
		HudTop hudTop = TopHud(t);
		GameObject hudBottom = BottomHud(t);
		Transform popupsRoot = Ui("Popups", t).transform;
		Scene.Set(manager, "m_overlayGray", Overlay("OverlayGray", t, PopupManager.OverlayType.Gray, 0.7f));
		// The dynamic overlay has the same type and alpha as the gray one but sits in its own
		// field; popups marked by Stacked use it.
		Scene.Set(manager, "m_dynamicOverlay", Overlay("OverlayDynamic", t, PopupManager.OverlayType.Gray, 0.7f));
		Scene.Set(manager, "m_overlayInvisible", Overlay("OverlayInvisible", t, PopupManager.OverlayType.Invisible, 0f));
		Scene.Set(manager, "m_overlayServerInteraction", Overlay("OverlayServerInteraction", t, PopupManager.OverlayType.ServerInteraction, 0.5f));
		Scene.Set(manager, "m_overlayPleaseWait", Overlay("OverlayPleaseWait", t, PopupManager.OverlayType.PleaseWait, 0.5f));
		Scene.Set(manager, "m_overlayCurtain", Curtain(t));
		Scene.Set(manager, "m_debugPanel", Panel<DebugPanel>("DebugPanel", t));
		Scene.Set(manager, "m_debugNetworkPanel", Panel<DebugNetworkPanel>("DebugNetworkPanel", t));
		Scene.Set(manager, "m_buttonToggleDebugPanel", NewButton("ToggleDebugPanel", t, manager.ToggleDebugPanel).gameObject);
		Scene.Set(manager, "m_buttonToggleDebugNetworkPanel", NewButton("ToggleDebugNetworkPanel", t, manager.ToggleDebugNetworkPanel).gameObject);
		Scene.Set(manager, "m_buildInfo", Ui("BuildInfo", t, typeof(BuildVersionText)));
		Scene.Set(manager, "m_popupsRoot", popupsRoot);
		Scene.Set(manager, "m_bottomHud", hudBottom);
		Scene.Set(manager, "m_hudTop", hudTop);
		// The popup prefabs come from Engine.NewPrefab and are not parented under popupsRoot; the
		// manager only holds them in a list.
		Scene.Set(manager, "m_popupPrefabs", Prefabs());
		Scene.Set(manager, "m_openCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		Scene.Set(manager, "m_closeCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
		// Rects runs after the HUDs, overlays and panels exist, so it reaches all of their nodes.
		// The camera and EventSystem nodes are created after this pass.
		Rects(t);

		Camera camera = Scene.Node("PopupCamera", t).AddComponent<Camera>();
		camera.orthographic = true;
		// 1920 / 200 = 9.6 is half the view height in world units, so the 1920-pixel canvas spans
		// 19.2 units, which is 100 pixels per unit.
		camera.orthographicSize = Height / 200f;
		camera.depth = 10f;
		camera.transform.localPosition = new Vector3(0f, 0f, -10f);
		Scene.Set(manager, "m_popupCamera", camera);
		Scene.Add<EventSystem>(Scene.Node("EventSystem", t)).gameObject.AddComponent<StandaloneInputModule>();
		// Called last, after every explicit Scene.Set above has put its value in place.
		Scene.Fill(manager);
		return manager;
	}

	/// <summary>One prefab per popup class: outlets, settings and the buttons' handlers.</summary>
	static List<GameObject> Prefabs()
	{
		// Each entry is a button spec in Wire's grammar plus an optional setup that runs before
		// Fill; an empty spec wires no buttons.
		return new List<GameObject>
		{
			Popup<PopupAlbumGiveaway>("Claim CloseAndPostpone CloseAndDecline", Online),
			Popup<PopupAppRator>("OnFun OnNotFun OnPostpone"),
			Popup<PopupAreYouSure>("OnYes Close"),
			Popup<PopupBragDialog>("m_buttonOk:OnButtonOk m_buttonClaim:OnButtonClaim m_buttonBrag:OnButtonBrag m_buttonClose:Close"),
			Popup<PopupBuyBooster>("OnBuy OnClose"),
			Popup<PopupCharacterChallenge>(""),
			Popup<PopupComingSoon>("Close"),
			Popup<PopupCredits>("OnEula OnPrivacy Close", p => Scene.Set(p, "m_credits", Ui<Text>("Credits", p.transform, x => x.text = "{0}"))),
			Popup<PopupCytavikNews>("Close"),
			Popup<PopupDailyReward>("m_buttonSpin:OnSpin m_buttonSpinVideo:OnSpinVideo m_buttonClose:Close m_wheel:OnMouseDown", Online),
			Popup<PopupEpisodeUnlocked>("Tweet Close", p => Scene.Set(p, "m_backgroundColors", new List<Color> { new Color(0.9f, 0.6f, 0.3f), new Color(0.5f, 0.3f, 0.7f), new Color(0.3f, 0.7f, 0.4f), new Color(0.9f, 0.8f, 0.3f) })),
			Popup<PopupExtraBoosterOrTurns>("OnBuy Close"),
			Popup<PopupFacebookPromo>("OnConnect CloseAndPostpone"),
			Popup<PopupFeedback>("m_buttonSend:OnSend OnPostpone", p =>
			{
				// A custom setup replaces the single action argument, so the internet flag has to
				// be set from inside it.
				Online(p);
				// The feedback text starts empty, so Send starts off until OnInputValueChanged.
				Scene.Set(p, "m_buttonSend", Ui<Button>("ButtonSend", p.transform, b => b.interactable = false));
				InputField input = Ui<InputField>("InputFeedback", p.transform);
				input.textComponent = Ui<Text>("TextFeedback", input.transform);
				Scene.Set(p, "m_textFeedback", input.textComponent);
				// InputChanged is private and static, so it is looked up with NonPublic and
				// Static.
				MethodInfo relay = typeof(Popups).GetMethod("InputChanged", BindingFlags.NonPublic | BindingFlags.Static);
				// Binding the delegate to p fills InputChanged's first parameter, which leaves a
				// UnityAction<string> that takes only the text. Each copy of the prefab therefore
				// calls its own popup.
				input.onValueChange.AddListener((UnityAction<string>)Delegate.CreateDelegate(typeof(UnityAction<string>), p, relay));
			}),
			Popup<PopupFirstRankTutorial>("Close"),
			Popup<PopupGamerServices>("OnAchievements OnLeaderboards Close"),
			Popup<PopupGenericError>("Close", Stacked),
			Popup<PopupLeaderboard>("ConnectToFacebook InviteFriends", p =>
			{
				// The list rows are separate prefabs held in fields of the popup; they are not
				// children of it.
				Scene.Set(p, "m_leaderboardItemPrefab", Row<LeaderboardItem>("LeaderboardItem", "m_buttonSendLife:SendLife m_buttonBrag:Brag").gameObject);
				Scene.Set(p, "m_leaderboardShakiraPrefab", Row<ShakiraItem>("ShakiraItem", "").gameObject);
			}),
			Popup<PopupLevelBrief>("", p =>
			{
				Scene.Set(p, "m_openedDuration", 2.5f);
				// Here the Text is also stored in m_challengeText. PopupLevelInfo below keeps only
				// the listener and does not store the Text.
				Scene.Set(p, "m_challengeText", Localized("ChallengeText", p.transform, p.SetChallengeText));
			}),
			Popup<PopupLevelComplete>("OnDone OnRetry", p =>
			{
				// Many creates three children by default, named Star1 to Star3, StarEffect1 to
				// StarEffect3 and so on.
				Scene.Set(p, "m_starImages", Many<Image>("Star", p.transform));
				Scene.Set(p, "m_starEffects", Many<ParticleSystem>("StarEffect", p.transform));
				Scene.Set(p, "m_starShines", Many<Image>("StarShine", p.transform));
				Scene.Set(p, "m_newHighscoreLabel", Ui("NewHighscore", p.transform, typeof(Animator)));
				Scene.Set(p, "m_newHighscoreLabelEffectRays", Ui("NewHighscoreRays", p.transform, typeof(Image), typeof(Animator)).GetComponent<Animator>());
			}),
			Popup<PopupLevelFailed>("OnRestart OnDone"),
			Popup<PopupLevelInfo>("m_playButton:OnPlay m_closeButton:OnClose", p =>
			{
				// The level's start shows over the curtain (its episode's background and the
				// loading screen), which stays up until the level scene has loaded.
				Scene.Set(p, "m_overlayType", PopupManager.OverlayType.Curtain);
				Scene.Set(p, "m_stars", Many<Image>("Star", p.transform));
				// The returned Text is discarded; SetChallengeText still receives it through the
				// TextLocale listener.
				Localized("ChallengeText", p.transform, p.SetChallengeText);
			}),
			Popup<PopupLevelPause>("OnContinue OnGiveUp", p =>
			{
				Scene.Set(p, "m_buttonMute", Mute("ButtonMusic", p.transform, MuteButton.Channel.Music));
				Scene.Set(p, "m_buttonMuteSfx", Mute("ButtonSfx", p.transform, MuteButton.Channel.Sfx));
			}),
			Popup<PopupMainMenuPromo>("HandleAdClick Close", p => Scene.Set(p, "m_rawImage", Ui("Image", p.transform, typeof(RawImage), typeof(AspectRatioFitter)).GetComponent<RawImage>())),
			Popup<PopupMessages>("GoToSendLives Connect m_buttonSend:SendRequests Close", p =>
			{
				// Passing true makes Row move everything built under the row into an
				// EnableOnVisible "Content" child.
				Scene.Set(p, "m_messageItemPrefab", Row<MessageItem>("MessageItem", "m_buttonAccept:Accept", null, true).gameObject);
				Scene.Set(p, "m_messageBragItemPrefab", Row<MessageBragItem>("MessageBragItem", "m_buttonAcceptBrag:AcceptBrag m_buttonDeclineBrag:DeclineBrag", null, true).gameObject);
				// The toggle is created in the setup, before Fill, so the row's m_toggle is
				// already set and Fill does not generate a second one.
				Scene.Set(p, "m_heartRequestItemPrefab", Row<HeartRequestItem>("HeartRequestItem", "", h =>
				{
					Toggle toggle = Ui<Toggle>("Toggle", h.transform);
					OnToggle(toggle, h);
					Scene.Set(h, "m_toggle", toggle);
				}));
				// Select-all acts on the player's click only: the popup turning it off (a friend
				// unselected) leaves the other friends selected.
				Toggle selectAll = Ui<Toggle>("ToggleSelectAll", p.transform);
				// Toggle and Button share one object; the click flips the toggle through Flip and
				// then calls OnSelectAll. The listeners run in the order they were added, so
				// OnSelectAll sees the state after the flip.
				Button click = selectAll.gameObject.AddComponent<Button>();
				click.onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), selectAll, typeof(Popups).GetMethod("Flip", BindingFlags.NonPublic | BindingFlags.Static)));
				click.onClick.AddListener(p.OnSelectAll);
				Scene.Set(p, "m_toggleSelectAll", selectAll);
			}),
			Popup<PopupNotEnoughCoins>("GoToShop OnClose", Stacked),
			Popup<PopupNotifications>("EnableNotifications Later"),
			Popup<PopupOutOfHearts>("m_buttonRefillForVideo:RefillHeartsForFree m_buttonAskFriends:AskFriends RefillHeartsForCoins OnCloseButton"),
			Popup<PopupOutOfTurns>("m_closeButton:OnCloseButton m_buttonBundle:OnBuyTurnsAndBooster OnBuyTurns OnBuyTime OnBuyTimeAndBooster"),
			Popup<PopupRankReward>("m_buttonClaim:ClaimReward", p =>
			{
				// Many returns an array, and it is copied into a List for this field.
				Scene.Set(p, "m_rankRewardItems", new List<StarTrackRewardItemUI>(Many<StarTrackRewardItemUI>("Reward", p.transform)));
				Scene.Set(p, "m_rewardsBackground", Ui("RewardsBackground", p.transform, typeof(Image), typeof(Animator)).transform);
			}),
			Popup<PopupSettings>("m_buttonConnect:ConnectToFacebook m_buttonDisconnect:DisconnectFromFacebook m_buttonGiftCodes:AlbumGiveaway HowToPlay Close", p =>
			{
				Scene.Set(p, "m_buttonSound", Mute("ButtonMusic", p.transform, MuteButton.Channel.Music));
				Scene.Set(p, "m_buttonSoundSfx", Mute("ButtonSfx", p.transform, MuteButton.Channel.Sfx));
			}),
			Popup<PopupShop>("OnClose", p =>
			{
				Online(p);
				Stacked(p);
				// ":OnClick" has its colon at index 0, so the button's own root object receives
				// the Button and the handler.
				Scene.Set(p, "m_productButtonPrefab", Row<ShopProductButton>("ShopProductButton", ":OnClick", b =>
					Scene.Set(b, "m_icons", new[] { Scene.BlankSprite, Scene.BlankSprite, Scene.BlankSprite, Scene.BlankSprite })));
			}),
		};
	}

	static void Online(PopupBase popup)
	{
		Scene.Set(popup, "m_isInternetRequired", true);
	}

	/// <summary>Popups that open over another popup dim it with the dynamic overlay put between them.</summary>
	static void Stacked(PopupBase popup)
	{
		Scene.Set(popup, "m_isUsingDynamicOverlay", true);
	}

	/// <summary>
	/// The setup runs before Fill, and Fill only replaces null outlets, so anything the setup
	/// assigned survives. Wire comes after Fill because "m_field:Handler" entries read the field's
	/// value.
	/// </summary>
	static GameObject Popup<T>(string buttons, Action<T> set = null) where T : PopupBase
	{
		GameObject root = Engine.NewPrefab(typeof(T).Name);
		root.AddComponent<RectTransform>();
		T popup = root.AddComponent<T>();
		if (set != null)
		{
			set(popup);
		}
		Fill(popup);
		Wire(popup, buttons);
		// Runs last so that it also reaches the nodes that Fill and Wire added.
		Rects(root.transform);
		return root;
	}

	/// <summary>A list row or button prefab; inbox rows keep their content under child 0, which shows only while in view.</summary>
	static T Row<T>(string name, string buttons, Action<T> set = null, bool enableOnVisible = false) where T : Component
	{
		GameObject root = Engine.NewPrefab(name);
		root.AddComponent<RectTransform>().sizeDelta = new Vector2(900f, 200f);
		T row = root.AddComponent<T>();
		// Content is created before the setup and Fill run, so it is child 0 and everything added
		// later has an index of 1 or more.
		Transform content = enableOnVisible ? Ui("Content", root.transform, typeof(EnableOnVisible)).transform : null;
		if (set != null)
		{
			set(row);
		}
		Fill(row);
		// Child 1 is moved repeatedly until Content is the only child left. Wire runs after this,
		// so a button it creates for a bare handler name stays beside Content rather than inside
		// it.
		while (content != null && root.transform.childCount > 1)
		{
			root.transform.GetChild(1).SetParent(content, false);
		}
		Wire(row, buttons);
		Rects(root.transform);
		return row;
	}

	static HudTop TopHud(Transform parent)
	{
		HudTop hud = Ui<HudTop>("HudTop", parent);
		Transform t = hud.transform;
		// All three counters are 300 by 120 and are anchored at (0, 120).
		RectTransform stars = Counter("StarsCounter", t), lives = Counter("LivesCounter", t), coins = Counter("CoinsCounter", t);
		Scene.Set(hud, "m_starsCounter", stars);
		Scene.Set(hud, "m_starsCounterText", Ui<Text>("StarsText", stars).rectTransform);
		Scene.Set(hud, "m_starTrack", StarTrack(stars).transform);
		Scene.Set(hud, "m_lifesCounter", lives);
		// The lives text's LifeCounter is not stored on the HUD and is not passed through Fill,
		// unlike the coins text below.
		Ui("LivesText", lives, typeof(LifeCounter));
		Scene.Set(hud, "m_textLifeTimer", Ui<Text>("LifeTimer", lives));
		Scene.Set(hud, "m_addHeartsButton", NewButton("AddHearts", lives, hud.OpenLifeShop));
		Scene.Set(hud, "m_coinsCounter", coins);
		Fill(Ui("CoinsText", coins, typeof(CoinsCounter)).GetComponent<CoinsCounter>());
		Scene.Set(hud, "m_addCoinsButton", NewButton("AddCoins", coins, hud.OpenShop));
		Scene.Set(hud, "m_openShopButton", NewButton("Shop", t, hud.OpenShop));
		// Fill runs last, so only the HUD outlets not set above get generated children.
		return Fill(hud);
	}

	static RectTransform Counter(string name, Transform parent)
	{
		RectTransform counter = Ui(name, parent).GetComponent<RectTransform>();
		counter.sizeDelta = new Vector2(300f, 120f);
		counter.anchoredPosition = new Vector2(0f, 120f);
		return counter;
	}

	/// <summary>The star track under the stars counter: a mask over the item column and its open/close button.</summary>
	static StarTrackManager StarTrack(Transform parent)
	{
		// The item prefab is built first; its CanvasGroup and Animator sit on the row's root
		// object rather than on children.
		StarTrackItem item = Row<StarTrackItem>("StarTrackItem", "", i =>
		{
			Scene.Set(i, "m_canvasGroup", i.gameObject.AddComponent<CanvasGroup>());
			Scene.Set(i, "m_animator", i.gameObject.AddComponent<Animator>());
		});
		StarTrackManager track = Ui<StarTrackManager>("StarTrack", parent);
		RectTransform mask = Ui("Mask", track.transform).GetComponent<RectTransform>();
		// The mask is 300 by 400, and the item container is its child, so the items are clipped to
		// that area.
		mask.sizeDelta = new Vector2(300f, 400f);
		Scene.Set(track, "m_starTrackMask", mask);
		Scene.Set(track, "m_itemContainer", Ui("Items", mask));
		Scene.Set(track, "m_openCloseButton", NewButton("OpenClose", track.transform, track.ToggleOpenClose));
		Scene.Set(track, "m_starTrackItemPrefab", item.gameObject);
		return Fill(track);
	}

	static GameObject BottomHud(Transform parent)
	{
		HudBottom hud = Ui<HudBottom>("HudBottom", parent);
		Transform t = hud.transform;
		Scene.Set(hud, "m_connectToFacebookButton", NewButton("ConnectToFacebook", t, hud.ConnectToFacebook));
		Scene.Set(hud, "m_inviteFriendsButton", NewButton("InviteFriends", t, hud.InviteFriends));
		Scene.Set(hud, "m_dailyRewardImage", NewButton("DailyReward", t, hud.OpenDailyReward).GetComponent<Image>());
		Button inbox = NewButton("Inbox", t, hud.OpenInbox);
		GameObject counter = Ui("MailboxCounter", inbox.transform);
		Scene.Set(hud, "m_mailboxCounterContainer", counter);
		Scene.Set(hud, "m_mailboxCounter", Ui<Text>("Count", counter.transform));
		Button gamer = NewButton("GamerServices", t, hud.OpenGamerServices);
		Scene.Set(hud, "m_gamerServiceButton", gamer);
		Scene.Set(hud, "m_gamerServiceIcon", Ui<Image>("Icon", gamer.transform));
		NewButton("Settings", t, hud.OpenSettings);
		NewButton("Achievements", t, hud.OpenAchievements);
		// The two Twitter buttons differ only in which flag they set: one for the not-logged-in
		// state, the other for a guest or user who is logged in.
		Scene.Set(NewButton("ConnectToTwitter", t, hud.ConnectToTwitter).gameObject.AddComponent<TwitterButton>(), "m_isNotLoggedIn", true);
		Scene.Set(NewButton("OpenTwitter", t, hud.OpenTwitter).gameObject.AddComponent<TwitterButton>(), "m_isGuestOrUserLoggedIn", true);
		return Fill(hud).gameObject;
	}

	static OverlayBase Overlay(string name, Transform parent, PopupManager.OverlayType type, float maxAlpha)
	{
		// Every overlay starts inactive with an Image, and its OverlayBase gets that Image, its
		// fade times and its maximum alpha.
		GameObject go = Ui(name, parent, typeof(Image));
		go.SetActive(false);
		return Scene.Add<OverlayBase>(go, o =>
		{
			Scene.Set(o, "m_overlayType", type);
			Scene.Set(o, "m_overlay", go.GetComponent<Image>());
			Scene.Set(o, "m_fadeInDuration", 0.3f);
			Scene.Set(o, "m_fadeOutDuration", 0.3f);
			Scene.Set(o, "m_maxAlpha", maxAlpha);
		});
	}

	/// <summary>
	/// The curtain overlay with the loading screen: one content child (a CanvasGroup) holding the
	/// world info and the power-up hints, one of which shows per load.
	/// </summary>
	static OverlayBase Curtain(Transform parent)
	{
		// The curtain's maximum alpha of 1 makes it fully opaque, unlike the 0.7 and 0.5 overlays.
		OverlayBase curtain = Overlay("OverlayCurtain", parent, PopupManager.OverlayType.Curtain, 1f);
		Transform content = Ui("Content", curtain.transform, typeof(CanvasGroup)).transform;
		GameObject world = Ui("WorldInfo", content);
		List<LoadingScreen.PowerupInfo> hints = new List<LoadingScreen.PowerupInfo>();
		string[] boosters = { "PRISMATIC", "GOLDEN_HAMMER", "MIDAS_TOUCH" };
		for (int i = 0; i < boosters.Length; i++)
		{
			GameObject hint = Ui("Hint" + boosters[i], content, typeof(Image));
			// Builds terms such as "TID_BOOSTER_PRISMATIC_DESCR" from the booster names.
			Scene.Set(Ui<Text>("Text", hint.transform).gameObject.AddComponent<TextLocale>(), "m_term", "TID_BOOSTER_" + boosters[i] + "_DESCR");
			// The appearing levels come from i + 1: PRISMATIC gets 1, GOLDEN_HAMMER 2 and
			// MIDAS_TOUCH 3.
			hints.Add(new LoadingScreen.PowerupInfo { m_powerup = hint, m_appearingLevel = i + 1 });
		}
		List<LoadingScreen.WorldInfo> worlds = new List<LoadingScreen.WorldInfo>();
		foreach (string title in new[] { "WORLD_1", "BARCELONA", "TAJ_MAHAL", "ELDORADO" })
		{
			// Each world builds two terms; "WORLD_1", for example, gives "TID_TITLE_WORLD_1" and
			// "TID_NEW_WORLD_WORLD_1".
			worlds.Add(new LoadingScreen.WorldInfo { m_worldTitleTID = "TID_TITLE_" + title, m_worldGemSprite = Scene.BlankSprite, m_worldGemDescriptionTID = "TID_NEW_WORLD_" + title });
		}
		Scene.Add<LoadingScreen>(curtain.gameObject, l =>
		{
			Scene.Set(l, "m_worldInfo", world);
			Scene.Set(l, "m_worldTitle", Ui<Text>("Title", world.transform));
			Scene.Set(l, "m_worldGemSprite", Ui<Image>("Gem", world.transform));
			Scene.Set(l, "m_worldGemDescription", Ui<Text>("Description", world.transform));
			Scene.Set(l, "m_worldInfos", worlds);
			Scene.Set(l, "m_powerupInfos", hints);
		});
		return curtain;
	}

	/// <summary>
	/// A debug panel with a button for each of its handlers, grouped in tabs. The debug panel's tab
	/// bar activates each tab; handlers that take an object get it from the control beside them
	/// (the typed amount, a switch, the label the answer goes to).
	/// </summary>
	static T Panel<T>(string name, Transform parent) where T : MonoBehaviour
	{
		T panel = Ui<T>(name, parent);
		Transform tabs = Ui("Tabs", panel.transform).transform;
		DebugPanel debug = panel as DebugPanel;
		if (debug != null)
		{
			// Each config button prefab is a Button with a Text child.
			GameObject prefab = Engine.NewPrefab("ConfigButton");
			prefab.AddComponent<RectTransform>();
			prefab.AddComponent<Button>();
			Ui<Text>("Text", prefab.transform);
			Transform configs = Ui("ConfigsPanel", tabs).transform;
			Transform cheats = Ui("Cheats", tabs).transform;
			Scene.Set(panel, "m_panelsRoot", tabs);
			Scene.Set(panel, "m_tabPanel", Ui("TabBar", tabs).transform);
			Scene.Set(panel, "m_configsButtonPrefab", prefab);
			Scene.Set(panel, "m_configsButtonParent", Ui("Configs", configs).transform);
			Scene.Set(panel, "m_configsCurrentConfigId", Ui<Text>("ConfigId", configs));
			Scene.Set(panel, "m_configsConfigText", Ui<Text>("ConfigText", configs));
			// These two handlers get explicit buttons with labels, and the reflection loop skips
			// them so they are not wired twice.
			Scene.Set(panel, "m_currentNetworkButton", Labelled(NewButton("CurrentNetwork", cheats, debug.ToggleNetwork)));
			Scene.Set(panel, "m_isDummyConnectedButton", Labelled(NewButton("IsDummyConnected", cheats, debug.ToggleIsDummyConnected)));
		}
		// DeclaredOnly limits the search to methods declared on T itself; public methods inherited
		// from base classes are left out.
		foreach (MethodInfo method in typeof(T).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
		{
			ParameterInfo[] parameters = method.GetParameters();
			// Methods that are not void and special-name methods such as property accessors are
			// skipped.
			if (method.ReturnType != typeof(void) || method.IsSpecialName || debug != null && (method.Name == "ToggleNetwork" || method.Name == "ToggleIsDummyConnected"))
			{
				continue;
			}
			// The tab is chosen from the method name: "Server..." goes to Server, "On" followed by
			// an upper-case letter goes to Popups, and everything else, including "Online...",
			// goes to Cheats.
			string tab = method.Name.StartsWith("Server") ? "Server" : method.Name.StartsWith("On") && char.IsUpper(method.Name[2]) ? "Popups" : "Cheats";
			// An existing tab is reused, so the Cheats node made above for DebugPanel is not
			// duplicated.
			Transform tabRoot = tabs.Find(tab) ?? Ui(tab, tabs).transform;
			if (parameters.Length == 0)
			{
				// A bare name in Wire creates a button under the tab.
				Wire(panel, method.Name, tabRoot);
			}
			else if (parameters.Length == 1 && parameters[0].HasDefaultValue)
			{
				// The method is copied into a local so that each lambda invokes its own handler;
				// the parameter's default value is passed as the argument.
				MethodInfo handler = method;
				NewButton(method.Name, tabRoot, () => handler.Invoke(panel, new[] { parameters[0].DefaultValue }));
			}
			else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(GameObject) && method.Name != "ActivateTab")
			{
				MethodInfo handler = method;
				if (parameters[0].Name == "toggle")
				{
					Toggle toggle = Ui<Toggle>("Toggle" + method.Name, tabRoot);
					// A parameter named "toggle" receives the Toggle's own object on every change
					// of value.
					toggle.onValueChanged.AddListener(on => handler.Invoke(panel, new object[] { toggle.gameObject }));
					continue;
				}
				// value is assigned after the button exists, but the lambda captures the variable,
				// so a click passes whatever it holds by then.
				GameObject value = null;
				Button button = NewButton(method.Name, tabRoot, () => handler.Invoke(panel, new object[] { value }));
				// An "inputField" parameter gets an InputField sibling named "<Method>Amount"; any
				// other GameObject parameter gets the button's label Text.
				value = parameters[0].Name == "inputField" ? Ui(method.Name + "Amount", tabRoot, typeof(InputField)) : Ui<Text>("Text", button.transform).gameObject;
			}
		}
		if (debug != null)
		{
			// Walks every tab created above except the TabBar itself and gives each one a bar
			// button. panelOfTab is declared per iteration, so each button activates its own tab.
			foreach (Transform tab in tabs)
			{
				GameObject panelOfTab = tab.gameObject;
				if (tab.name != "TabBar")
				{
					NewButton("Tab" + tab.name, tabs.Find("TabBar"), () => debug.ActivateTab(panelOfTab));
				}
			}
		}
		return Fill(panel);
	}

	static Button Labelled(Button button)
	{
		Ui<Text>("Text", button.transform);
		return button;
	}

	/// <summary>A sound switch: a button whose MuteButton shows and toggles its channel.</summary>
	static Button Mute(string name, Transform parent, MuteButton.Channel channel)
	{
		GameObject go = Ui(name, parent, typeof(Image), typeof(Button));
		MuteButton mute = Scene.Add<MuteButton>(go, m =>
		{
			Scene.Set(m, "m_channel", channel);
			Scene.Set(m, "m_icon", go.GetComponent<Image>());
		});
		// Clicks are routed to MuteButton.OnClick.
		go.GetComponent<Button>().onClick.AddListener(mute.OnClick);
		return go.GetComponent<Button>();
	}

	/// <summary>A text whose TextLocale hands it to the popup's SetChallengeText on each refresh.</summary>
	static Text Localized(string name, Transform parent, UnityAction<Text> onLocalize)
	{
		Text text = Ui<Text>(name, parent);
		TextLocale locale = text.gameObject.AddComponent<TextLocale>();
		// Runs before the m_onLocalize event is read from the TextLocale.
		Scene.Fill(locale);
		((TextLocale.LocalizeEvent)Scene.Get(locale, "m_onLocalize")).AddListener(onLocalize);
		return text;
	}

	// Toggles and input fields call a handler with no argument, as a persistent call of their event would;
	// the delegate is closed over the target, so a copy of the prefab calls its own target.
	static void ToggleChanged(HeartRequestItem item, bool on) { item.OnToggleChanged(); }
	/// <summary>
	/// The select-all click flips the toggle's state, because the toggle itself is not the clicked
	/// control.
	/// </summary>
	static void Flip(Toggle toggle) { toggle.isOn = !toggle.isOn; }
	static void InputChanged(PopupFeedback popup, string text) { popup.OnInputValueChanged(); }

	static void OnToggle<T>(Toggle toggle, T target)
	{
		// The overload is chosen by parameter types, so T has to match a ToggleChanged signature;
		// only HeartRequestItem does.
		MethodInfo relay = typeof(Popups).GetMethod("ToggleChanged", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(T), typeof(bool) }, null);
		toggle.onValueChanged.AddListener((UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), target, relay));
	}

	/// <summary>
	/// Wires buttons to the target's public handlers: "m_field:Handler" uses the outlet's object
	/// (a Button is added when it has none), ":Handler" the target's own object, and "Handler" a new
	/// button child named after it.
	/// </summary>
	static void Wire(Component target, string spec, Transform parent = null)
	{
		// Entries are split on spaces with empty entries removed, so extra spaces are harmless and
		// "" wires nothing.
		foreach (string entry in spec.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int colon = entry.IndexOf(':');
			// Without a colon, IndexOf returns -1, so Substring(0) keeps the whole entry as the
			// method name.
			string method = entry.Substring(colon + 1);
			// Resolves the named method on the target and throws if it does not fit a no-argument
			// UnityAction.
			UnityAction call = (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, method);
			// A bare name gets a new button under the given parent, or under the target itself
			// when no parent is given.
			if (colon < 0)
			{
				NewButton(method, parent ?? target.transform, call);
				continue;
			}
			// With a leading colon the target is the outlet. Otherwise the named field is read;
			// "m_wheel:OnMouseDown", for example, wires the wheel's object.
			object outlet = colon == 0 ? target : Scene.Get(target, entry.Substring(0, colon));
			// The field may hold either a GameObject or a component; a component is resolved to
			// its object.
			GameObject go = outlet is GameObject ? (GameObject)outlet : ((Component)outlet).gameObject;
			(go.GetComponent<Button>() ?? go.AddComponent<Button>()).onClick.AddListener(call);
		}
	}

	public static Button NewButton(string name, Transform parent, UnityAction call)
	{
		// The button's object is named "Button" plus the name and carries an Image.
		Button button = Ui("Button" + name, parent, typeof(Image)).AddComponent<Button>();
		button.onClick.AddListener(call);
		return button;
	}

	/// <summary>
	/// Scene.Fill, after giving each empty outlet of a game UI class a child with that component,
	/// filled in turn (an AvatarSprite gets an Image beside it).
	/// </summary>
	static T Fill<T>(T component) where T : Component
	{
		// Walks up the class chain and stops before MonoBehaviour, so serialized fields of base
		// classes are visited too; DeclaredOnly keeps each field from being visited twice.
		for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type outlet = field.FieldType;
				// Only fields that are public or marked SerializeField, whose type is a
				// MonoBehaviour subclass in the global namespace and which are still null qualify.
				// UnityEngine.UI types such as Button and Text are in a namespace and fail this
				// test.
				if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && outlet.IsSubclassOf(typeof(MonoBehaviour)) && outlet.Namespace == null && (Component)field.GetValue(component) == null)
				{
					// The child's name drops the field's first two characters, so "m_starTrack"
					// becomes "starTrack".
					GameObject go = Ui(field.Name.Substring(2), component.transform, outlet == typeof(AvatarSprite) ? typeof(Image) : null);
					// The new component is filled recursively, so its own empty outlets get
					// children as well.
					field.SetValue(component, Fill(go.AddComponent(outlet)));
				}
			}
		}
		Scene.Fill(component);
		return component;
	}

	static T[] Many<T>(string name, Transform parent, int count = 3) where T : Component
	{
		T[] items = new T[count];
		for (int i = 0; i < count; i++)
		{
			// Items are named name1 to nameN, and each one passes through Fill.
			items[i] = Fill(Ui(name + (i + 1), parent, typeof(T)).GetComponent<T>());
		}
		return items;
	}

	/// <summary>A UI node (RectTransform) with the given components.</summary>
	static GameObject Ui(string name, Transform parent, params Type[] components)
	{
		GameObject go = Scene.Node(name, parent);
		go.AddComponent<RectTransform>();
		foreach (Type type in components)
		{
			// Null entries are skipped, so callers can pass a conditional type, as Fill does for
			// non-avatar outlets.
			if (type != null)
			{
				go.AddComponent(type);
			}
		}
		return go;
	}

	static T Ui<T>(string name, Transform parent, Action<T> set = null) where T : Component
	{
		// Creates the UI node, then adds T through Scene.Add together with the optional setup.
		return Scene.Add(Ui(name, parent), set);
	}

	/// <summary>UI objects sit on RectTransforms: the placeholders Scene.Fill made get theirs here.</summary>
	static void Rects(Transform t)
	{
		GameObject go = t.gameObject;
		go.AddComponent<RectTransform>();
		for (int i = 0; i < go.transform.childCount; i++)
		{
			// Recurses depth-first over every descendant.
			Rects(go.transform.GetChild(i));
		}
	}
}
