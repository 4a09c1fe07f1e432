/*
 * Tracks whether the object carrying this component moves forward along z, and which theme trigger
 * it crossed last. Start seeds the last trigger from the episode of the level after the last
 * played one, or of the last played level itself when that is the final level.
 * AreWeChangingTexture compares the list positions of the stored and the new trigger, reports the
 * case, and stores the new trigger.
 */
using UnityEngine;
using System.Collections.Generic;

public class VisualThemeController : MonoBehaviour
{
	[SerializeField] List<VisualThemeTrigger> m_visualThemeTriggers = null;
	private VisualThemeTrigger m_latestTriggerEntered = null;
	
	private float m_zPrevValue;
	private bool m_movingForward;

	public enum TriggerEnterCases
	{
		LaterOnSpline,
		SameAndMovingForward,
		SameAndMovingBack,
		BeforeOnSpline,
		Default
	}
	
	private void Start()
	{
		if (m_latestTriggerEntered == null) 
		{
			int levelBasedOnSavedProgress = SingletonMonoBehaviour<GameManager>.Instance.LastPlayedLevelIndex;
			
			if (SingletonMonoBehaviour<GameManager>.Instance.IsLastLevel (levelBasedOnSavedProgress))
				SetLatestTriggerEnteredBasedOnLastPlayedLevel (levelBasedOnSavedProgress);
			else
				SetLatestTriggerEnteredBasedOnLastPlayedLevel (levelBasedOnSavedProgress + 1);
		}
	}
	
	public void SetLatestTriggerEnteredBasedOnLastPlayedLevel(int lastPlayedLevelIndex)
	{
		int episode = SingletonMonoBehaviour<MapManager, SingletonPolicyBase>.Instance.VisualThemes.GetEpisodeBasedOnLastPlayedLevel (lastPlayedLevelIndex);
		m_latestTriggerEntered = m_visualThemeTriggers [episode];
	}

	private void Update()
	{	
		// Forward means z grew since the previous frame; an unchanged z counts as not moving
		// forward.
		if (m_zPrevValue < this.transform.position.z) 
			m_movingForward = true;
		else 
			m_movingForward = false;
		
		m_zPrevValue = this.transform.position.z;
	}

	public TriggerEnterCases AreWeChangingTexture( VisualThemeTrigger triggerEntered )
	{
		// Both indexes come from the serialized list, and a trigger missing from it gives -1. E.g.
		// stored 2 and entered 3 gives LaterOnSpline; stored 3 and entered 3 while z shrinks gives
		// SameAndMovingBack.
		int i = m_visualThemeTriggers.IndexOf( m_latestTriggerEntered );
		int j = m_visualThemeTriggers.IndexOf( triggerEntered );
		
		if ( i < j )
		{
			m_latestTriggerEntered = triggerEntered;
			return TriggerEnterCases.LaterOnSpline;
		}
		else if ( i == j && m_movingForward == true )
		{
			m_latestTriggerEntered = triggerEntered;
			return TriggerEnterCases.SameAndMovingForward;
		}
		else if ( i == j  && m_movingForward == false )
		{
			m_latestTriggerEntered = triggerEntered;
			return TriggerEnterCases.SameAndMovingBack;
		}
		else if (i > j)
		{
			m_latestTriggerEntered = triggerEntered;
			return TriggerEnterCases.BeforeOnSpline;
		}
		
		return TriggerEnterCases.Default;
	}
	
	public bool IsCameraMovingForward()
	{
		return m_movingForward;
	}
}
