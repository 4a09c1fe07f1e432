using UnityEngine;

/// <summary>The game's first scene.</summary>
public static class FirstScene
{
	public static void Build()
	{
	}
}
