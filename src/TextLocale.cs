using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Writes the translation of m_term into the Text beside it on enable, on each language load and
/// on RefreshTranslation, then hands the Text to m_onLocalize (a popup's SetChallengeText fills in
/// a text with no term this way).
/// </summary>
[RequireComponent(typeof(Text))]
public class TextLocale : MonoBehaviour
{
	[Serializable]
	public class LocalizeEvent : UnityEvent<Text>
	{
	}

	[SerializeField] string m_term;
	[SerializeField] LocalizeEvent m_onLocalize = new LocalizeEvent();

	void OnEnable()
	{
		EventManager.Connect<LocalizationReloaded>(OnLocalizationReloaded);
		RefreshTranslation();
	}

	void OnDisable()
	{
		EventManager.Disconnect<LocalizationReloaded>(OnLocalizationReloaded);
	}

	void OnLocalizationReloaded(LocalizationReloaded e)
	{
		RefreshTranslation();
	}

	public void RefreshTranslation()
	{
		Text text = GetComponent<Text>();
		if (!string.IsNullOrEmpty(m_term))
		{
			text.text = SingletonMonoBehaviour<Localizer>.Instance.Resolve(m_term).translation;
		}
		m_onLocalize.Invoke(text);
	}
}
