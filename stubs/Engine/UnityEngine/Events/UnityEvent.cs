// Stand-in for the Unity engine: UnityEngine.Events; listeners are called in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		/// <summary>
		/// This list holds only the listeners added at runtime; unlike Unity's UnityEvent, nothing
		/// here stores or invokes persistent calls set up in the Inspector.
		/// </summary>
		[NonSerialized] internal readonly List<Delegate> m_Calls = new List<Delegate>();

		protected void Add(Delegate call)
		{
			m_Calls.Add(call);
		}

		protected void Remove(Delegate call)
		{
			m_Calls.Remove(call);
		}

		public void RemoveAllListeners()
		{
			m_Calls.Clear();
		}

		protected Delegate[] Calls
		{
			get { return m_Calls.ToArray(); }
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			Remove(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in Calls)
			{
				call();
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			Remove(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in Calls)
			{
				call(arg0);
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call)
		{
			Add(call);
		}

		public void RemoveListener(UnityAction<T0, T1> call)
		{
			Remove(call);
		}

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (UnityAction<T0, T1> call in Calls)
			{
				call(arg0, arg1);
			}
		}
	}
}
