/// <summary>
/// Base for social events: IsSuccess marks success, and Error holds the failure text.
/// </summary>
public class SocialNetworkEvent
{
	public bool IsSuccess;

	public string Error;
}
