/*
 * Maps a level index to a map texture by episode, with episodes split at gate levels as in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisualThemesMap : MonoBehaviour 
{
	[SerializeField]
	private List<Texture> m_themes;

	private List<int> m_gates = new List<int>();

	void Awake()
	{
		m_gates.Clear();
		m_gates.Add(0);
		
		for ( int i = 0; i < SingletonMonoBehaviour<GameManager>.Instance.m_levels.Count; ++i )
		{
			LevelData levelData = SingletonMonoBehaviour<GameManager>.Instance.m_levels[i];
			
			if ( levelData.IsGate )
			{
				m_gates.Add(i);
			}
		}
	}

	public Texture GetLevelBaseElementTexture(int levelIndex)
	{
		Texture returnValue = m_themes[0];
		
		for ( int i = 0; i < m_gates.Count - 1; ++i )
		{
			if ( levelIndex >= m_gates[i] && levelIndex < m_gates[i + 1] )
			{
				// Indices past the list are clamped to the last texture; with 2 textures, a level
				// in episode 3 gets texture 1.
				returnValue = m_themes[Mathf.Min(i, m_themes.Count - 1)];
			}
			else if ( levelIndex >=  m_gates[i + 1] )
			{
				if ( i + 1 <= m_themes.Count - 1 )
				{
					returnValue = m_themes[i + 1];
				}
				else
				{
					returnValue = m_themes[m_themes.Count - 1];
				}
			}
		}
		
		return returnValue;
	}
}
