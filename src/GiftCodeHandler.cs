using UnityEngine;

/// <summary>
/// Offers the soundtrack albums as Google Play gift codes, one code type per album, in the order of
/// m_codeTypes. A type is done once claimed or declined (PlayerPrefs KeyCodeGiven + type = 1);
/// then the next type is offered. The dialog comes on unlocking level index m_firstLevel or later;
/// a postpone waits m_postponeLevels more unlocked levels. The codes redeem on Google Play only.
/// </summary>
public class GiftCodeHandler : SingletonMonoBehaviour<GiftCodeHandler>
{
	public const string KeyCodeGiven = "GiftCode.Given.";
	const string KeyNextLevel = "GiftCode.NextLevel";

	[SerializeField] int[] m_codeTypes = { 1, 2 };
	[SerializeField] int m_firstLevel = 15;
	[SerializeField] int m_postponeLevels = 5;
	[SerializeField] string m_legalText = string.Empty;

	/// <summary>The first type not yet given; 0 when every album has been given.</summary>
	public int CodeType
	{
		get
		{
			foreach (int codeType in m_codeTypes)
			{
				if (PlayerPrefs.GetInt(KeyCodeGiven + codeType, 0) != 1)
				{
					return codeType;
				}
			}
			return 0;
		}
	}

	public string LegalText
	{
		get { return m_legalText; }
	}

	bool IsCodeLeft
	{
		get { return CodeType != 0 && DeviceInfo.ActiveDeviceFamily == DeviceFamily.Android; }
	}

	public bool HasToShowGiftCodeDialog(int levelIndex)
	{
		return IsCodeLeft && levelIndex >= m_firstLevel && levelIndex >= PlayerPrefs.GetInt(KeyNextLevel, 0);
	}

	public void PostponeGiftCodeDialog()
	{
		PlayerPrefs.SetInt(KeyNextLevel, GameProgress.Instance.LastLevelIndex + m_postponeLevels);
	}

	/// <summary>The settings button claims a postponed code: shown once the dialog could have come.</summary>
	public bool ShouldShowSettingsClaimButton()
	{
		return IsCodeLeft && GameProgress.Instance.LastLevelIndex >= m_firstLevel;
	}
}
