/*
 * Base component for objects that live in a simulation run by a SimClient. The client calls Attach
 * with the object's id before anything else; afterwards Spawn, On, OnTick and RandomInt forward to
 * that client and throw if it is missing, while Destroy checks for it. The client calls
 * MarkSimDestroyed, and SimEnter and SimExit are empty hooks for subclasses.
 */
using System;
using SimLog;
using UnityEngine;

namespace Matchmaking
{
	// Hears only the events that the client of its own SimId sends.
	public class SimBehavior : MonoBehaviour
	{
		private SimClient _client;
		private string _simId = string.Empty;
		private bool _simDestroyed;

		public string SimId
		{
			get { return _simId; }
		}

		public SimClient SimClient
		{
			get { return _client; }
		}

		public bool IsSimDestroyed
		{
			get { return _simDestroyed; }
		}

		public virtual void SimEnter()
		{
		}

		public virtual void SimExit()
		{
		}

		public T Spawn<T>(T prefab, string id) where T : SimBehavior
		{
			return _client.Spawn(prefab, id);
		}

		public void Destroy()
		{
			if (_client != null)
			{
				_client.Destroy(this);
			}
		}

		protected void On<T>(Action<T> handler)
		{
			_client.On(this, handler);
		}

		protected void OnTick(Action<long> handler)
		{
			_client.OnTick(this, handler);
		}

		protected int RandomInt()
		{
			return _client.RandomInt();
		}

		internal void Attach(SimClient client, string simId)
		{
			_client = client;
			// A null id is stored as an empty string.
			_simId = simId ?? string.Empty;
		}

		internal void MarkSimDestroyed()
		{
			_simDestroyed = true;
		}
	}
}
