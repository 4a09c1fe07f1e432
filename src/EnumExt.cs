using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Extension helpers for collections and transforms.</summary>
public static class EnumExt
{
	public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
	{
		foreach (T item in items)
		{
			action(item);
		}
	}

	/// <summary>The action gets the index first, then the item.</summary>
	public static void ForEachIndex<T>(this IEnumerable<T> items, Action<int, T> action)
	{
		int index = 0;
		foreach (T item in items)
		{
			action(index++, item);
		}
	}

	/// <summary>Shuffles in place.</summary>
	public static void Shuffle<T>(this IList<T> items)
	{
		for (int i = items.Count - 1; i > 0; --i)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T item = items[i];
			items[i] = items[j];
			items[j] = item;
		}
	}

	/// <summary>Depth-first search of the whole hierarchy below the transform; null if no child has the name.</summary>
	public static Transform FindChildRecursively(this Transform parent, string name)
	{
		foreach (Transform child in parent)
		{
			if (child.name == name)
			{
				return child;
			}
			Transform found = child.FindChildRecursively(name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Destroys the children the filter picks (all without one), from the last index down;
	/// immediate destroys them at once, so child indices start from zero again right away.
	/// </summary>
	public static void DestroyAllChildren(this Transform parent, bool immediate = false, Func<Transform, bool> filter = null)
	{
		for (int i = parent.childCount - 1; i >= 0; --i)
		{
			Transform child = parent.GetChild(i);
			if (filter != null && !filter(child))
			{
				continue;
			}
			if (immediate)
			{
				UnityEngine.Object.DestroyImmediate(child.gameObject);
			}
			else
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}
	}
}
