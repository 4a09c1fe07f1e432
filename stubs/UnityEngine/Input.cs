// Stand-in for Unity's Input: mouse, keys, typed text and touches that the player and the tests set, and the OnMouse* messages to the collider under the mouse.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>
	/// The Set* calls are the driver. A button or key change is seen by the game from the next frame on:
	/// GetMouseButtonDown/Up and GetKeyDown/Up hold for exactly that frame. A press and a release made
	/// between the same two frames are seen in two frames, one after the other. Typed text is seen in
	/// the next frame only.
	/// </summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		static readonly List<KeyValuePair<KeyCode, bool>> s_changes = new List<KeyValuePair<KeyCode, bool>>();
		static string s_typed = "";
		static string s_inputString = "";
		static Touch[] s_touches = new Touch[0];
		static GameObject s_mouseDownObject;

		static Input()
		{
			Engine.BeforeUpdate += NextFrame;
			Engine.OnReset += Clear;
		}

		public static Vector3 mousePosition { get; private set; }
		public static string inputString { get { return s_inputString; } }
		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
		public static int touchCount { get { return s_touches.Length; } }

		public static Touch GetTouch(int index) { return s_touches[index]; }
		public static bool GetMouseButton(int button) { return s_held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return s_down.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return s_up.Contains(KeyCode.Mouse0 + button); }
		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }

		/// <summary>Driver: moves the mouse at once (screen pixels, origin bottom-left).</summary>
		public static void SetMousePosition(Vector3 position) { mousePosition = position; }
		/// <summary>Driver: presses (true) or releases a mouse button from the next frame on.</summary>
		public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }
		/// <summary>Driver: presses (true) or releases a key from the next frame on.</summary>
		public static void SetKey(KeyCode key, bool pressed) { s_changes.Add(new KeyValuePair<KeyCode, bool>(key, pressed)); }
		/// <summary>Driver: text typed before the next frame, seen as inputString in that frame.</summary>
		public static void SetInputString(string text) { s_typed += text; }
		/// <summary>Driver: the touches seen from now on.</summary>
		public static void SetTouches(params Touch[] touches) { s_touches = (Touch[])touches.Clone(); }

		static void Clear()
		{
			s_held.Clear();
			s_down.Clear();
			s_up.Clear();
			s_changes.Clear();
			s_typed = "";
			s_inputString = "";
			s_touches = new Touch[0];
			s_mouseDownObject = null;
			mousePosition = Vector3.zero;
		}

		static void NextFrame()
		{
			s_down.Clear();
			s_up.Clear();
			for (int i = 0; i < s_changes.Count; i++)
			{
				KeyCode key = s_changes[i].Key;
				if (s_down.Contains(key) || s_up.Contains(key))
				{
					continue;
				}
				if (s_changes[i].Value && s_held.Add(key))
				{
					s_down.Add(key);
				}
				else if (!s_changes[i].Value && s_held.Remove(key))
				{
					s_up.Add(key);
				}
				s_changes.RemoveAt(i--);
			}
			s_inputString = s_typed;
			s_typed = "";
			SendMouseEvents();
		}

		/// <summary>As Unity does for the left button: OnMouseDown to the collider's object under the mouse, OnMouseDrag while held, OnMouseUp (and OnMouseUpAsButton when still over it) at release.</summary>
		static void SendMouseEvents()
		{
			if (GetMouseButtonDown(0))
			{
				s_mouseDownObject = Physics.PickObject(mousePosition);
				Send(s_mouseDownObject, "OnMouseDown");
			}
			else if (GetMouseButtonUp(0))
			{
				GameObject target = s_mouseDownObject;
				s_mouseDownObject = null;
				Send(target, "OnMouseUp");
				if (target != null && Physics.PickObject(mousePosition) == target)
				{
					Send(target, "OnMouseUpAsButton");
				}
			}
			else if (GetMouseButton(0))
			{
				Send(s_mouseDownObject, "OnMouseDrag");
			}
		}

		static void Send(GameObject target, string message)
		{
			if (target != null)
			{
				target.SendMessage(message, null, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
