/*
 * Asks to enable notifications: enabling registers with the notification manager and closes 0.5 s
 * later on unscaled time; Later postpones the dialog and closes at once.
 */
using System;

public class PopupNotifications : PopupBase
{
	public void UpdateModel( Action onExitClosing )
	{
		m_onExitClosing = onExitClosing;
	}

	public void EnableNotifications()
	{
		SingletonMonoBehaviour<NotificationManager, SingletonPolicyDontDestroy>.Instance.Register();

		LeanTween.delayedCall( gameObject, 0.5f, delegate() { Close(); } ).setUseEstimatedTime( true );
	}

	public void Later()
	{
		SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.PostponeNotificationDialog();
		Close();
	}
}
