/// <summary>The social networks the game can sign in to and how far that sign-in has got.</summary>
public static class SocialEnums
{
	/// <summary>
	/// Contiguous from 0 and stored as an int ("currentNetwork"): cycling past the last wraps to
	/// Unsupported.
	/// </summary>
	public enum Network
	{
		Unsupported,
		Milenor,
		Facebook,
		Dummy,
	}

	/// <summary>Unknown is the unset value: only then does a connection check run.</summary>
	public enum NetworkStatus
	{
		Unknown = 0,
		Pending,
		Connected,
		Disconnected,
	}
}
