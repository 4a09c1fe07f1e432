/*
 * Singleton that forwards analytics sessions and events to an Android Java agent class through
 * Unity's JNI bridge. Each public instance method returns early in the editor or when m_enabled is
 * off. Otherwise it calls a static wrapper, which opens the Java class, makes its static calls and
 * disposes the handles. Awake starts a session as soon as the singleton is created. The static
 * wrappers do no editor or enabled checks themselves.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlurryManager : SingletonMonoBehaviour<FlurryManager> 
{
	private string m_flurryKey = "YOUR_FLURRY_API_KEY";
	[SerializeField]
	private bool m_enabled = true;

	/// <summary>
	/// DataHolder hands out this dictionary by reference, so callers can change its contents.
	/// </summary>
	private Dictionary<string, string> m_dataHolder = new Dictionary<string, string> ();

	public Dictionary<string, string> DataHolder 
	{
		get{
			return this.m_dataHolder;
		}
	}
	
	protected override void Awake ()
	{
		base.Awake ();
		StartSession ();
	}

	public void StartSession()
	{
		if (Application.isEditor)
				return;
		if (!m_enabled)
			return;
		FlurryStartSession (m_flurryKey);
	}

	public void EndSession()
	{
		if (Application.isEditor)
						return;
		if (!m_enabled)
			return;
		FlurryEndSession ();
	}

	public void LogEvent(string eventName)
	{
		if (Application.isEditor) 
		{
			return;
		}
		if (!m_enabled)
			return;
		FlurryLogEvent (eventName);
	}

	public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters)
	{
		if (Application.isEditor) 
		{
			return;
		}
		if (!m_enabled)
			return;
		FlurryLogEventWithParameters (eventName, parameters);
	}

	public static void FlurryStartSession(string apiKey)
	{
		using( AndroidJavaClass jc = new AndroidJavaClass( "com.flurry.android.FlurryAgent" ) )
		{
			using( AndroidJavaObject context = GetContext() )
			{
				// Logging is switched on first. The key and the current activity go to init before
				// onStartSession.
				jc.CallStatic("setLogEnabled", new object[] { true });
				jc.CallStatic("init", new object[] { context, apiKey });
				jc.CallStatic("onStartSession", new object[] { context });
			}
		}
	}

	public static void FlurryEndSession()
	{
		using( AndroidJavaClass jc = new AndroidJavaClass( "com.flurry.android.FlurryAgent" ) )
		{
			using(AndroidJavaObject context = GetContext())
				jc.CallStatic("onEndSession", new object[] { context });
		}
	}

	public static void FlurryLogEvent(string eventName)
	{
		using( AndroidJavaClass jc = new AndroidJavaClass( "com.flurry.android.FlurryAgent") )
		{
			jc.CallStatic("logEvent", new object[] { eventName });
		}
	}

	public static void FlurryLogEventWithParameters(string eventName, Dictionary<string, string> parameters)
	{
		using( AndroidJavaClass jc = new AndroidJavaClass( "com.flurry.android.FlurryAgent") )
		{
			using(AndroidJavaObject jParameters = ConvertToHashMap (parameters))
				jc.CallStatic<AndroidJavaObject>("logEvent", new object[] { eventName, jParameters });
		}
	}

	private static AndroidJavaObject GetContext() 
	{
		using( AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer") )
		{
			// Reads UnityPlayer.currentActivity; each caller disposes the result in its own using
			// block.
			return jc.GetStatic<AndroidJavaObject>("currentActivity");
		}
	}

    static AndroidJavaObject ConvertToHashMap(Dictionary<string, string> parameters)
    {
        // Builds a java.util.HashMap through raw JNI. The put method ID is looked up once. Each
        // pair is then wrapped as two Java strings and passed to put through the reused args
        // array. Key and value handles are disposed after each put. The returned map is disposed
        // by the caller, and an empty dictionary yields an empty map.
        AndroidJavaObject map = new AndroidJavaObject("java.util.HashMap");
        object[] args = new object[2];
        args[0] = string.Empty;
        args[1] = string.Empty;

        System.IntPtr methodID = AndroidJNIHelper.GetMethodID(map.GetRawClass(), "put",
            "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
        foreach (var item in parameters)
        {
            using (AndroidJavaObject key = new AndroidJavaObject("java.lang.String", item.Key))
            {
                using (AndroidJavaObject value = new AndroidJavaObject("java.lang.String", item.Value))
                {
                    args[0] = key;
                    args[1] = value;
                    AndroidJNI.CallObjectMethod(map.GetRawObject(), methodID, AndroidJNIHelper.CreateJNIArgArray(args));
                }
            }
        }
        return map;
    }
}
