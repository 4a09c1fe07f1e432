/*
 * Android notifications singleton that drives a Java notifications class through JNI. Start
 * creates the Java object on the UI thread. Register cancels both local notifications, asks the
 * Java side on the UI thread to register for remote pushes, and marks registration in
 * GameProgress. The token comes back to OnGCMTokenReceived on this GameObject, which sets up the
 * notification service once. Hearts and daily reward notifications use the fixed ids 1 and 2,
 * which scheduling and cancelling share.
 */
using UnityEngine;
using System;
using Ralriro;

public class NotificationManager : SingletonMonoBehaviour<NotificationManager, SingletonPolicyDontDestroy>
{
    [SerializeField]
    private bool m_isDailyRewardEnabled = false;

    private static string javaClassName = "com.cytavik.utils.NotificationsManager";
    private static string unityClassName = "com.cytavik.ralriro.CytavikUnityActivity";
    private static AndroidJavaObject m_notificationsManager;
    private static string GCMSenderId = "YOUR_GCM_SENDER_ID";

    private bool m_isRegisteredForRemote = false;

    private int m_heartsFullID = 1;
    private int m_dailyRewardID = 2;

    public void Register()
    {
        CancelNotification(m_heartsFullID);
        CancelNotification(m_dailyRewardID);
        RunOnUiThread( RegisterForRemoteNotifications );
        SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.SetNotificationRegistered();
    }
    public void Start()
    {
        RunOnUiThread( InstantiateNotificationsManager );
    }

    public void RunOnUiThread(System.Action method)
    {
        // The C# action is wrapped as a Java Runnable and passed to the current activity's
        // runOnUiThread, so it runs on the Android UI thread.
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("runOnUiThread", new AndroidJavaRunnable(method));
    }

    private void InstantiateNotificationsManager()
    {
        m_notificationsManager = new AndroidJavaObject(javaClassName);
    }

    public void OnGCMTokenReceived(string token)
    {
        ServiceNotifications sn = Hatch.ServiceNotifications;
        // Only the first token creates and registers the notification service; once it exists,
        // later tokens are ignored. Both register callbacks are empty.
        if(sn == null)
        {
            Hatch.InitServiceNotifications(token);
            sn = Hatch.ServiceNotifications;

            sn.RegisterDevice(delegate(){ }, delegate(int errorCode, string message){ });
        }
    }

    private void RegisterForRemoteNotifications()
    {
        using(AndroidJavaClass jc = new AndroidJavaClass(javaClassName))
        {
            // The GameObject name and method name let the Java side send the token back to
            // OnGCMTokenReceived.
            jc.CallStatic("RegisterGCMService", new object[] { gameObject.name, "OnGCMTokenReceived", GCMSenderId });
        }
    }

    private void ScheduleNotification(int id, DateTime localTime, string title, string message)
    {
        // Local time becomes UTC milliseconds since the Unix epoch; a time ten seconds after the
        // epoch gives 10000.
        TimeSpan timeSpan = localTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        using(AndroidJavaClass jc = new AndroidJavaClass(javaClassName))
        {
            // The arguments are positional and must match the Java method: id, activity class
            // name, trigger time, title, message, an empty string, icon name and another empty
            // string.
            jc.CallStatic("ScheduleNotification", new object[] { id, unityClassName, (long)timeSpan.TotalMilliseconds, title, message, string.Empty, "small_icon", string.Empty });
        }
    }

    private void CancelNotification(int id)
    {
        using(AndroidJavaClass jc = new AndroidJavaClass(javaClassName))
        {
            jc.CallStatic("CancelNotification", new object[] { id });
        }
    }

    public void ScheduleLocalHeartsAreFull(DateTime localTime)
    {
        // The title is the localized text; the message body is empty.
        ScheduleNotification(
            m_heartsFullID,
            localTime,
            SingletonMonoBehaviour<Localizer>.Instance.Resolve("TID_LOCNOTIFY_FULL_HEARTS").translation,
            string.Empty
        );
    }

    public void CancelLocalHeartsAreFull()
    {
        CancelNotification(m_heartsFullID);
    }

    public void ScheduleLocalDailyRewardAvailabe(DateTime localTime)
    {
        // Serialized switch; while it is false, daily reward notifications are never scheduled.
        if (!m_isDailyRewardEnabled)
            return;
            
        ScheduleNotification(
            m_dailyRewardID,
            localTime,
            SingletonMonoBehaviour<Localizer>.Instance.Resolve("TID_LOCNOTIFY_DAILY_REWARD").translation,
            string.Empty
        );
    }
}
