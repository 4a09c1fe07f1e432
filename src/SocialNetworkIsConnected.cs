/// <summary>
/// Result of checking an existing connection, carrying IsSuccess or the error name.
/// </summary>
public class SocialNetworkIsConnected : SocialNetworkEvent
{
}
