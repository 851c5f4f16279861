// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		internal string m_MethodName;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		object m_Wait;
		int m_WaitFrame;
		float m_ResumeAt;
		internal bool m_Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Root = routine;
			m_Stack.Push(routine);
		}

		internal bool WaitsForEndOfFrame
		{
			get { return m_Wait is WaitForEndOfFrame; }
		}

		internal void Stop()
		{
			m_Done = true;
			m_Stack.Clear();
			m_Owner.m_Coroutines.Remove(this);
		}

		internal bool Ready(bool endOfFrame)
		{
			if (m_Done)
			{
				return false;
			}
			if (m_Wait is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame || Time.frameCount <= m_WaitFrame)
			{
				return false;
			}
			var wait = m_Wait;
			if (wait == null)
			{
				return true;
			}
			if (wait is WaitForSeconds)
			{
				return Time.time >= m_ResumeAt;
			}
			if (wait is Coroutine)
			{
				return ((Coroutine)wait).m_Done;
			}
			if (wait is AsyncOperation)
			{
				return ((AsyncOperation)wait).isDone;
			}
			// A WaitForFixedUpdate also ends up here, so it resumes on the next frame; Unity
			// resumes it after the next FixedUpdate.
			return true;
		}

		internal void Step()
		{
			while (!m_Done)
			{
				var top = m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (m_Done)
				{
					// stopped from inside its own step (StopCoroutine/StopAllCoroutines on its owner)
					return;
				}
				if (!moved)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0)
					{
						Stop();
						return;
					}
					continue;
				}
				var current = top.Current;
				var nested = current as IEnumerator;
				if (nested != null)
				{
					m_Stack.Push(nested);
					continue;
				}
				var other = current as Coroutine;
				if (other != null && other.m_Done)
				{
					continue;
				}
				m_Wait = current;
				m_WaitFrame = Time.frameCount;
				if (current is WaitForSeconds)
				{
					m_ResumeAt = Time.time + ((WaitForSeconds)current).m_Seconds;
				}
				return;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		public float waitTime;
		float m_WaitUntil = -1f;

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntil < 0f)
				{
					m_WaitUntil = Time.realtimeSinceStartup + waitTime;
				}
				bool wait = Time.realtimeSinceStartup < m_WaitUntil;
				if (!wait)
				{
					m_WaitUntil = -1f;
				}
				return wait;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate)
		{
			m_Predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !m_Predicate(); }
		}
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public WaitWhile(Func<bool> predicate)
		{
			m_Predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return m_Predicate(); }
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;
		internal bool m_AllowSceneActivation = true;

		/// <summary>
		/// A handler added after completion is never called here; Unity calls such a handler at
		/// once.
		/// </summary>
		public event Action<AsyncOperation> completed;

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return m_IsDone ? 1f : m_Progress; }
		}

		public bool allowSceneActivation
		{
			get { return m_AllowSceneActivation; }
			set { m_AllowSceneActivation = value; }
		}

		internal void Complete()
		{
			if (m_IsDone)
			{
				return;
			}
			m_IsDone = true;
			if (completed != null)
			{
				completed(this);
			}
		}
	}
}
