// Stand-in for the SimLog room service (the event-stream server that the simulation clients of one room share; none runs
// on this machine): the room, kept in this process, which orders the clients' events by tick.
using System.Collections.Generic;
using UnityEngine;

namespace SimLog
{
	// An event acts at the clock's tick plus the input delay.
	public class SimRoom
	{
		public const float ClientTimeout = 10f;

		private static readonly Dictionary<string, SimRoom> _rooms = new Dictionary<string, SimRoom>();

		public readonly string roomId;
		public readonly List<SimEvent> events = new List<SimEvent>();
		public string seed;

		private readonly Dictionary<string, float> _lastHeard = new Dictionary<string, float>();
		private readonly List<string> _clients = new List<string>();
		private int _ticksPerSecond;
		private int _inputDelay;
		private float _startTime = -1f;
		private int _joined;

		public SimRoom(string roomId, string seed)
		{
			this.roomId = roomId;
			this.seed = seed;
		}

		public static SimRoom Open(string roomId)
		{
			SimRoom room;
			if (!_rooms.TryGetValue(roomId, out room))
			{
				room = new SimRoom(roomId, Random.Range(0, int.MaxValue).ToString());
				_rooms[roomId] = room;
			}
			return room;
		}

		public bool Started
		{
			get { return _startTime >= 0f; }
		}

		public int TicksPerSecond
		{
			get { return _ticksPerSecond; }
		}

		public long CurrentTick
		{
			get
			{
				if (!Started)
				{
					return 0;
				}
				return (long)((Time.realtimeSinceStartup - _startTime) * _ticksPerSecond + 0.0001f);
			}
		}

		public void Start(int ticksPerSecond, int inputDelay)
		{
			if (Started)
			{
				return;
			}
			_ticksPerSecond = ticksPerSecond;
			_inputDelay = inputDelay;
			_startTime = Time.realtimeSinceStartup;
		}

		public string Join(int ticksPerSecond, int inputDelay)
		{
			Start(ticksPerSecond, inputDelay);
			_joined++;
			string clientId = roomId + "-" + _joined;
			_clients.Add(clientId);
			_lastHeard[clientId] = Time.realtimeSinceStartup;
			Post(clientId, SimEvent.Connect, string.Empty);
			return clientId;
		}

		public void Post(string clientId, string type, string json)
		{
			events.Add(new SimEvent { tick = CurrentTick + _inputDelay, clientId = clientId, type = type, json = json });
		}

		public void Heard(string clientId)
		{
			if (!_clients.Contains(clientId))
			{
				return;
			}
			float now = Time.realtimeSinceStartup;
			_lastHeard[clientId] = now;
			foreach (string other in _clients.ToArray())
			{
				if (now - _lastHeard[other] > ClientTimeout)
				{
					_clients.Remove(other);
					Post(other, SimEvent.Disconnect, string.Empty);
				}
			}
			if (_clients.Count == 0)
			{
				_rooms.Remove(roomId);
			}
		}

		public void Restore(Snapshot snapshot)
		{
			seed = snapshot.seed;
			_ticksPerSecond = snapshot.ticksPerSecond;
			events.Clear();
			events.AddRange(snapshot.events);
		}
	}
}
