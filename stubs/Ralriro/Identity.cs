// Stand-in for the SDK's sign-in: the device's guest account (kept in a file), a stand-in Facebook
// user whose friends are StandInAccounts.Friends, access tokens from StandInAccounts, the age dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Ralriro
{
	public class Identity
	{
		public enum LoginMethod { LoginAuto, LoginGuest, LoginFacebook }
		public enum LoginView { ViewSignIn }
		public enum StatusCode { UserNotLoggedIn, UserGuest, UserRegistered }
	}

	/// <summary>
	/// One account per device. A Facebook login links the stand-in Facebook user to that account (its
	/// uid is the account id, as the game server expects); Logout unlinks it and the guest stays signed in.
	/// </summary>
	public class ServiceIdentity : Identity
	{
		public delegate void LoginSuccessCallback();
		public delegate void LoginFailureCallback(int errorCode, string message);
		public delegate void AccessTokenSuccessCallback(string accessToken);
		public delegate void AccessTokenFailureCallback(int errorCode, string message);
		public delegate void ValidateNicknameSuccessCallback(bool isValid, string message);
		public delegate void ValidateNicknameFailureCallback(string message);

		internal const int ErrorNotLoggedIn = 1;
		internal const int ErrorCancelled = 2;

		static string s_segment;

		string m_accountId;
		User.SocialNetworkProfile m_facebook;
		string m_token;

		static ServiceIdentity() { Engine.OnReset += () => s_segment = null; }
		internal ServiceIdentity() { }

		/// <summary>A test's own call: the backend puts the signed-in account in this segment (e.g. "coppa") until the engine is reset.</summary>
		public static void StandInSetSegment(string segment) { s_segment = segment; }

		/// <summary>The signed-in account; null until the first login completes.</summary>
		internal string AccountId { get { return m_accountId; } }
		internal User.SocialNetworkProfile FacebookProfile { get { return m_facebook; } }

		/// <summary>The Facebook friends: none unless the stand-in Facebook user is linked.</summary>
		internal Users Friends()
		{
			Users users = new Users();
			if (m_facebook != null) users.AddRange(StandInAccounts.Friends.Select(a => new User(a)));
			return users;
		}

		/// <summary>
		/// Every login gets its own access token. LoginAuto keeps the linked network (also from an
		/// earlier run on the device), LoginGuest unlinks it.
		/// </summary>
		public void Login(LoginMethod method, LoginSuccessCallback success, LoginFailureCallback failure)
		{
			SdkQueue.Post(() =>
			{
				m_accountId = DeviceAccountId();
				if (method == LoginMethod.LoginFacebook)
				{
					m_facebook = null;
					File.WriteAllText(FacebookLinkPath, m_accountId);
				}
				else if (method == LoginMethod.LoginGuest)
				{
					File.Delete(FacebookLinkPath);
				}
				if (File.Exists(FacebookLinkPath))
				{
					m_facebook = m_facebook ?? new User.SocialNetworkProfile { SocialNetwork = User.SocialNetwork.SocialNetworkFacebook, Uid = m_accountId };
				}
				else
				{
					m_facebook = null;
				}
				m_token = null;
				success();
			});
		}

		/// <summary>Nobody is there to answer the sign-in view, so it ends as cancelled.</summary>
		public void LoginWithUi(LoginView view, LoginSuccessCallback success, LoginFailureCallback failure)
		{
			SdkQueue.Post(() => failure(ErrorCancelled, "sign-in view cancelled"));
		}

		public void Logout()
		{
			m_facebook = null;
			File.Delete(FacebookLinkPath);
		}

		public StatusCode GetStatus()
		{
			if (m_accountId == null) return StatusCode.UserNotLoggedIn;
			return m_facebook != null ? StatusCode.UserRegistered : StatusCode.UserGuest;
		}

		public UserProfile GetUserProfile() { return m_accountId != null ? new UserProfile(m_accountId, m_facebook) : null; }

		/// <summary>The token of this login, or a new one once StandInAccounts no longer knows it (expired).</summary>
		public void FetchAccessToken(AccessTokenSuccessCallback success, AccessTokenFailureCallback failure)
		{
			SdkQueue.Post(() =>
			{
				string owner;
				if (m_accountId == null)
				{
					failure(ErrorNotLoggedIn, "not logged in");
					return;
				}
				if (!StandInAccounts.TryResolveToken(m_token, out owner)) m_token = StandInAccounts.IssueToken(m_accountId);
				success(m_token);
			});
		}

		/// <summary>The user's segment on the maker's backend: guests and Facebook users, unless a test set another.</summary>
		public string GetSegment()
		{
			StatusCode status = GetStatus();
			return status == StatusCode.UserNotLoggedIn ? string.Empty : s_segment ?? (status == StatusCode.UserGuest ? "guest" : "registered");
		}

		public void ValidateNickname(string nickname, bool checkUnique, ValidateNicknameSuccessCallback success, ValidateNicknameFailureCallback failure)
		{
			string problem = NicknameProblem(nickname ?? string.Empty, checkUnique);
			SdkQueue.Post(() =>
			{
				if (m_accountId == null) failure("not logged in");
				else success(problem == null, problem ?? string.Empty);
			});
		}

		static string NicknameProblem(string nickname, bool checkUnique)
		{
			if (nickname.Length < 3 || nickname.Length > 16) return "a nickname has 3 to 16 characters";
			if (!nickname.All(c => char.IsLetterOrDigit(c) || c == '_')) return "a nickname has only letters, digits and _";
			if (checkUnique && StandInAccounts.Friends.Any(a => string.Equals(a.Name, nickname, StringComparison.OrdinalIgnoreCase))) return "the nickname is taken";
			return null;
		}

		/// <summary>There while the device's account has the stand-in Facebook user linked.</summary>
		static string FacebookLinkPath { get { return Path.Combine(Application.persistentDataPath, "ralriro-facebook.txt"); } }

		/// <summary>The device's guest account, made on the first login and kept for the next runs.</summary>
		static string DeviceAccountId()
		{
			string path = Path.Combine(Application.persistentDataPath, "ralriro-account.txt");
			if (!File.Exists(path)) File.WriteAllText(path, "acc-" + Guid.NewGuid().ToString("N").Substring(0, 12));
			return File.ReadAllText(path).Trim();
		}
	}

	public class UserProfile
	{
		public static readonly string ProfileFirstName = "firstName";
		public static readonly string ProfileLastName = "lastName";
		public static readonly string ProfileBirthday = "birthday";

		/// <summary>What the stand-in Facebook user shares; a guest shares nothing, and no account has a nickname or e-mail.</summary>
		static readonly Dictionary<string, string> s_facebookUser = new Dictionary<string, string> { { ProfileFirstName, "Sam" }, { ProfileLastName, "Player" } };

		readonly string m_accountId;
		readonly User.SocialNetworkProfile m_social;

		internal UserProfile(string accountId, User.SocialNetworkProfile social)
		{
			m_accountId = accountId;
			m_social = social;
		}

		internal string DisplayName { get { return m_social != null ? GetParameter(ProfileFirstName) + " " + GetParameter(ProfileLastName) : "Guest"; } }

		public string GetParameter(string key)
		{
			string value;
			return m_social != null && s_facebookUser.TryGetValue(key, out value) ? value : string.Empty;
		}

		public string GetSharedAccountId() { return m_accountId; }
		public string GetNickname() { return string.Empty; }
		public string GetEmailAddress() { return string.Empty; }

		/// <summary>The linked social network's profile; null for a guest.</summary>
		public User.SocialNetworkProfile GetLoggedInSocialNetwork() { return m_social; }
	}

	/// <summary>Another user of the maker's backend: here one of StandInAccounts' friends.</summary>
	public class User
	{
		public enum Type { TypeSocial }
		public enum SocialNetwork { SocialNetworkFacebook }

		public class SocialNetworkProfile
		{
			public User.SocialNetwork SocialNetwork { get; internal set; }
			public string Uid { get; internal set; }
			/// <summary>Stand-in users have no picture: null.</summary>
			public string AvatarUrl { get; internal set; }
		}

		readonly StandInAccounts.Account m_account;

		internal User(StandInAccounts.Account account) { m_account = account; }
		public string GetAccountId() { return m_account.AccountId; }
		public string GetName(Type type) { return m_account.Name; }
		public string GetAvatarUrl(Type type, int size) { return null; }

		public SocialNetworkProfiles GetSocialNetworkProfiles()
		{
			return new SocialNetworkProfiles { new SocialNetworkProfile { SocialNetwork = SocialNetwork.SocialNetworkFacebook, Uid = m_account.FacebookId } };
		}
	}

	/// <summary>Registers a device as a test device; it takes a signed-in account.</summary>
	public class TestDevice
	{
		static readonly HashSet<string> s_registered = new HashSet<string>();
		readonly ServiceIdentity m_identity;

		public TestDevice(ServiceIdentity identity) { m_identity = identity; }
		public static string GetDeviceName() { return Environment.MachineName; }

		public void RegisterDevice(string name, Action<bool> done)
		{
			SdkQueue.Post(() =>
			{
				if (m_identity.AccountId != null) s_registered.Add(name);
				done(m_identity.AccountId != null);
			});
		}

		internal void UnregisterDevice(string name, Action<bool> done) { SdkQueue.Post(() => done(s_registered.Remove(name))); }
	}

	/// <summary>
	/// The age (COPPA) dialog. No user is there to answer it: Show reports cancel unless a test's own
	/// call has given the answer with StandInSetAnswer.
	/// </summary>
	public class AgeGenderQuery
	{
		public class Color
		{
			readonly string m_name;

			Color(string name) { m_name = name; }

			public static Color Yellow() { return new Color("yellow"); }
			public static Color Red() { return new Color("red"); }
		}

		public delegate void SuccessCallback(int age, string dateOfBirth, string gender);
		public delegate void CancelCallback();

		static DateTime? s_answerDateOfBirth;
		static string s_answerGender;

		readonly string m_message;
		bool m_requiresGender;
		Color m_textColor;
		Color m_highlightColor;

		static AgeGenderQuery() { Engine.OnReset += () => s_answerDateOfBirth = null; }
		public AgeGenderQuery(bool requiresDateOfBirth) : this(requiresDateOfBirth, string.Empty) { }
		public AgeGenderQuery(bool requiresDateOfBirth, string message) { m_message = message; }

		/// <summary>A test's own call: the answer the next dialogs get (until the engine is reset).</summary>
		public static void StandInSetAnswer(DateTime dateOfBirth, string gender)
		{
			s_answerDateOfBirth = dateOfBirth.Date;
			s_answerGender = gender;
		}

		public void SetTextColor(Color color) { m_textColor = color; }
		public void SetHighlightColor(Color color) { m_highlightColor = color; }
		public void SetRequiresGender(bool requiresGender) { m_requiresGender = requiresGender; }

		/// <summary>The age is counted in whole years from the date of birth to today.</summary>
		public void Show(SuccessCallback success, CancelCallback cancel)
		{
			DateTime? born = s_answerDateOfBirth;
			string gender = m_requiresGender ? s_answerGender : string.Empty;
			SdkQueue.Post(() =>
			{
				if (born == null)
				{
					cancel();
					return;
				}
				DateTime today = DateTime.Today;
				int age = today.Year - born.Value.Year - (today < born.Value.AddYears(today.Year - born.Value.Year) ? 1 : 0);
				success(age, born.Value.ToString("yyyy-MM-dd"), gender);
			});
		}
	}
}
