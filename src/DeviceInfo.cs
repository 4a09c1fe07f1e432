using UnityEngine;

/// <summary>Facts about the device the game runs on.</summary>
public static class DeviceInfo
{
	public static DeviceFamily ActiveDeviceFamily
	{
		get
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return DeviceFamily.Android;
				case RuntimePlatform.IPhonePlayer:
					return DeviceFamily.IOS;
				default:
					return DeviceFamily.Other;
			}
		}
	}
}
