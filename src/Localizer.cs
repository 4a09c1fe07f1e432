using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Translations of the game's TID_* terms from the Resources text m_tablePath, one object of
/// term to text per locale: { "en": { "TID_FULL": "Full", ... } }. The first locale is loaded at
/// start; an unknown term resolves to itself.
/// </summary>
public class Localizer : SingletonMonoBehaviour<Localizer>
{
	public class Translation
	{
		public string term;
		public string translation;
	}

	[SerializeField] string m_tablePath = "localization";

	Dictionary<string, object> m_table;
	int m_localeIndex;

	/// <summary>Read on first use, as a translation may be asked for before this Awake.</summary>
	Dictionary<string, object> Table
	{
		get
		{
			if (m_table == null)
			{
				m_table = JsonReader.Deserialize<Dictionary<string, object>>(Resources.Load<TextAsset>(m_tablePath).text);
			}
			return m_table;
		}
	}

	public string[] Locales
	{
		get { return Table.Keys.ToArray(); }
	}

	public string CurrentLocale
	{
		get { return Locales[m_localeIndex]; }
	}

	protected override void Awake()
	{
		base.Awake();
		LoadLocale(0);
	}

	/// <summary>Moves to the next locale, back to the first after the last.</summary>
	public void NextLocale()
	{
		LoadLocale((m_localeIndex + 1) % Locales.Length);
	}

	void LoadLocale(int index)
	{
		m_localeIndex = index;
		EventManager.SendEvent(new LocalizationReloaded(CurrentLocale));
	}

	/// <summary>With args, the translation is formatted with them.</summary>
	public Translation Resolve(string term, params object[] args)
	{
		var texts = (Dictionary<string, object>)Table[CurrentLocale];
		object text;
		string translation = term != null && texts.TryGetValue(term, out text) ? (string)text : term;
		if (args != null && args.Length > 0)
		{
			translation = string.Format(translation, args);
		}
		return new Translation() { term = term, translation = translation };
	}
}
