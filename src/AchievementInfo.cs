/*
 * Holds one achievement's id, completion percentage and completed flag as mutable properties that
 * the manager's cache updates in place.
 */
using UnityEngine;

public class AchievementInfo
{
	public AchievementInfo(string id, double progress, bool completed)
	{
		Id = id;
		PercentCompleted = progress;
		Completed = completed;
	}

	public string Id { get; set; }
	public double PercentCompleted { get; set; }
	public bool Completed { get; set; }
}
