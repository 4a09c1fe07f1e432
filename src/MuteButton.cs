using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Music or sound switch on a settings or pause button: a click toggles its channel in the
/// GameManager, and the icon shows whether that channel is on.
/// </summary>
public class MuteButton : MonoBehaviour
{
	public enum Channel
	{
		Music,
		Sfx
	}

	[SerializeField] private Channel m_channel;
	[SerializeField] private Image m_icon;
	[SerializeField] private Sprite m_spriteOn;
	[SerializeField] private Sprite m_spriteOff;

	private bool IsOn()
	{
		return m_channel == Channel.Music ? SingletonMonoBehaviour<GameManager>.Instance.IsMusicOn() : SingletonMonoBehaviour<GameManager>.Instance.IsSfxOn();
	}

	/// <summary>
	/// The Button's onClick handler; the new state is stored by the GameManager and reported to
	/// analytics as "on" or "off".
	/// </summary>
	public void OnClick()
	{
		if (m_channel == Channel.Music)
		{
			SingletonMonoBehaviour<GameManager>.Instance.ToggleMusic();
		}
		else
		{
			SingletonMonoBehaviour<GameManager>.Instance.ToggleSfx();
		}
		GameAnalytics.SettingsChanged(m_channel == Channel.Music ? "music" : "sound", IsOn() ? "on" : "off");
		Refresh();
	}

	public void Refresh()
	{
		m_icon.sprite = IsOn() ? m_spriteOn : m_spriteOff;
	}
}
