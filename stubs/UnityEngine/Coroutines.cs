// Stand-in for Unity's coroutine scheduler and yield instructions (WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>A scene load or unload in progress; done once the engine has carried it out.</summary>
	public class AsyncOperation : YieldInstruction, IEngineWait
	{
		internal bool m_done;

		public bool isDone { get { return m_done; } }
		public float progress { get { return m_done ? 1f : 0f; } }
		bool IEngineWait.KeepWaiting { get { return !m_done; } }
	}

	/// <summary>A running coroutine. What it waits on is decided by the last value it yielded.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		enum Wait { Frame, Seconds, EndOfFrame, FixedUpdate, Nested, Custom }

		internal static readonly List<Coroutine> s_running = new List<Coroutine>();

		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_routine;
		bool m_done;
		Wait m_wait;
		int m_frame;
		double m_resumeAt;
		IEngineWait m_custom;
		Coroutine m_waiter;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_routine = routine;
		}

		/// <summary>Runs the routine to its next yield; a throw is logged and ends it.</summary>
		internal void Step()
		{
			m_frame = Time.frameCount;
			bool more;
			try
			{
				more = m_routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e, m_owner);
				more = false;
			}
			if (m_done)
			{
				return;
			}
			if (!more)
			{
				Stop();
				if (m_waiter != null && !m_waiter.m_done) m_waiter.Step();
				return;
			}
			object y = m_routine.Current;
			Coroutine nested = y as Coroutine;
			m_wait = y is WaitForSeconds ? Wait.Seconds : y is WaitForEndOfFrame ? Wait.EndOfFrame : y is WaitForFixedUpdate ? Wait.FixedUpdate
				: y is IEngineWait ? Wait.Custom : nested != null && !nested.m_done ? Wait.Nested : Wait.Frame;
			if (m_wait == Wait.Seconds) m_resumeAt = Time.s_time + ((WaitForSeconds)y).m_seconds;
			if (m_wait == Wait.Nested) nested.m_waiter = this;
			m_custom = y as IEngineWait;
		}

		/// <summary>Ends it; whoever waits on a stopped coroutine is not resumed.</summary>
		internal void Stop()
		{
			m_done = true;
			m_owner.m_coroutines.Remove(this);
			s_running.Remove(this);
		}

		/// <summary>Resumes, after Update, the coroutines waiting on null, WaitForSeconds or an IEngineWait (not those that yielded this frame).</summary>
		internal static void RunFrame()
		{
			foreach (Coroutine c in s_running.ToArray())
			{
				bool due = c.m_wait == Wait.Frame || c.m_wait == Wait.Seconds && Time.s_time >= c.m_resumeAt || c.m_wait == Wait.Custom && !KeepWaiting(c);
				if (due && !c.m_done && c.m_frame != Time.frameCount) c.Step();
			}
		}

		internal static void RunEndOfFrame() { Resume(Wait.EndOfFrame); }
		internal static void RunFixedStep() { Resume(Wait.FixedUpdate); }

		static void Resume(Wait wait)
		{
			foreach (Coroutine c in s_running.ToArray())
			{
				if (c.m_wait == wait && !c.m_done) c.Step();
			}
		}

		static bool KeepWaiting(Coroutine c)
		{
			try
			{
				return c.m_custom.KeepWaiting;
			}
			catch (Exception e)
			{
				Debug.LogException(e, c.m_owner);
				return false;
			}
		}
	}
}
