// Stand-in for Unity's UnityEngine.Object: identity, fake-null after Destroy, deferred Destroy, Instantiate (deep clone) and the Find* queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Imitates UnityEngine.Object. An object compares equal to null once it has been destroyed.
	/// Destroy queues objects until Time.s_time reaches their due time, and ProcessDestroys then
	/// destroys them. Instantiate deep-copies a GameObject tree, then copies each component's
	/// serialized fields, remapping references inside the tree to their copies.
	/// </summary>
	[Flags]
	public enum HideFlags
	{
		None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
		DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
	}

	public class Object
	{
		static int s_nextId;
		static readonly List<KeyValuePair<Object, double>> s_pendingDestroy = new List<KeyValuePair<Object, double>>();

		int m_instanceId = ++s_nextId;
		string m_name = "";
		internal bool m_destroyed;

		public HideFlags hideFlags { get; set; }

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value; }

		public int GetInstanceID() { return m_instanceId; }

		static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && IsNull(this); }
		public override int GetHashCode() { return m_instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Copies an object that is neither a GameObject nor a Component; art types override it to copy their own state.</summary>
		protected virtual Object CloneObject() { return (Object)MemberwiseClone(); }

		public static Object Instantiate(Object original) { return Clone(original, null, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, Quaternion.identity); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		/// <summary>Destroys at the end of this frame, or once <paramref name="t"/> seconds of game time have passed.</summary>
		public static void Destroy(Object obj, float t)
		{
			if (obj)
			{
				s_pendingDestroy.Add(new KeyValuePair<Object, double>(obj, t > 0f ? Time.s_time + t : double.MinValue));
			}
		}

		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
		public static void DestroyImmediate(Object obj) { DestroyNow(obj); }
		/// <summary>
		/// allowDestroyingAssets is ignored here, so an asset is destroyed like any other object;
		/// Unity refuses to destroy an asset unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyNow(obj); }

		/// <summary>Marks the root of the object's hierarchy to survive scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go)
			{
				// This stub marks the root of a child object's hierarchy; Unity only applies
				// DontDestroyOnLoad to root objects and logs a warning for a child.
				go.transform.root.gameObject.m_dontDestroyOnLoad = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { foreach (Object o in FindAll(type)) return o; return null; }

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in FindAll(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] FindObjectsOfType(Type type) { return new List<Object>(FindAll(type)).ToArray(); }

		/// <summary>Active scene GameObjects and their components that are of the type, in creation order.</summary>
		static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (type.IsInstanceOfType(go))
				{
					yield return go;
				}
				foreach (Component c in go.m_components.ToArray())
				{
					if (type.IsInstanceOfType(c) && !c.m_destroyed)
					{
						yield return c;
					}
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj)
			{
				return;
			}
			if (obj is GameObject)
			{
				((GameObject)obj).DestroyTree();
			}
			else if (obj is Component)
			{
				((Component)obj).DestroyComponent();
			}
			else
			{
				obj.m_destroyed = true;
			}
		}

		/// <summary>Runs the Destroy calls that are due: at the end of the frame, or at their game time.</summary>
		internal static void ProcessDestroys()
		{
			List<Object> due = new List<Object>();
			s_pendingDestroy.RemoveAll(p =>
			{
				if (p.Value > Time.s_time) return false;
				due.Add(p.Key);
				return true;
			});
			foreach (Object o in due) DestroyNow(o);
		}

		internal static void ClearPending() { s_pendingDestroy.Clear(); }

		static Object Clone(Object original, Vector3? position, Quaternion rotation)
		{
			if ((object)original == null)
			{
				throw new ArgumentException("The thing you want to instantiate is null.");
			}
			GameObject source = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (source == null)
			{
				Object copy = original.CloneObject();
				copy.m_instanceId = ++s_nextId;
				copy.m_destroyed = false;
				copy.m_name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(source, null, map);
			foreach (KeyValuePair<object, object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
				}
			}
			clone.transform.position = position ?? source.transform.position;
			clone.transform.rotation = position.HasValue ? rotation : source.transform.rotation;
			clone.name = source.name + "(Clone)";
			clone.RefreshTree();
			return (Object)map[original];
		}

		/// <summary>Makes the copy's objects and components (constructed, no messages); fields are set afterwards.</summary>
		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name);
			go.m_activeSelf = source.m_activeSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			go.hideFlags = source.hideFlags;
			map[source] = go;
			foreach (Component c in source.m_components)
			{
				if (c.m_destroyed)
				{
					continue;
				}
				Component copy = c is RectTransform ? go.AddComponent<RectTransform>() : c is Transform ? go.transform
					: go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
				map[c] = copy;
				if (c is Behaviour)
				{
					((Behaviour)copy).m_enabled = ((Behaviour)c).m_enabled;
				}
			}
			go.transform.CopyLocal(source.transform, parent);
			foreach (Transform child in source.transform.m_children)
			{
				CloneTree(child.gameObject, go.transform, map);
			}
			return go;
		}

		/// <summary>
		/// Nested serializable classes are cut off after 7 levels here, while Unity's serializer
		/// allows a depth of 10.
		/// </summary>
		const int MaxDepth = 7;

		/// <summary>Sets the serialized fields of <paramref name="to"/> from <paramref name="from"/>, by Unity's rules.</summary>
		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
		{
			for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsSerialized(f))
					{
						f.SetValue(to, CloneValue(f.GetValue(from), f.FieldType, map, depth));
					}
				}
			}
		}

		/// <summary>Public or [SerializeField], not static, readonly or [NonSerialized], of a type Unity serializes.
		/// Delegates marked [SerializeField] are kept as stand-ins for persistent calls.</summary>
		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
			{
				return false;
			}
			bool marked = f.IsDefined(typeof(SerializeField), false);
			Type t = f.FieldType;
			Type element = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
				: t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : t;
			return (f.IsPublic || marked) && (IsSerializableType(element) || marked && typeof(Delegate).IsAssignableFrom(element));
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return false;
			}
			return t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);
		}

		/// <summary>A serialized value for the copy: references into the cloned tree remapped, containers and
		/// serializable classes copied by value (a missing one made, as Unity's serializer does).</summary>
		static object CloneValue(object value, Type type, Dictionary<object, object> map, int depth)
		{
			if (value is Object)
			{
				object mapped;
				return map.TryGetValue(value, out mapped) ? mapped : value;
			}
			if (type == typeof(string) || type.IsValueType)
			{
				return value ?? (type == typeof(string) ? "" : null);
			}
			if (value is Delegate)
			{
				Delegate result = null;
				foreach (Delegate d in ((Delegate)value).GetInvocationList())
				{
					object target;
					result = Delegate.Combine(result, d.Target is Object && map.TryGetValue(d.Target, out target) ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d);
				}
				return result;
			}
			if (type.IsArray)
			{
				Type et = type.GetElementType();
				Array source = (Array)value ?? Array.CreateInstance(et, 0);
				Array array = Array.CreateInstance(et, depth < MaxDepth ? source.Length : 0);
				for (int i = 0; i < array.Length; i++) array.SetValue(CloneValue(source.GetValue(i), et, map, depth + 1), i);
				return array;
			}
			if (typeof(Delegate).IsAssignableFrom(type) || typeof(Object).IsAssignableFrom(type) || depth >= MaxDepth)
			{
				return null;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				if (value != null)
				{
					foreach (object item in (IList)value) list.Add(CloneValue(item, et, map, depth + 1));
				}
				return list;
			}
			object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
			if (value != null)
			{
				CopyFields(value, copy, type, map, depth + 1);
			}
			return copy;
		}
	}
}
