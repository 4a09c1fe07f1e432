/// <summary>
/// Result of a connect attempt: IsSuccess on success, otherwise the error name.
/// </summary>
public class SocialNetworkConnected : SocialNetworkEvent
{
}
