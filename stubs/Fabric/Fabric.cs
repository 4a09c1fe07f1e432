// Stand-in for the Fabric audio middleware: components found by name, events and parameters recorded, no sound.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	public enum EventAction { PlaySound, StopSound }

	/// <summary>An audio node of the Fabric hierarchy: a GameObject under the FabricManager.</summary>
	public class Component : MonoBehaviour
	{
		public bool Mute { get; set; }
	}

	public class GroupComponent : Component
	{
	}

	/// <summary>An audio file component whose clip is loaded from a URL once initialised.</summary>
	public class WwwAudioComponent : Component
	{
		public string AudioClipReference;
		public AudioType _audioType;
		public bool _isStreaming;

		Component m_parent;

		/// <summary>The component it was initialised under; before that, the nearest Fabric component above it.</summary>
		public Component ParentComponent
		{
			get
			{
				for (Transform t = transform.parent; m_parent == null && t != null; t = t.parent)
					m_parent = t.GetComponent<Component>();
				return m_parent;
			}
		}

		public bool IsInitialised { get; private set; }

		public void Initialise(Component parentComponent, bool isComponentInstance)
		{
			m_parent = parentComponent;
			IsInitialised = true;
		}
	}

	/// <summary>The scene's Fabric root; the components live on its child objects.</summary>
	public class FabricManager : MonoBehaviour
	{
		static FabricManager s_instance;

		/// <summary>Set in Awake; found in the scene if asked for before that Awake ran.</summary>
		public static FabricManager Instance
		{
			get { return s_instance != null ? s_instance : (s_instance = FindObjectOfType<FabricManager>()); }
		}

		void Awake()
		{
			s_instance = this;
		}

		/// <summary>
		/// Finds a component, active or not, by its object's name or by its path: the names of the
		/// objects from below the manager down to it, joined with '_' ("FabricAudio_Music_Music_IngameMusic").
		/// </summary>
		public Component GetComponentByName(string name)
		{
			foreach (Component c in GetComponentsInChildren<Component>(true))
			{
				if (c.gameObject.name == name || PathOf(c) == name) return c;
			}
			return null;
		}

		string PathOf(Component c)
		{
			string path = c.gameObject.name;
			for (Transform t = c.transform.parent; t != null && t != transform; t = t.parent)
				path = t.gameObject.name + "_" + path;
			return path;
		}
	}

	/// <summary>What one PostEvent or SetParameter call asked for.</summary>
	public class PostedEvent
	{
		public string EventName;
		public EventAction Action;
		public string Parameter;
		public float Value;
		public GameObject Target;

		public override string ToString()
		{
			return Parameter == null ? EventName + " " + Action : EventName + " " + Parameter + "=" + Value;
		}
	}

	/// <summary>Receives the game's audio events; keeps the latest ones in Posted and plays nothing.</summary>
	public class EventManager
	{
		const int s_keep = 64;
		static EventManager s_instance;

		static EventManager()
		{
			Engine.OnReset += () => s_instance = null;
		}

		public static EventManager Instance
		{
			get { return s_instance ?? (s_instance = new EventManager()); }
		}

		public readonly List<PostedEvent> Posted = new List<PostedEvent>();

		public void PostEvent(string eventName, EventAction action = EventAction.PlaySound, GameObject parentGameObject = null)
		{
			Record(new PostedEvent { EventName = eventName, Action = action, Target = parentGameObject });
		}

		public void SetParameter(string eventName, string parameterName, float value, GameObject parentGameObject = null)
		{
			Record(new PostedEvent { EventName = eventName, Parameter = parameterName, Value = value, Target = parentGameObject });
		}

		void Record(PostedEvent e)
		{
			Posted.Add(e);
			if (Posted.Count > s_keep) Posted.RemoveAt(0);
		}
	}
}
