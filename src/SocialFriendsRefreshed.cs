/// <summary>
/// Event posted with IsSuccess true after friend data has been fetched or refreshed.
/// </summary>
public class SocialFriendsRefreshed : SocialNetworkEvent
{
}
