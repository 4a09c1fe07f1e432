// Stand-in for Unity's immediate-mode GUI and Gizmos: nothing is drawn, and a button is pressed only by a test's click.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
	}

	public static class GUI
	{
		static readonly List<string> s_clicks = new List<string>();

		static GUI() { Engine.OnReset += s_clicks.Clear; }

		/// <summary>A test's own click: the next button drawn (in OnGUI) with exactly this text is pressed, once.</summary>
		public static void StandInClick(string text) { s_clicks.Add(text); }

		public static bool Button(Rect position, string text) { return s_clicks.Remove(text); }
		public static bool Button(Rect position, Texture image) { return false; }
		public static void Label(Rect position, string text) { }
		public static string TextField(Rect position, string text) { return text; }
	}
}
