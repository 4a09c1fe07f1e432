/*
 * Runs the game to the map scene with a logged-in client and checks its social features end to
 * end: connecting, friend lists, hearts, inbox messages, brags, leaderboards and invites. Each
 * test acts through popups, HUD buttons or debug panel buttons, reads fields by name with
 * Scene.Get, and waits with game.RunUntil and a timeout. The friends' side is played by calling
 * the game server directly with each account's own token and by submitting leaderboard scores for
 * them. Assertions then read the game's singletons, the friends' inbox JSON, and the analytics and
 * HTTP lines in game.Output.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Facebook, friends, hearts, brags, leaderboards and invites, through the SDK and game server stand-ins.</summary>
public class SocialTests
{
	/// <summary>
	/// Waiting for IsLoggedIn after the scene loads means the game client already has a token
	/// before any test acts.
	/// </summary>
	static GameRun OnMap()
	{
		var game = new GameRun();
		game.RunToScene("MapMeadow");
		game.RunUntil(() => GameClient.Instance.IsLoggedIn);
		return game;
	}

	static SocialEnums.NetworkStatus Status
	{
		get { return SocialFriends.Instance.CurrentSocialNetworkStatus; }
	}

	static T Popup<T>() where T : PopupBase
	{
		return PopupManager.Instance.GetPopup<T>();
	}

	/// <summary>
	/// A popup counts as closed only once the state machine in its m_fsm field has reached
	/// stateClosed, not as soon as a close is requested.
	/// </summary>
	static bool Closed(PopupBase popup)
	{
		return ((FSM)Scene.Get(popup, "m_fsm")).CurrentStateName == "stateClosed";
	}

	/// <summary>
	/// The field may hold a GameObject or any Component, and for a Component its GameObject is
	/// used. activeSelf ignores parents, so an object counts as shown even inside an inactive
	/// parent.
	/// </summary>
	static bool Shown(Component c, string field)
	{
		object o = Scene.Get(c, field);
		return (o as GameObject ?? ((Component)o).gameObject).activeSelf;
	}

	/// <summary>
	/// Split gives one more piece than there are matches, so two GET /status/player lines give 3.
	/// Callers only compare counts before and after, so the offset cancels out.
	/// </summary>
	static int StatusRequests(GameRun game)
	{
		return game.Output.Split("GET /status/player").Length;
	}

	static JsonElement AsFriend(Ralriro.StandInAccounts.Account friend, string path, string body = null)
	{
		return AsAccount(friend.AccountId, path, body);
	}

	/// <summary>An account's side of the game server (a friend's game): its own token, as its game would have it.</summary>
	static JsonElement AsAccount(string accountId, string path, string body = null)
	{
		// A new client per call, disposed at the end of the using block.
		using (var http = new HttpClient())
		{
			// The token is issued for accountId itself, so the server treats the request as coming
			// from that account and not from the player.
			string url = BuildConfig.GameServerUrl + path + "?token=" + Ralriro.StandInAccounts.IssueToken(accountId);
			// A body selects POST and no body selects GET. .Result blocks until the reply arrives,
			// because the test methods are synchronous.
			HttpResponseMessage reply = body == null ? http.GetAsync(url).Result : http.PostAsync(url, new StringContent(body)).Result;
			// A failing status fails the test, with the path as its message.
			Assert.True(reply.IsSuccessStatusCode, path);
			// Only the data property of the JSON reply is returned to callers.
			return JsonDocument.Parse(reply.Content.ReadAsStringAsync().Result).RootElement.GetProperty("data");
		}
	}

	/// <summary>
	/// The tests compare this inbox's length before and after an action, or read its last entry.
	/// </summary>
	static JsonElement[] FriendInbox(Ralriro.StandInAccounts.Account friend)
	{
		return AsFriend(friend, "/status/player").GetProperty("messages").GetProperty("inbox").EnumerateArray().ToArray();
	}

	static void FriendSends(Ralriro.StandInAccounts.Account friend, string to, string type, string level = "")
	{
		// The JSON is built by concatenation, so to, type and level must contain no quotes. The
		// idType is FACEBOOK, so to is a Facebook id. Heart messages leave level empty.
		AsFriend(friend, "/message/send", "{\"userId\":[\"" + to + "\"],\"idType\":\"FACEBOOK\",\"messageType\":\"" + type + "\",\"amount\":\"1\",\"levelDataName\":\"" + level + "\"}");
	}

	/// <summary>The friend's game finishes the level: its progress on the server, its score on the level's board.</summary>
	static void FriendScores(Ralriro.StandInAccounts.Account friend, string level, int score)
	{
		// The last level index of 1 and the one star are fixed here. Only the level name and the
		// score vary.
		AsFriend(friend, "/status/level", "{\"lastLevelIndex\":1,\"progress\":{\"" + level + "\":{\"score\":" + score + ",\"stars\":1}}}");
		// The same score also goes onto the leaderboard under the level name.
		Ralriro.ServiceLeaderboard.StandInSubmitScore(friend.AccountId, level, score);
	}

	/// <summary>The player's account id, which the SDK stand-in also gives as its Facebook id.</summary>
	static string Me
	{
		get { return Hatch.ServiceIdentity.GetUserProfile().GetSharedAccountId(); }
	}

	static T Row<T>(string messageType, string sender) where T : Component
	{
		// Single throws when no row matches or when several rows do. Two messages of one type from
		// one sender therefore fail the lookup.
		return Popup<PopupMessages>().GetComponentsInChildren<T>().Single(r =>
		{
			var m = (MailboxManager.MailboxMessage)Scene.Get(r, "m_message");
			return m.messageType == messageType && m.senderId == sender;
		});
	}

	static void Click(Component c, string field)
	{
		// Asserts that the button is interactable and active in the hierarchy before invoking
		// onClick directly. A hidden or disabled button fails the test instead of firing.
		Button button = (Button)Scene.Get(c, field);
		Assert.True(button.interactable && button.gameObject.activeInHierarchy, field);
		button.onClick.Invoke();
	}

	/// <summary>A debug panel button, by its handler's name.</summary>
	static void Cheat(string handler)
	{
		// The search includes inactive objects, so the debug panel need not be open. For example,
		// Cheat("SpendLife") invokes the button named ButtonSpendLife, and First throws if no such
		// button exists.
		PopupManager.Instance.GetComponentInChildren<DebugPanel>(true).GetComponentsInChildren<Button>(true).First(b => b.name == "Button" + handler).onClick.Invoke();
	}

	static void OpenLeaderboard(GameRun game, int levelIndex)
	{
		PopupLeaderboard board = Popup<PopupLeaderboard>();
		// The model is set before Open, so the popup opens on the requested level index.
		board.UpdateModel(levelIndex);
		board.Open();
		game.RunUntil(board.IsOpened, 2f);
	}

	/// <summary>The friend scores Level1 and brags; the player connects, accepts it from the inbox and is in the level.</summary>
	static void PlayBragFrom(GameRun game, Ralriro.StandInAccounts.Account friend, int score)
	{
		FriendScores(friend, "Level1", score);
		FriendSends(friend, Me, "LEVEL_BRAGGING", "Level1");
		HudBottom hud = PopupManager.Instance.GetComponentInChildren<HudBottom>();
		hud.ConnectToFacebook();
		// The connection must finish and the one brag must be in the inbox before the inbox opens,
		// or the row lookup below finds nothing.
		game.RunUntil(() => Status == SocialEnums.NetworkStatus.Connected && MailboxManager.Instance.Inbox.Count == 1, 5f);
		hud.OpenInbox();
		game.RunUntil(() => Popup<PopupMessages>().IsOpened() && Popup<PopupMessages>().GetComponentsInChildren<MessageBragItem>().Length == 1, 5f);
		// Rows are found by the friend's Facebook id, which is the sender id of the message.
		Click(Row<MessageBragItem>("LEVEL_BRAGGING", friend.FacebookId), "m_buttonAcceptBrag");
		game.RunToScene("GameLevel");
	}

	[Fact]
	public void FacebookConnectFromTheHudAndDisconnectFromSettings_ThroughTheSdkSignInAndFriendsStandIns()
	{
		using (GameRun game = OnMap())
		{
			HudBottom hud = PopupManager.Instance.GetComponentInChildren<HudBottom>();
			Assert.True(Shown(hud, "m_connectToFacebookButton"));
			// A Level1 board is fetched before connecting so the test can see that connecting
			// discards it.
			LeaderboardManager.Instance.FetchScores("Level1", "level");
			game.RunUntil(() => LeaderboardManager.Instance.IsLeaderboardReadyToShow("Level1"), 2f);
			// The old token is kept so the wait below can tell that connecting logged in again
			// with a new token.
			string token = GameClient.Instance.AccessToken;

			Click(hud, "m_connectToFacebookButton");
			game.RunUntil(() => Status == SocialEnums.NetworkStatus.Connected && GameClient.Instance.IsLoggedIn && GameClient.Instance.AccessToken != token, 5f);
			// Friend ids must match StandInAccounts.Friends element by element and in the same
			// order.
			Assert.Equal(Ralriro.StandInAccounts.Friends.Select(f => f.AccountId), SocialFriends.Instance.AllFriends.Select(f => f.Id));
			Assert.False(LeaderboardManager.Instance.IsLeaderboardReadyToShow("Level1"));
			Assert.Contains("[analytics] social_network_connected social_network=SocialNetworkFacebook", game.Output);
			Assert.False(Shown(hud, "m_connectToFacebookButton"));
			Assert.True(Shown(hud, "m_inviteFriendsButton"));

			// After a restart the connection comes back by itself and reloads the three friends.
			game.Start();
			game.RunToScene("MapMeadow");
			game.RunUntil(() => Status == SocialEnums.NetworkStatus.Connected && SocialFriends.Instance.AllFriends.Count == 3, 5f);
			hud = PopupManager.Instance.GetComponentInChildren<HudBottom>();
			PopupSettings settings = Popup<PopupSettings>();
			hud.OpenSettings();
			game.RunUntil(settings.IsOpened, 2f);
			Assert.False(Shown(settings, "m_buttonConnect"));
			// The request count is taken before disconnecting, and the disconnect counts as done
			// once a new status request appears.
			int statuses = StatusRequests(game);
			Click(settings, "m_buttonDisconnect");
			game.RunUntil(() => StatusRequests(game) > statuses, 5f);
			Assert.Equal(SocialEnums.NetworkStatus.Disconnected, Status);
			Assert.Empty(SocialFriends.Instance.AllFriends);
			Assert.Null(LeaderboardManager.Instance.GetLeaderboard("Level1"));
			// Disconnecting returns the identity to the guest status.
			Assert.Equal(Ralriro.Identity.StatusCode.UserGuest, Hatch.ServiceIdentity.GetStatus());
			Assert.Contains("[analytics] social_network_disconnected", game.Output);
			Assert.True(Shown(settings, "m_buttonConnect"));
			Assert.True(Shown(hud, "m_connectToFacebookButton"));
		}
	}

	[Fact]
	public void DummyNetworkFromTheDebugPanelConnectsSixFriendsWhoseEmptyLeaderboardAsksForInvitesAndIsKeptAcrossARestart()
	{
		using (GameRun game = OnMap())
		{
			// Two presses of the network cheat leave the Dummy network selected, as the next
			// assert checks.
			Cheat("CurrentNetwork");
			Cheat("CurrentNetwork");
			Assert.Equal(SocialEnums.Network.Dummy, SocialFriends.Instance.CurrentSocialNetwork);
			// This cheat toggles: this press connects and the later press disconnects.
			Cheat("IsDummyConnected");
			game.RunUntil(() => Status == SocialEnums.NetworkStatus.Connected, 2f);
			Assert.Equal(6, SocialFriends.Instance.AllFriends.Count);
			Assert.Equal("Test Player", SocialFriends.Instance.CurrentUser().Name);

			game.Start();
			game.RunToScene("MapMeadow");
			// The Dummy choice and its six friends are still there after the restart.
			Assert.Equal(SocialEnums.Network.Dummy, SocialFriends.Instance.CurrentSocialNetwork);
			game.RunUntil(() => Status == SocialEnums.NetworkStatus.Connected, 2f);
			Assert.Equal(6, SocialFriends.Instance.AllFriends.Count);

			// The Dummy friends have no scores, so the board shows the invite panel and m_shakira.
			OpenLeaderboard(game, GameProgress.Instance.LastLevelIndex);
			game.RunUntil(() => Shown(Popup<PopupLeaderboard>(), "m_panelInviteFriends"), 2f);
			Assert.True(Shown(Popup<PopupLeaderboard>(), "m_shakira"));

			Cheat("IsDummyConnected");
			Assert.Equal(SocialEnums.NetworkStatus.Disconnected, Status);
			Assert.Empty(SocialFriends.Instance.AllFriends);
		}
	}

	[Fact]
	public void FriendsStandOnTheMapAtTheirLastLevelBesideThePlayersAvatar_ThroughTheSdkLeaderboardStandIn()
	{
		using (GameRun game = OnMap())
		{
			Ralriro.StandInAccounts.Account[] friends = Ralriro.StandInAccounts.Friends;
			// Map board scores are level indices: friends 0 and 1 both stand at level 2 and friend
			// 2 at level 5.
			int[] lastLevels = { 2, 2, 5 };
			for (int i = 0; i < friends.Length; i++)
			{
				Ralriro.ServiceLeaderboard.StandInSubmitScore(friends[i].AccountId, LeaderboardManager.MAP_LEADERBOARD_NAME, lastLevels[i]);
			}
			PopupFacebookPromo promo = Popup<PopupFacebookPromo>();
			promo.Open();
			game.RunUntil(promo.IsOpened, 2f);
			promo.OnConnect();
			game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<NewAvatarFriend>().Length == friends.Length, 5f);

			// Gives the world position of a friend slot, taking a level index and an
			// AvatarPosition used as an index.
			Func<int, int, Vector3> slot = (level, position) => MapManager.Instance.SelectableLevels[level].FriendAvatarTransforms[position].position;
			Vector3[] at = friends.Select(f => UnityEngine.Object.FindObjectsOfType<NewAvatarFriend>().Single(a => a.SocialFriend.Id == f.AccountId).transform.position).ToArray();
			// A friend alone on level 5 takes Middle. The two friends on level 2 take Back and
			// Front in either order, but never the same slot.
			Assert.Equal(slot(5, (int)NewAvatarFriend.AvatarPosition.Middle), at[2]);
			Assert.Contains(at[0], new[] { slot(2, (int)NewAvatarFriend.AvatarPosition.Back), slot(2, (int)NewAvatarFriend.AvatarPosition.Front) });
			Assert.Contains(at[1], new[] { slot(2, (int)NewAvatarFriend.AvatarPosition.Back), slot(2, (int)NewAvatarFriend.AvatarPosition.Front) });
			Assert.NotEqual(at[0], at[1]);
			// Only x is compared for the player's avatar against its level's player transform.
			Assert.Equal(MapManager.Instance.SelectableLevels[GameProgress.Instance.LastLevelIndex].PlayerAvatarTransform.position.x, AvatarManager.Instance.AvatarPlayer.transform.position.x);

			Popup<PopupSettings>().DisconnectFromFacebook();
			// One tenth of a second is enough for every friend avatar to be removed after
			// disconnecting.
			game.Run(0.1f);
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<NewAvatarFriend>());
		}
	}

	[Fact]
	public void AskFriendsForHeartsAndSendHearts_ThroughTheGameServerAndSdkSocialStandIns()
	{
		using (GameRun game = OnMap())
		{
			Ralriro.StandInAccounts.Account[] friends = Ralriro.StandInAccounts.Friends;
			// Inbox sizes are taken before asking, so friend 0's inbox can be checked as unchanged
			// after that friend is unselected.
			int[] asked = friends.Select(f => FriendInbox(f).Length).ToArray();
			PopupMessages messages = Popup<PopupMessages>();
			Popup<PopupOutOfHearts>().Open();
			Popup<PopupOutOfHearts>().AskFriends();
			game.RunUntil(messages.IsOpened, 2f);
			// Before connecting, asking friends opens the messages popup on its no-Facebook
			// container.
			Assert.True(Shown(messages, "m_containerNoFacebook"));

			messages.Connect();
			game.RunUntil(() => Shown(messages, "m_containerAskForHearts"), 5f);
			HeartRequestItem[] rows = messages.GetComponentsInChildren<HeartRequestItem>();
			// Rows list friends in StandInAccounts.Friends order, each identified by its Facebook
			// id.
			Assert.Equal(friends.Select(f => f.FacebookId), rows.Select(r => r.GetSocialId()));
			// Unselecting a single row must clear the select-all toggle.
			rows[0].Unselect();
			Assert.False(((Toggle)Scene.Get(messages, "m_toggleSelectAll")).isOn);
			Click(messages, "m_buttonSend");
			game.RunUntil(() => Closed(messages), 5f);
			Assert.Contains("POST /message/send -> 200", game.Output);
			Assert.Contains("[analytics] social_network_request_sent", game.Output);
			Assert.Equal(asked[0], FriendInbox(friends[0]).Length);
			// The sender id on the server is the player's Uid on the logged-in social network.
			string me = Hatch.ServiceIdentity.GetUserProfile().GetLoggedInSocialNetwork().Uid;
			// Every selected friend, friend 1 onward, gets the request as its newest message.
			Assert.All(friends.Skip(1).Select(f => FriendInbox(f).Last()), m => Assert.Equal("REQUEST_HEART " + me, m.GetProperty("messageType").GetString() + " " + m.GetProperty("senderId").GetString()));

			// Reopened in SendHearts mode, the popup lists every friend again. Sending without
			// unselecting anyone gives a heart to all of them.
			messages.UpdateModel(PopupMessages.MessagesMode.SendHearts, "map");
			messages.Open();
			game.RunUntil(() => messages.IsOpened() && messages.GetComponentsInChildren<HeartRequestItem>().Length == friends.Length, 5f);
			Click(messages, "m_buttonSend");
			game.RunUntil(() => Closed(messages), 5f);
			Assert.All(friends, f => Assert.Equal("SEND_HEART", FriendInbox(f).Last().GetProperty("messageType").GetString()));
		}
	}

	[Fact]
	public void SendHeartsOpenedBeforeConnectingListsTheFriendsOnceConnected_ThroughTheSdkSocialStandIn()
	{
		using (GameRun game = OnMap())
		{
			PopupMessages messages = Popup<PopupMessages>();
			messages.UpdateModel(PopupMessages.MessagesMode.SendHearts, "map");
			messages.Open();
			game.RunUntil(messages.IsOpened, 2f);
			// Connecting passes through loading with an empty inbox, which is still no reason to show the empty panel.
			messages.Connect();
			// Either panel ends the wait. A wrongly shown empty panel is then caught by the row
			// count instead of by a timeout.
			game.RunUntil(() => Shown(messages, "m_containerAskForHearts") || Shown(messages, "m_containerEmpty"), 15f);
			Assert.Equal(Ralriro.StandInAccounts.Friends.Length, messages.GetComponentsInChildren<HeartRequestItem>().Length);
		}
	}

	[Fact]
	public void InboxAcceptsHeartsAndAFriendsBragChallengeAndDeclinesAnother_ThroughTheGameServerStandIn()
	{
		using (GameRun game = OnMap())
		{
			Ralriro.StandInAccounts.Account[] friends = Ralriro.StandInAccounts.Friends;
			// Friend 2 scores Level1, and the score on that friend's brag is checked against the
			// server later.
			FriendScores(friends[2], "Level1", 30000);
			FriendSends(friends[0], Me, "SEND_HEART");
			FriendSends(friends[1], Me, "REQUEST_HEART");
			FriendSends(friends[0], Me, "LEVEL_BRAGGING", "Level1");
			FriendSends(friends[2], Me, "LEVEL_BRAGGING", "Level1");
			// A life is spent first so that accepting a heart can raise the count by exactly one.
			Cheat("SpendLife");
			int lives = Inventory.Instance.LivesCount;
			HudBottom hud = PopupManager.Instance.GetComponentInChildren<HudBottom>();
			hud.ConnectToFacebook();
			// The inbox holds four messages: a heart, a heart request and two brags.
			game.RunUntil(() => Status == SocialEnums.NetworkStatus.Connected && MailboxManager.Instance.Inbox.Count == 4, 5f);
			Assert.True(Shown(hud, "m_mailboxCounterContainer"));

			hud.OpenInbox();
			game.RunUntil(() => Popup<PopupMessages>().GetComponentsInChildren<MessageBragItem>().Length == 2 && Popup<PopupMessages>().IsOpened(), 5f);
			Assert.Equal("sent you a heart!", ((Text)Scene.Get(Row<MessageItem>("SEND_HEART", friends[0].FacebookId), "m_text")).text);
			Assert.Equal("asks you for a heart!", ((Text)Scene.Get(Row<MessageItem>("REQUEST_HEART", friends[1].FacebookId), "m_text")).text);
			Click(Row<MessageItem>("SEND_HEART", friends[0].FacebookId), "m_buttonAccept");
			game.RunUntil(() => Inventory.Instance.LivesCount == lives + 1, 5f);
			// Accepting a request sends a heart back, which shows in friend 1's inbox with the
			// player as sender.
			Click(Row<MessageItem>("REQUEST_HEART", friends[1].FacebookId), "m_buttonAccept");
			game.RunUntil(() => FriendInbox(friends[1]).Any(m => m.GetProperty("messageType").GetString() == "SEND_HEART" && m.GetProperty("senderId").GetString() == Me), 5f);
			Assert.Contains("[analytics] social_network_request_accepted", game.Output);

			// After the two accepted messages and this declined brag leave the inbox, one message
			// remains: friend 2's brag.
			Click(Row<MessageBragItem>("LEVEL_BRAGGING", friends[0].FacebookId), "m_buttonDeclineBrag");
			game.RunUntil(() => MailboxManager.Instance.Inbox.Count == 1, 5f);
			MailboxManager.MailboxMessage brag = MailboxManager.Instance.Inbox[0];
			Assert.Equal(friends[2].FacebookId, brag.senderId);
			Assert.Equal(AsFriend(friends[2], "/status/player").GetProperty("progress").GetProperty("Level1").GetProperty("score").GetInt32(), brag.score);

			// Accepting the brag opens the level brief with the friend's score as the opponent
			// score.
			Click(Row<MessageBragItem>("LEVEL_BRAGGING", friends[2].FacebookId), "m_buttonAcceptBrag");
			game.RunUntil(() => Popup<PopupLevelBrief>().IsOpened(), 5f);
			Assert.Equal(brag.score, GameManager.Instance.CurrentBrag.opponentScore);
			game.RunToScene("GameLevel");
			Assert.Equal("Level1", GameManager.Instance.CurrentLevelDataName);
			// Accepting the last brag also empties the inbox.
			Assert.Empty(MailboxManager.Instance.Inbox);
			// In the level, the challenge counter shows the opponent's score as its text.
			ChallengeCounter hero = (ChallengeCounter)Scene.Get(UnityEngine.Object.FindObjectOfType<HeroChallenge>(), "m_counter");
			game.RunUntil(() => hero.IsShown, 10f);
			Assert.Equal(brag.score.ToString(), ((SpriteFontText)Scene.Get(hero, "m_counterText")).Text);
		}
	}

	[Fact]
	public void BragLevelWonEndsInTheBragDialogClaimAndBragBackAndTheLeaderboardBragsAnother_ThroughTheGameServerStandIn()
	{
		using (GameRun game = OnMap())
		{
			Ralriro.StandInAccounts.Account[] friends = Ralriro.StandInAccounts.Friends;
			// Friends 0 and 1 score below the 30000 of friend 2, who brags.
			FriendScores(friends[0], "Level1", 20000);
			FriendScores(friends[1], "Level1", 25000);
			PlayBragFrom(game, friends[2], 30000);
			int coins = Inventory.Instance.HardCoinsCount;

			// The TwoStarLevel cheat finishes the level. Here that wins the challenge and opens
			// the brag dialog.
			Cheat("TwoStarLevel");
			PopupBragDialog dialog = Popup<PopupBragDialog>();
			game.RunUntil(dialog.IsOpened, 5f);
			Click(dialog, "m_buttonClaim");
			game.RunUntil(() => Shown(dialog, "m_buttonBrag"), 10f);
			// Claiming pays one hard coin, and the brag button appears afterwards.
			Assert.Equal(coins + 1, Inventory.Instance.HardCoinsCount);
			Assert.Contains("[analytics] brag_challenge_completed", game.Output);
			Click(dialog, "m_buttonBrag");
			game.RunUntil(() => Closed(dialog), 5f);
			// Bragging back puts a LEVEL_BRAGGING message from the player, with the player's level
			// score, at the end of friend 2's inbox.
			JsonElement back = FriendInbox(friends[2]).Last();
			Assert.Equal("LEVEL_BRAGGING", back.GetProperty("messageType").GetString());
			Assert.Equal(Me, back.GetProperty("senderId").GetString());
			Assert.Equal(LevelManager.Instance.Score, back.GetProperty("score").GetInt32());

			PopupLeaderboard board = Popup<PopupLeaderboard>();
			// The board lists the player plus each friend.
			game.RunUntil(() => board.GetComponentsInChildren<LeaderboardItem>().Length == 1 + friends.Length, 5f);
			LeaderboardItem[] rows = board.GetComponentsInChildren<LeaderboardItem>();
			LeaderboardItem clara = rows.Single(r => ((SocialFriend)Scene.Get(r, "m_socialFriend")).Id == friends[2].AccountId);
			LeaderboardItem anna = rows.Single(r => ((SocialFriend)Scene.Get(r, "m_socialFriend")).Id == friends[0].AccountId);
			// Friend 2's row shows no brag button, while friend 0's row has one and sends a brag.
			Assert.False(Shown(clara, "m_buttonBrag"));
			Click(anna, "m_buttonBrag");
			game.RunUntil(() => FriendInbox(friends[0]).Last().GetProperty("senderId").GetString() == Me, 5f);
			Assert.Equal("LEVEL_BRAGGING", FriendInbox(friends[0]).Last().GetProperty("messageType").GetString());
		}
	}

	[Fact]
	public void LevelLeaderboardShowsNoInternetThenNoFacebookThenFriendsScoresAroundTheRival_ThroughTheSdkLeaderboardStandIn()
	{
		using (GameRun game = OnMap())
		{
			Ralriro.StandInAccounts.Account[] friends = Ralriro.StandInAccounts.Friends;
			// Level2 is index 1. With a gold limit of 10000, for example, the scores are 15000,
			// 5000 and 2500: one above gold and two below it.
			int gold = GameManager.Instance.GetLevelParams(1).m_starLimitGold;
			int[] scores = { gold + 5000, gold / 2, gold / 4 };
			for (int i = 0; i < friends.Length; i++)
			{
				Ralriro.ServiceLeaderboard.StandInSubmitScore(friends[i].AccountId, "Level2", scores[i]);
			}
			PopupLeaderboard board = Popup<PopupLeaderboard>();
			// Setting reachability to unreachable makes the board show its no-internet panel.
			// Reachability is restored before the next opening.
			Application.internetReachability = NetworkReachability.NotReachable;
			OpenLeaderboard(game, 1);
			Assert.True(Shown(board, "m_panelNoInternet"));
			board.Close();
			game.RunUntil(() => Closed(board), 2f);
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

			OpenLeaderboard(game, 1);
			Assert.True(Shown(board, "m_panelNoFacebook"));
			Assert.True(Shown(board, "m_shakira"));
			board.ConnectToFacebook();
			RectTransform content = (RectTransform)Scene.Get(board, "m_content");
			// The content holds one row per friend plus the rival row.
			game.RunUntil(() => content.childCount == friends.Length + 1, 5f);
			Assert.True(Shown(board, "m_panelLeaderboard"));
			Assert.False(Shown(board, "m_shakira"));
			string[] rows = Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<BaseLeaderboardItem>())
				.Select(r => r is ShakiraItem ? "rival " + ((Text)Scene.Get(r, "m_scoresText")).text : ((Text)Scene.Get(r, "m_name")).text + " " + ((Text)Scene.Get(r, "m_scoresText")).text).ToArray();
			// Rows are ordered by score, and the rival row with the gold score sits between the
			// friend above gold and those below it.
			Assert.Equal(new[] { friends[0].Name + " " + scores[0], "rival " + gold, friends[1].Name + " " + scores[1], friends[2].Name + " " + scores[2] }, rows);

			// Child 2 is friend 1's row, after friend 0 and the rival.
			LeaderboardItem boris = content.GetChild(2).GetComponent<LeaderboardItem>();
			Click(boris, "m_buttonSendLife");
			// The send-life button hides as soon as it is clicked.
			Assert.False(Shown(boris, "m_buttonSendLife"));
			game.RunUntil(() => game.Output.Contains("recipient_user_id=" + friends[1].FacebookId + " request_type=send_heart is_gift_back=False place=leaderboard"), 5f);
			Assert.Equal("SEND_HEART", FriendInbox(friends[1]).Last().GetProperty("messageType").GetString());
			Assert.Equal(Me, FriendInbox(friends[1]).Last().GetProperty("senderId").GetString());
		}
	}

	[Fact]
	public void InviteFriendsFromTheHudEndsOnlyWhenFriendsArePicked_ThroughTheSdkSocialStandIn()
	{
		using (GameRun game = OnMap())
		{
			HudBottom hud = PopupManager.Instance.GetComponentInChildren<HudBottom>();
			hud.ConnectToFacebook();
			game.RunUntil(() => Shown(hud, "m_inviteFriendsButton"), 5f);
			GameObject overlay = PopupManager.Instance.GrayOverlay.gameObject;

			Click(hud, "m_inviteFriendsButton");
			// Clicking shows the gray overlay. With no friends picked it goes away without any
			// invite analytics line.
			Assert.True(overlay.activeSelf);
			game.RunUntil(() => !overlay.activeSelf, 2f);
			Assert.DoesNotContain("request_type=invite", game.Output);

			// Picking friend 0 first lets the next invite finish and log an invite from the map.
			Ralriro.Social.StandInPickFriends(Ralriro.StandInAccounts.Friends[0].FacebookId);
			Click(hud, "m_inviteFriendsButton");
			game.RunUntil(() => !overlay.activeSelf && game.Output.Contains("request_type=invite is_gift_back=False place=map"), 2f);
		}
	}

	[Fact]
	public void BragLevelTiedIsLostAndPaysNothing_ThroughTheGameServerStandIn()
	{
		using (GameRun game = OnMap())
		{
			// The brag score is Level1's silver star limit, which the two-star finish ties.
			PlayBragFrom(game, Ralriro.StandInAccounts.Friends[1], GameManager.Instance.GetLevelParams(0).m_starLimitSilver);
			int coins = Inventory.Instance.HardCoinsCount;

			Cheat("TwoStarLevel");
			PopupBragDialog dialog = Popup<PopupBragDialog>();
			// The wait lasts until the level status reaches the server, plus half a second, so
			// that a late coin payout would still show.
			game.RunUntil(() => dialog.IsOpened() && game.Output.Contains("POST /status/level -> 200"), 5f);
			game.Run(0.5f);
			Assert.True(Shown(dialog, "m_buttonOk"));
			Assert.False(Shown(dialog, "m_buttonClaim"));
			// Coins are compared both on the server and in the local inventory.
			Assert.Equal(coins, AsAccount(Me, "/status/player").GetProperty("coins").GetInt32());
			Assert.Equal(coins, Inventory.Instance.HardCoinsCount);
		}
	}
}
