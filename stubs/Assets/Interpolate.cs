// Stand-in for the Interpolate community script: the Catmull-Rom spline through a list of nodes.
using System.Collections.Generic;
using UnityEngine;

public static class Interpolate
{
	/// <summary>
	/// Points along a Catmull-Rom spline through the nodes' positions: the first node, then slices
	/// points per segment ending on the next node (1 + (n-1)*slices points, or n*slices + 1 when
	/// loop closes the path back to the first node). End segments use the end node as their outer
	/// neighbour.
	/// </summary>
	public static IEnumerable<Vector3> NewCatmullRom(IList<Transform> nodes, int slices, bool loop)
	{
		int n = nodes.Count;
		if (n == 0) yield break;
		yield return nodes[0].position;
		if (n == 1) yield break;
		int steps = Mathf.Max(1, slices);
		int segments = loop ? n : n - 1;
		for (int i = 0; i < segments; i++)
		{
			Vector3 p0 = Node(nodes, i - 1, loop), p1 = Node(nodes, i, loop);
			Vector3 p2 = Node(nodes, i + 1, loop), p3 = Node(nodes, i + 2, loop);
			for (int s = 1; s <= steps; s++)
				yield return CatmullRom(p0, p1, p2, p3, (float)s / steps);
		}
	}

	static Vector3 Node(IList<Transform> nodes, int i, bool loop)
	{
		int n = nodes.Count;
		i = loop ? ((i % n) + n) % n : Mathf.Clamp(i, 0, n - 1);
		return nodes[i].position;
	}

	/// <summary>The uniform Catmull-Rom segment from p1 (t = 0) to p2 (t = 1).</summary>
	static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float t2 = t * t, t3 = t2 * t;
		return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}
}
