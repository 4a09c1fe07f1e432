using UnityEngine;

/// <summary>
/// Base of the SDK test screens. A screen is shown while it is enabled: enabling it calls Show,
/// disabling it (Hide) calls OnHide, and while enabled OnGUI lays out and draws it with Util.
/// </summary>
public abstract class TutorialView : MonoBehaviour
{
	public string TutorialName { get; protected set; }

	/// <summary>Made on the first draw when no one has set it.</summary>
	public TutorialGUIUtil Util { get; set; }

	public abstract void DrawGUI();

	public virtual void Show()
	{
	}

	public virtual void OnHide()
	{
	}

	public void Hide()
	{
		enabled = false;
	}

	protected void Log(string message)
	{
		Debug.Log("[" + TutorialName + "] " + message);
	}

	protected void OnEnable()
	{
		Show();
	}

	protected void OnDisable()
	{
		OnHide();
	}

	protected void OnGUI()
	{
		if (Util == null)
		{
			Util = new TutorialGUIUtil();
		}
		Util.Reset();
		DrawGUI();
	}
}
