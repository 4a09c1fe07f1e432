/*
 * Turns the Hatch friends cache into SocialFriend entries for the Milenor network. The constructor
 * registers OnFriendsRefreshed with the cache, and that callback writes a text dump for the debug
 * panel and posts SocialFriendsRefreshed. Friends converts the cached users again on every read.
 */
using System.Collections.Generic;
using System.Text;

public class SocialFriendsProviderMilenor : SocialFriendsProviderBase
{
	public SocialFriendsProviderMilenor()
	{
		Hatch.ServiceFriendsCache.Initialize(OnFriendsRefreshed);
	}

	public override void Dispose()
	{
	}

	public override List<SocialFriend> Friends
	{
		get
		{
			List<SocialFriend> list = new List<SocialFriend>();
			Ralriro.Users friends = Hatch.ServiceFriendsCache.GetFriends();
			foreach (Ralriro.User item in friends)
			{
				Ralriro.SocialNetworkProfiles socialNetworkProfiles = item.GetSocialNetworkProfiles();
				string socialId = string.Empty;
				// Takes the Uid of the user's Facebook profile; if there are several, the last one
				// wins, and if there is none the value stays empty.
				foreach (Ralriro.User.SocialNetworkProfile item2 in socialNetworkProfiles)
				{
					if (item2.SocialNetwork == Ralriro.User.SocialNetwork.SocialNetworkFacebook)
					{
						socialId = item2.Uid;
					}
				}
				int avatarSize = 256;
				// Name and avatar use the social user type with avatar size 256; AlreadyPlaying is
				// not set here.
				SocialFriend item3 = new SocialFriend
				{
					Provider = SocialEnums.Network.Milenor,
					Id = item.GetAccountId(),
					SocialId = socialId,
					Name = item.GetName(Ralriro.User.Type.TypeSocial),
					AvatarUrl = item.GetAvatarUrl(Ralriro.User.Type.TypeSocial, avatarSize)
				};
				list.Add(item3);
			}
			return list;
		}
		protected set
		{
		}
	}

	private void OnFriendsRefreshed()
	{
		DebugPanel.s_lastHatchFriendsData = StoredFriendsToString();
		EventManager.SendEvent(new SocialFriendsRefreshed
		{
			IsSuccess = true
		});
	}

	private string StoredFriendsToString()
	{
		Ralriro.Users friends = Hatch.ServiceFriendsCache.GetFriends();
		StringBuilder stringBuilder = new StringBuilder();
		foreach (Ralriro.User item in friends)
		{
			// Writes one line per cached user in the form id=... name=....
			stringBuilder.AppendLine("id=" + item.GetAccountId() + " name=" + item.GetName(Ralriro.User.Type.TypeSocial));
		}
		return stringBuilder.ToString();
	}
}
