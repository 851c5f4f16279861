/*
 * A base adapter between SimClient and a SimRoom. It forwards join, send and heard calls, exposes
 * the room's seed and current tick, and hands out room events in increments.
 */
using System.Collections.Generic;

namespace SimLog
{
	public abstract class SimNetwork
	{
		protected SimRoom room;

		private int _received;

		public string Seed
		{
			get { return room.seed; }
		}

		public long ConfirmedTick
		{
			get { return room.CurrentTick; }
		}

		public virtual string Join(int ticksPerSecond, int inputDelay)
		{
			return room.Join(ticksPerSecond, inputDelay);
		}

		public virtual void Send(string clientId, string type, string json)
		{
			room.Post(clientId, type, json);
		}

		public virtual void Heard(string clientId)
		{
			room.Heard(clientId);
		}

		/// <summary>
		/// _received is a cursor, so each call returns only the events added since the last call.
		/// With 5 seen and 8 present, it returns the last 3.
		/// </summary>
		public List<SimEvent> Receive()
		{
			List<SimEvent> result = room.events.GetRange(_received, room.events.Count - _received);
			_received = room.events.Count;
			return result;
		}

		public virtual void Restore(Snapshot snapshot)
		{
			room.Restore(snapshot);
			// Resetting the cursor makes the next Receive return the whole restored log.
			_received = 0;
		}
	}
}
