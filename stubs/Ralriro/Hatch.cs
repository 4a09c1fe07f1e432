// Stand-in for the SDK's Unity facade (Hatch): it starts on first use, signs the device's account in
// (a guest, or the Facebook user linked in an earlier run), and hands out the services; also the
// sample screens' service manager and test-device helper.
using System;
using System.IO;
using Ralriro;

public static class Hatch
{
	public delegate void SuccessHandler();
	public delegate void ErrorHandler(int error, string message);

	/// <summary>The SDK as started once; an engine reset drops it, so the next use starts and signs in again.</summary>
	class Session
	{
		public readonly ServiceIdentity Identity = new ServiceIdentity();
		public readonly ServicePayment Payment = Ralriro.Payment.Create(Ralriro.Payment.DefaultProvider);
		public readonly ServiceAds Ads = new ServiceAds();
		public readonly ServiceAssets Assets = new ServiceAssets();
		public readonly ServiceTime Time = new ServiceTime();
		public readonly ServiceAdjust Adjust = new ServiceAdjust();
		public readonly ServiceFriends Friends;
		public readonly ServiceFriendsCache FriendsCache;
		public readonly Ralriro.Social Social;
		public readonly ServiceLeaderboard Leaderboard;
		public ServiceNotifications Notifications;
		public SuccessHandler LoggedIn;
		public ErrorHandler LoginError;

		public Session()
		{
			Friends = new ServiceFriends(Identity);
			FriendsCache = new ServiceFriendsCache(Identity);
			Social = new Ralriro.Social(Identity);
			Leaderboard = new ServiceLeaderboard(Identity);
		}
	}

	static Session s_session;
	static string s_assetsFolder;

	static Hatch()
	{
		UnityEngine.Engine.OnReset += () =>
		{
			s_session = null;
			s_assetsFolder = null;
		};
	}

	static Session Started
	{
		get
		{
			if (s_session == null)
			{
				s_session = new Session();
				s_session.Identity.Login(Identity.LoginMethod.LoginAuto, onLoginSuccess, onLoginError);
			}
			return s_session;
		}
	}

	public static event SuccessHandler LoggedIn
	{
		add { Started.LoggedIn += value; }
		remove { if (s_session != null) s_session.LoggedIn -= value; }
	}

	public static event ErrorHandler LoginError
	{
		add { Started.LoginError += value; }
		remove { if (s_session != null) s_session.LoginError -= value; }
	}

	/// <summary>The login callbacks shared by every login: they raise LoggedIn / LoginError.</summary>
	public static void onLoginSuccess()
	{
		SuccessHandler handler = Started.LoggedIn;
		if (handler != null) handler();
	}

	public static void onLoginError(int error, string message)
	{
		ErrorHandler handler = Started.LoginError;
		if (handler != null) handler(error, message);
	}

	public static ServiceIdentity ServiceIdentity { get { return Started.Identity; } }
	public static ServicePayment ServicePayment { get { return Started.Payment; } }
	public static ServiceAds ServiceAds { get { return Started.Ads; } }
	public static ServiceAssets ServiceAssets { get { return Started.Assets; } }
	public static ServiceTime ServiceTime { get { return Started.Time; } }
	public static ServiceFriends ServiceFriends { get { return Started.Friends; } }
	public static ServiceFriendsCache ServiceFriendsCache { get { return Started.FriendsCache; } }
	public static Ralriro.Social Social { get { return Started.Social; } }
	public static ServiceLeaderboard ServiceLeaderboard { get { return Started.Leaderboard; } }
	public static ServiceAdjust ServiceAdjust { get { return Started.Adjust; } }

	/// <summary>Null until InitServiceNotifications has been given the device's push token.</summary>
	public static ServiceNotifications ServiceNotifications { get { return Started.Notifications; } }
	public static void InitServiceNotifications(string gcmToken) { Started.Notifications = new ServiceNotifications(gcmToken); }
	public static User.SocialNetwork ConfiguredSocialNetwork { get { return User.SocialNetwork.SocialNetworkFacebook; } }
	public static Ralriro.Social.Service ConfiguredSocialService { get { return Ralriro.Social.Service.ServiceFacebook; } }

	/// <summary>Where ServiceAssets finds the downloaded assets; default &lt;persistentDataPath&gt;/assets, reset with the engine.</summary>
	public static string AssetsFolder
	{
		get { return s_assetsFolder ?? Path.Combine(UnityEngine.Application.persistentDataPath, "assets"); }
		set { s_assetsFolder = value; }
	}
}

namespace Ralriro
{
	/// <summary>The facade as AdsManager names it.</summary>
	public static class Hatch
	{
		public static ServiceAds ServiceAds { get { return global::Hatch.ServiceAds; } }
	}
}

/// <summary>The SDK sample screens' way to the services; each payment service it gives is the caller's to dispose.</summary>
public static class CytavikServiceManager
{
	public static ServiceIdentity GetServiceIdentity() { return Hatch.ServiceIdentity; }
	public static ServicePayment GetServicePayment() { return Payment.Create(Payment.DefaultProvider); }
	public static ServicePayment GetServicePayment(string provider) { return Payment.Create(provider); }
	public static ServicePayment GetServicePayment(string provider, string bundleId) { return Payment.Create(provider); }
	public static ServiceAssets GetServiceAssets() { return Hatch.ServiceAssets; }
	public static ServiceStorage GetServiceStorage() { return new ServiceStorage(); }
	public static ServiceAds GetServiceAds() { return Hatch.ServiceAds; }
}

public static class CytavikTestDevice
{
	public static void RegisterDevice(string name, Action<bool> done)
	{
		new TestDevice(Hatch.ServiceIdentity).RegisterDevice(name, done);
	}

	public static void UnregisterDevice(string name, Action<bool> done)
	{
		new TestDevice(Hatch.ServiceIdentity).UnregisterDevice(name, done);
	}
}
