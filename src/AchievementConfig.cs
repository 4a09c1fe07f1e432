/*
 * Inspector-set pair of an achievement id and the count that completes it.
 */
using UnityEngine;

[System.Serializable]
public class AchievementConfig
{
	public string m_id;
	public int m_limit;
}
