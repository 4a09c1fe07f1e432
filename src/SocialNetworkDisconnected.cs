/// <summary>
/// Result of a disconnect: IsSuccess on success, or a fixed Error text.
/// </summary>
public class SocialNetworkDisconnected : SocialNetworkEvent
{
}
