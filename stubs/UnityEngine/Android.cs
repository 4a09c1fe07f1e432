// Stand-in for Unity's Android Java bridge (AndroidJava*, AndroidJNI*) and the device behind it: this machine has no Java device, so a call
// does nothing and returns a default, and static calls are recorded, except where the device answers (AndroidDevice): runOnUiThread runs its
// runnable, the Twitter kit wrapper's logins answer Success through their proxy and keep the session, and the push service answers a
// registration with the install's token.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public struct jvalue
	{
		public IntPtr l;
	}

	public class AndroidJavaObject : IDisposable
	{
		/// <summary>The last 1000 static calls made on Java classes, e.g. "com.flurry.android.FlurryAgent.logEvent(level_started, java.util.HashMap)"; cleared by Engine.Reset.</summary>
		public static readonly List<string> StandInStaticCalls = new List<string>();

		readonly string m_className;

		static AndroidJavaObject() { Engine.OnReset += StandInStaticCalls.Clear; }
		public AndroidJavaObject(string className, params object[] args) { m_className = className; }

		public void Call(string methodName, params object[] args)
		{
			// The activity runs the runnable on its UI thread; here, at once.
			if (methodName == "runOnUiThread") ((AndroidJavaRunnable)args[0])();
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Nothing<ReturnType>(); }
		public void CallStatic(string methodName, params object[] args)
		{
			Record(methodName, args);
			AndroidDevice.Answer(m_className, methodName, args);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			Record(methodName, args);
			object answer = AndroidDevice.Answer(m_className, methodName, args);
			return answer is ReturnType ? (ReturnType)answer : Nothing<ReturnType>();
		}

		public FieldType Get<FieldType>(string fieldName) { return Nothing<FieldType>(); }
		public void Set<FieldType>(string fieldName, FieldType val) { }
		public FieldType GetStatic<FieldType>(string fieldName) { return Nothing<FieldType>(); }
		public void SetStatic<FieldType>(string fieldName, FieldType val) { }
		public IntPtr GetRawObject() { return IntPtr.Zero; }
		public IntPtr GetRawClass() { return IntPtr.Zero; }
		public void Dispose() { }
		public override string ToString() { return m_className; }

		void Record(string methodName, object[] args)
		{
			StandInStaticCalls.Add(m_className + "." + methodName + "(" + string.Join(", ", args) + ")");
			if (StandInStaticCalls.Count > 1000) StandInStaticCalls.RemoveAt(0);
		}

		/// <summary>default(T), except that a Java object answer is a dummy object, so chained calls don't fail.</summary>
		static T Nothing<T>()
		{
			if (typeof(T) == typeof(AndroidJavaClass))
			{
				return (T)(object)new AndroidJavaClass("java.lang.Object");
			}
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject("java.lang.Object");
			}
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public class AndroidJavaProxy
	{
		public readonly AndroidJavaClass javaInterface;

		public AndroidJavaProxy(string javaInterface) { this.javaInterface = new AndroidJavaClass(javaInterface); }
		public AndroidJavaProxy(AndroidJavaClass javaInterface) { this.javaInterface = javaInterface; }

		/// <summary>The Java side calls the proxy's method of that name (private too), as Unity dispatches it.</summary>
		public virtual AndroidJavaObject Invoke(string methodName, object[] args)
		{
			MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null) throw new Exception("No such proxy method: " + javaInterface + "." + methodName);
			return method.Invoke(this, args) as AndroidJavaObject;
		}
	}

	/// <summary>The device's side of the game's Java plug-ins, for the calls the game waits on; sessions end with the engine.</summary>
	static class AndroidDevice
	{
		const string TwitterKit = "com.cytavik.utils.TwitterKitWrapper";
		const string Notifications = "com.cytavik.utils.NotificationsManager";

		static bool s_guestSession;
		static bool s_userSession;

		static AndroidDevice() { Engine.OnReset += () => s_guestSession = s_userSession = false; }

		public static object Answer(string className, string methodName, object[] args)
		{
			if (className == TwitterKit)
			{
				switch (methodName)
				{
					case "GuestLogin": s_guestSession = true; return ((AndroidJavaProxy)args[0]).Invoke("Success", new object[0]);
					case "Login": s_userSession = true; return ((AndroidJavaProxy)args[0]).Invoke("Success", new object[0]);
					case "IsLoggedIn": return (bool)args[0] ? s_guestSession : s_userSession;
					case "Logout": s_userSession = false; break;
				}
			}
			else if (className == Notifications && methodName == "RegisterGCMService")
			{
				// The push service sends the install's token to the named object's method (UnitySendMessage).
				GameObject receiver = GameObject.Find((string)args[0]);
				if (receiver != null) receiver.SendMessage((string)args[1], PushToken());
			}
			return null;
		}

		/// <summary>One token per install: the data folder stands for the install.</summary>
		static string PushToken()
		{
			return "push-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath))).Substring(0, 24).ToLowerInvariant();
		}
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature = "", bool isStatic = false) { return IntPtr.Zero; }
		public static jvalue[] CreateJNIArgArray(object[] args) { return new jvalue[args == null ? 0 : args.Length]; }
	}

	public static class AndroidJNI
	{
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
	}
}
