using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A finite state machine driven by events (ProcessEvent) and by conditions polled in Update.
/// Transitions are checked in the order they were added and the first match fires; AnyState's
/// transitions are checked before the current state's. Events and conditions are handled
/// synchronously, so a state's onEnter may itself move the machine on.
/// </summary>
[Serializable]
public class FSM
{
	public class State
	{
		public string name;
		public FSM fsm;
		public Action<State> onEnter;
		public Action<State> onExit;
		public Action<State> onUpdate;

		internal readonly List<Transition> m_transitions = new List<Transition>();

		/// <summary>Returns this state, so chained calls add more transitions leaving it.</summary>
		public State AddTransition(Transition transition)
		{
			m_transitions.Add(transition);
			return this;
		}
	}

	public class Transition
	{
		public State to;
		public Func<Events, bool> processEvent;
		/// <summary>Polled in Update with (from, to).</summary>
		public Func<State, State, bool> condition;
	}

	State m_current;
	State m_anyState;

	/// <summary>Created lazily, so transitions added before Start are kept.</summary>
	public State AnyState
	{
		get
		{
			if (m_anyState == null)
			{
				m_anyState = new State { name = "AnyState", fsm = this };
			}
			return m_anyState;
		}
	}

	/// <summary>"" before Start.</summary>
	public string CurrentStateName
	{
		get { return m_current != null ? m_current.name : string.Empty; }
	}

	public bool IsCurrent(State state)
	{
		return state != null && state == m_current;
	}

	/// <summary>
	/// Enters the initial state at once. Restarting a running machine doesn't run the old state's
	/// onExit: owners clean up before they restart.
	/// </summary>
	public void Start(State initial, GameObject owner)
	{
		m_current = initial;
		if (initial.onEnter != null)
		{
			initial.onEnter(initial);
		}
	}

	public void Update()
	{
		State state = m_current;
		if (state == null)
		{
			return;
		}
		if (state.onUpdate != null)
		{
			state.onUpdate(state);
		}
		// onUpdate may have moved the machine on; the new state's conditions wait for the next frame.
		if (state != m_current)
		{
			return;
		}
		Transition transition = Find(t => t.condition != null && t.condition(state, t.to));
		if (transition != null)
		{
			Fire(transition);
		}
	}

	/// <summary>Does nothing before Start.</summary>
	public void ProcessEvent(Events eventId)
	{
		if (m_current == null)
		{
			return;
		}
		Transition transition = Find(t => t.processEvent != null && t.processEvent(eventId));
		if (transition != null)
		{
			Fire(transition);
		}
	}

	Transition Find(Func<Transition, bool> match)
	{
		if (m_anyState != null)
		{
			foreach (Transition t in m_anyState.m_transitions)
			{
				// AnyState doesn't re-enter the state the machine is already in.
				if (t.to != m_current && match(t))
				{
					return t;
				}
			}
		}
		foreach (Transition t in m_current.m_transitions)
		{
			if (match(t))
			{
				return t;
			}
		}
		return null;
	}

	void Fire(Transition transition)
	{
		State from = m_current;
		if (from.onExit != null)
		{
			from.onExit(from);
		}
		m_current = transition.to;
		if (transition.to.onEnter != null)
		{
			transition.to.onEnter(transition.to);
		}
	}
}
