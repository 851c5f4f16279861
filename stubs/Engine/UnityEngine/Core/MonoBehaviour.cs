// Stand-in for the Unity engine: UnityEngine.MonoBehaviour; coroutines and Invoke run on the engine's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Awoken;
		[NonSerialized] internal bool m_Started;
		[NonSerialized] internal bool m_OnEnableCalled;
		[NonSerialized] internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		/// <summary>
		/// This starts false here, whereas Unity's MonoBehaviour starts with useGUILayout true.
		/// </summary>
		public bool useGUILayout;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (m_Destroyed || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var coroutine = new Coroutine(this, routine);
			m_Coroutines.Add(coroutine);
			EngineLoop.AddCoroutine(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			var routine = (IEnumerator)EngineLoop.InvokeByName(this, methodName, value);
			var coroutine = StartCoroutine(routine);
			if (coroutine != null)
			{
				coroutine.m_MethodName = methodName;
			}
			return coroutine;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in m_Coroutines.ToArray())
			{
				if (c.m_Root == routine)
				{
					c.Stop();
				}
			}
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.m_Owner == this)
			{
				routine.Stop();
			}
		}

		public void StopCoroutine(string methodName)
		{
			foreach (var c in m_Coroutines.ToArray())
			{
				if (c.m_MethodName == methodName)
				{
					c.Stop();
				}
			}
		}

		public void StopAllCoroutines()
		{
			foreach (var c in m_Coroutines.ToArray())
			{
				c.Stop();
			}
		}

		public void Invoke(string methodName, float time)
		{
			EngineLoop.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineLoop.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			EngineLoop.CancelInvoke(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			EngineLoop.CancelInvoke(this, methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return EngineLoop.IsInvoking(this, methodName);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
