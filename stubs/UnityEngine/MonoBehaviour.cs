// Stand-in for Unity's Behaviour and MonoBehaviour: messages found by reflection (private too, most-derived first) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		/// <summary>A disabled behaviour gets no Start/Update/LateUpdate; its coroutines go on.</summary>
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled != value)
				{
					m_enabled = value;
					if (this is MonoBehaviour) ((MonoBehaviour)this).UpdateState();
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal static readonly List<MonoBehaviour> s_all = new List<MonoBehaviour>();

		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
		internal bool m_awake, m_started, m_onEnabled, m_destroySent;
		MessageTable m_messages;

		internal MessageTable Messages { get { return m_messages ?? (m_messages = MessageTable.For(GetType())); } }

		/// <summary>Runs the code up to the first yield now; the rest belongs to this behaviour and stops when its object is deactivated or destroyed.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			m_coroutines.Add(c);
			Coroutine.s_running.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Coroutine c = m_coroutines.Find(x => x.m_routine == routine);
			if (c != null) c.Stop();
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.m_owner == this) routine.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_coroutines.ToArray()) c.Stop();
		}

		/// <summary>Awake at first activation, then OnEnable/OnDisable to match enabled and active; deactivation stops coroutines.</summary>
		internal void UpdateState()
		{
			if (m_destroyed || Engine.IsBuilding)
			{
				return;
			}
			if (gameObject.IsLive && !m_awake)
			{
				m_awake = true;
				Call(Messages.Awake);
			}
			if (m_destroyed)
			{
				return;
			}
			if (!gameObject.IsLive)
			{
				Disable();
				StopAllCoroutines();
			}
			else if (m_enabled && !m_onEnabled)
			{
				m_onEnabled = true;
				Call(Messages.OnEnable);
			}
			else if (!m_enabled)
			{
				Disable();
			}
		}

		internal void Disable()
		{
			if (m_onEnabled)
			{
				m_onEnabled = false;
				Call(Messages.OnDisable);
			}
		}

		internal void SendDestroy()
		{
			StopAllCoroutines();
			if (m_awake && !m_destroySent)
			{
				m_destroySent = true;
				Call(Messages.OnDestroy);
			}
		}

		/// <summary>Calls a message; an exception is logged and the caller goes on, as in Unity.</summary>
		internal object Call(MethodInfo m, object[] args = null)
		{
			if (m == null)
			{
				return null;
			}
			try
			{
				return m.Invoke(this, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, this);
			}
			catch (Exception e)
			{
				Debug.LogException(e, this);
			}
			return null;
		}

		/// <summary>Start for the enabled behaviours that haven't started (an IEnumerator Start runs as a coroutine).</summary>
		internal static void RunStart()
		{
			foreach (MonoBehaviour mb in Snapshot())
			{
				if (mb.m_onEnabled && !mb.m_started && !mb.m_destroyed)
				{
					mb.m_started = true;
					IEnumerator routine = mb.Call(mb.Messages.Start) as IEnumerator;
					if (routine != null && mb.gameObject.IsLive) mb.StartCoroutine(routine);
				}
			}
		}

		/// <summary>Sends a message without parameters (Update, LateUpdate, OnGUI) to the started, enabled behaviours.</summary>
		internal static void RunUpdate(Func<MessageTable, MethodInfo> message)
		{
			foreach (MonoBehaviour mb in Snapshot())
			{
				MethodInfo m = message(mb.Messages);
				if (m != null && mb.m_started && mb.m_onEnabled && !mb.m_destroyed) mb.Call(m);
			}
		}

		/// <summary>OnApplicationPause(bool) or OnApplicationQuit to the behaviours of active scene objects.</summary>
		internal static void SendApplicationMessage(bool quit, bool paused)
		{
			foreach (MonoBehaviour mb in Snapshot())
			{
				if (mb.m_awake && !mb.m_destroyed && mb.gameObject.IsLive)
				{
					mb.Call(quit ? mb.Messages.OnApplicationQuit : mb.Messages.OnApplicationPause, quit ? null : new object[] { paused });
				}
			}
		}

		static MonoBehaviour[] Snapshot()
		{
			s_all.RemoveAll(mb => mb.m_destroyed);
			return s_all.ToArray();
		}
	}

	/// <summary>The messages a behaviour type declares, looked up once per type.</summary>
	sealed class MessageTable
	{
		static readonly Dictionary<Type, MessageTable> s_tables = new Dictionary<Type, MessageTable>();
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit;

		public static MessageTable For(Type type)
		{
			MessageTable t;
			if (!s_tables.TryGetValue(type, out t))
			{
				t = new MessageTable
				{
					Awake = Find(type, "Awake"), OnEnable = Find(type, "OnEnable"), Start = Find(type, "Start"),
					Update = Find(type, "Update"), LateUpdate = Find(type, "LateUpdate"), OnGUI = Find(type, "OnGUI"), OnDisable = Find(type, "OnDisable"),
					OnDestroy = Find(type, "OnDestroy"), OnApplicationQuit = Find(type, "OnApplicationQuit"),
					OnApplicationPause = Find(type, "OnApplicationPause", typeof(bool)),
				};
				s_tables[type] = t;
			}
			return t;
		}

		/// <summary>The first declaration walking up from the concrete type, so a derived private method hides the base's.</summary>
		static MethodInfo Find(Type type, string name, params Type[] args)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, Declared, null, args, null);
				if (m != null) return m.IsGenericMethodDefinition ? null : m;
			}
			return null;
		}

		/// <summary>A SendMessage receiver: a method of that name taking nothing, or one parameter the value fits.</summary>
		public static MethodInfo FindReceiver(Type type, string name, object value)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Declared))
				{
					ParameterInfo[] p = m.Name == name ? m.GetParameters() : null;
					if (p != null && (p.Length == 0 || p.Length == 1 && (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value))))
					{
						return m;
					}
				}
			}
			return null;
		}
	}
}
