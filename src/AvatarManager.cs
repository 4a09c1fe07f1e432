/*
 * Places avatar objects on the map for social friends found in the map leaderboard, and removes
 * them when the social network disconnects. On Start it subscribes to leaderboard-fetched and
 * disconnect events, then spawns from whatever leaderboard is already available. A successful
 * fetch runs the spawn pass again, and a successful disconnect destroys every friend avatar.
 * Spawned avatars are kept in m_friendsAvatars, so later passes update an existing friend's avatar
 * rather than instantiating a duplicate. OnDestroy unsubscribes before the singleton base tears
 * down.
 */
using System;
using System.Collections.Generic;
using AElf.Automaton;
using UnityEngine;

public class AvatarManager : SingletonMonoBehaviour<AvatarManager, SingletonPolicyBase>
{
	#region MEMBERS
	[SerializeField] private GameObject m_friendAvatarPrefab;
	[SerializeField] private NewAvatarPlayer m_avatarPlayer;

	private List<GameObject> m_friendsAvatars = new List<GameObject>();
	#endregion
	#region PROPERTIES
	public NewAvatarPlayer AvatarPlayer { get { return m_avatarPlayer; } }
	#endregion

	#region METHODS
	private void Start()
	{
		Subscribe();

		SpawnFriendsAvatars();
	}

	protected override void OnDestroy()
	{
		Unsubscribe();

		base.OnDestroy();
	}
	#endregion

	#region PRIVATE METHODS
	private void Subscribe()
	{
		EventManager.Connect<MapLeaderboardFetched>(OnMapLeaderboardFetched);
		EventManager.Connect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
	}

	private void Unsubscribe()
	{
		EventManager.Disconnect<MapLeaderboardFetched>(OnMapLeaderboardFetched);
		EventManager.Disconnect<SocialNetworkDisconnected>(OnSocialNetworkDisconnected);
	}

	private void SpawnFriendsAvatars()
	{
		LeaderboardManager.Leaderboard leaderboard = LeaderboardManager.Instance.GetLeaderboard(LeaderboardManager.MAP_LEADERBOARD_NAME);

		if(leaderboard != null)
		{
			// The first pass counts how many friend entries share each score, so the second pass
			// knows whether a score is shared.
			Dictionary<int, int> monstersPerScore = new Dictionary<int, int>();

			foreach(LeaderboardManager.LeaderboardScore score in leaderboard.Scores)
			{
				if(LeaderboardManager.LeaderboardScore.GetSocialFriendByAccountId(score.AccountId) != null)
				{
					if(monstersPerScore.ContainsKey(score.Score))
					{
						monstersPerScore[score.Score]++;
					}
					else
					{
						monstersPerScore.Add(score.Score, 1);
					}
				}
			}

			// In the second pass, a running count per score ranks each friend within its score,
			// and only the first two friends on a score get an avatar.
			Dictionary<int, int> monsterPerScoreCounter = new Dictionary<int, int>();

			foreach(LeaderboardManager.LeaderboardScore score in leaderboard.Scores)
			{
				SocialFriend socialFriend = LeaderboardManager.LeaderboardScore.GetSocialFriendByAccountId(score.AccountId);

				if(socialFriend != null)
				{
					// Looks up an avatar already spawned for this friend by social friend Id, so a
					// repeated fetch only refreshes its score and position.
					GameObject avatarFriend = m_friendsAvatars.Find(f => f.GetComponent<NewAvatarFriend>().SocialFriend.Id.Equals(socialFriend.Id));

					if(monsterPerScoreCounter.ContainsKey(score.Score))
					{
						monsterPerScoreCounter[score.Score]++;
					}
					else
					{
						monsterPerScoreCounter.Add(score.Score, 1);
					}

					// A third or later friend on the same score is skipped, and any avatar that
					// friend already has is left as it was.
					if(monsterPerScoreCounter[score.Score] > 2)
					{
						continue;
					}

					NewAvatarFriend.AvatarPosition avatarPosition = NewAvatarFriend.AvatarPosition.Middle;

					// Example: a score held by one friend gives Middle. With two or more friends
					// on a score, the first gets Back and the second gets Front.
					if(monstersPerScore[score.Score] == 1)
					{
						avatarPosition = NewAvatarFriend.AvatarPosition.Middle;
					}
					else if(monsterPerScoreCounter[score.Score] == 1)
					{
						avatarPosition = NewAvatarFriend.AvatarPosition.Back;
					}
					else
					{
						avatarPosition = NewAvatarFriend.AvatarPosition.Front;
					}

					if(avatarFriend == null)
					{
						// New avatars are created at the origin. SetData receives the score and
						// position, and SmoothLookAt turns the avatar toward the map camera.
						GameObject friendAvatar = (GameObject)Instantiate(m_friendAvatarPrefab, Vector3.zero, Quaternion.identity);

						friendAvatar.GetComponent<NewAvatarFriend>().SetData(socialFriend, score.Score, avatarPosition);
						friendAvatar.GetComponent<SmoothLookAt>().SetTarget(MapScroller.Instance.MapCamera.gameObject.transform);

						m_friendsAvatars.Add(friendAvatar);
					}
					else
					{
						avatarFriend.GetComponent<NewAvatarFriend>().SetData(score.Score, avatarPosition);
					}
				}
			}
		}
	}

	private void DestroyFriendsAvatars()
	{
		// Each avatar object is destroyed, then the list is cleared so the next spawn pass
		// instantiates fresh avatars.
		for(int i = m_friendsAvatars.Count-1; i >= 0; i--)
		{
			Destroy(m_friendsAvatars[i]);
		}

		m_friendsAvatars.Clear();
	}
	#endregion

	#region CALLBACKS
	private void OnMapLeaderboardFetched(MapLeaderboardFetched e)
	{
		if(e.IsSuccess)
		{
			SpawnFriendsAvatars();
		}
	}

	private void OnSocialNetworkDisconnected(SocialNetworkDisconnected e)
	{
		if(e.IsSuccess)
		{
			DestroyFriendsAvatars();
		}
	}
	#endregion
}
