/// <summary>The kind of device the game runs on, as far as the game tells them apart.</summary>
public enum DeviceFamily
{
	Other,
	Android,
	IOS,
}
