// Stand-in for Unity's GameObject: components, active self/in hierarchy with the messages that follow, tag, layer, Find*, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed partial class GameObject : Object
	{
		static readonly List<GameObject> s_all = new List<GameObject>();

		internal readonly List<Component> m_components = new List<Component>();
		Transform m_transform;
		string m_tag = "Untagged";
		internal bool m_activeSelf = true;
		internal bool m_isAsset;
		internal bool m_dontDestroyOnLoad;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			m_transform = (Transform)Attach(new Transform());
			s_all.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws a
		/// UnityException when the tag is not defined in the project's tag list.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value; } }
		public bool CompareTag(string tag) { return m_tag == tag; }

		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); } }

		/// <summary>An asset: made by Engine.NewPrefab or under one. Assets get no messages and are not found.</summary>
		internal bool IsAsset { get { return m_transform.root.gameObject.m_isAsset; } }

		/// <summary>Whether its behaviours are live: in the scene, not destroyed and active in the hierarchy.</summary>
		internal bool IsLive { get { return !m_destroyed && activeInHierarchy && !IsAsset; } }

		public void SetActive(bool value)
		{
			if (m_activeSelf != value)
			{
				m_activeSelf = value;
				RefreshTree();
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>Adds the component (and the ones its [RequireComponent] names); a RectTransform replaces the Transform.</summary>
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform))
			{
				if (!(m_transform is RectTransform))
				{
					RectTransform rect = new RectTransform();
					rect.m_gameObject = this;
					m_transform.MoveTo(rect);
					m_components[m_components.IndexOf(m_transform)] = rect;
					m_transform.m_destroyed = true;
					m_transform = rect;
				}
				return m_transform;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
				{
					if (required != null && GetComponent(required) == null)
					{
						AddComponent(required);
					}
				}
			}
			Component c = Attach((Component)Activator.CreateInstance(type, true));
			if (c is MonoBehaviour && !Engine.IsBuilding)
			{
				((MonoBehaviour)c).UpdateState();
			}
			return c;
		}

		internal Component Attach(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
			if (c is MonoBehaviour)
			{
				MonoBehaviour.s_all.Add((MonoBehaviour)c);
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
			}
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			// Collect's activeInHierarchy check also applies here. An object that is not active in
			// the hierarchy therefore yields an empty array in this stub, unlike Unity, whose
			// GetComponents returns an object's components whatever its active state.
			Collect(list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		/// <summary>This object's and its descendants' components of type T, depth first; inactive objects are skipped unless asked for.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(list, includeInactive, false);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive, bool selfOnly)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in m_components)
			{
				if (c is T && !c.m_destroyed) list.Add((T)(object)c);
			}
			if (!selfOnly)
			{
				foreach (Transform child in m_transform.m_children) child.gameObject.Collect(list, includeInactive, false);
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (t.gameObject.activeInHierarchy)
				{
					T c = t.gameObject.GetComponent<T>();
					if (c != null) return c;
				}
			}
			return default(T);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		/// <summary>Calls every method of that name (with no parameter, or one taking the value) on this object's behaviours.</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (Component c in m_components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					MethodInfo m = mb != null ? MessageTable.FindReceiver(mb.GetType(), methodName, value) : null;
					if (m != null && !mb.m_destroyed)
					{
						received = true;
						mb.Call(m, m.GetParameters().Length == 1 ? new[] { value } : null);
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in SceneObjects())
				{
					Transform found = go.transform.m_parent == null && go.name == parts[0] ? go.transform.Find(parts[1]) : null;
					if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
				}
				return null;
			}
			foreach (GameObject go in SceneObjects())
			{
				if (go.name == name) return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		/// <summary>
		/// A tag that is not defined gives null in this stub, and FindGameObjectsWithTag gives an
		/// empty array for it. Unity throws a UnityException for an undefined tag in both calls.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in SceneObjects())
			{
				if (go.m_tag == tag) return go;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in SceneObjects())
			{
				if (go.m_tag == tag) list.Add(go);
			}
			return list.ToArray();
		}

		/// <summary>The scene's active objects, in creation order.</summary>
		internal static List<GameObject> SceneObjects()
		{
			s_all.RemoveAll(g => g.m_destroyed);
			return s_all.FindAll(g => g.activeInHierarchy && !g.IsAsset);
		}

		/// <summary>Every live object, assets included (for scene loads and Reset).</summary>
		internal static List<GameObject> All()
		{
			s_all.RemoveAll(g => g.m_destroyed);
			return new List<GameObject>(s_all);
		}

		/// <summary>Brings the behaviours of this object and its children in line with their active state:
		/// Awake on first activation, OnEnable/OnDisable, coroutines stopped on deactivation.</summary>
		internal void RefreshTree()
		{
			if (Engine.IsBuilding || m_destroyed)
			{
				return;
			}
			foreach (Component c in m_components.ToArray())
			{
				if (c is MonoBehaviour) ((MonoBehaviour)c).UpdateState();
			}
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				child.gameObject.RefreshTree();
			}
		}

		/// <summary>Destroys this object and its children now: OnDisable, then OnDestroy (for those that woke), then detached.</summary>
		internal void DestroyTree()
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(tree);
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.m_components.ToArray())
				{
					if (c is MonoBehaviour) ((MonoBehaviour)c).Disable();
				}
			}
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.m_components.ToArray())
				{
					if (c is MonoBehaviour) ((MonoBehaviour)c).SendDestroy();
				}
			}
			if (!m_destroyed)
			{
				m_transform.SetParent(null, false, false);
			}
			foreach (GameObject go in tree)
			{
				go.m_destroyed = true;
				foreach (Component c in go.m_components) c.m_destroyed = true;
			}
		}

		void CollectTree(List<GameObject> tree)
		{
			tree.Add(this);
			foreach (Transform child in m_transform.m_children) child.gameObject.CollectTree(tree);
		}
	}
}
