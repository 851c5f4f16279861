/*
 * Runs a deterministic simulation from an event log held by a SimNetwork. The first Update joins
 * the room. After that, each call marks the client as heard, appends newly received events, and
 * runs Step until the local tick reaches the room's confirmed tick. Step dispatches due events to
 * subscribed behaviours and then calls the tick handlers, while Destroy defers removals until the
 * step ends. Behaviours enter through Spawn and register handlers with On and OnTick, and
 * RandomInt draws from a generator seeded by the room's seed string.
 */
using System;
using System.Collections.Generic;
using Matchmaking;
using UnityEngine;

namespace SimLog
{
	// Steps up to the room's tick, applying each event at the tick the room stamped it for: every client of a room runs the same steps.
	public class SimClient
	{
		/// <summary>
		/// One typed event handler. The handler wraps the caller's Action&lt;T&gt; with a cast from
		/// object.
		/// </summary>
		private class Subscription
		{
			public SimBehavior behaviour;
			public Type eventType;
			public Action<object> handler;
		}

		/// <summary>
		/// A null behaviour marks a global handler, registered by OnTick(Action&lt;long&gt;), which
		/// runs on every step.
		/// </summary>
		private class TickHandler
		{
			public SimBehavior behaviour;
			public Action<long> handler;
		}

		private readonly SimNetwork _network;
		private readonly int _ticksPerSecond;
		private readonly int _inputDelay;
		/// <summary>
		/// Every event received so far, in arrival order; _nextEvent indexes the first one not yet
		/// dispatched.
		/// </summary>
		private readonly List<SimEvent> _log = new List<SimEvent>();
		private readonly List<SimBehavior> _behaviours = new List<SimBehavior>();
		private readonly List<Subscription> _subscriptions = new List<Subscription>();
		private readonly List<TickHandler> _tickHandlers = new List<TickHandler>();
		/// <summary>
		/// Behaviours destroyed during a step, removed by RemoveLeaving once the step ends.
		/// </summary>
		private readonly List<SimBehavior> _leaving = new List<SimBehavior>();
		private readonly List<Action<string>> _onInit = new List<Action<string>>();
		private readonly List<Action<string>> _onConnect = new List<Action<string>>();
		private readonly List<Action<string>> _onDisconnect = new List<Action<string>>();

		private int _nextEvent;
		private long _tick;
		private bool _joined;
		private bool _stepping;
		private string _clientId;
		private string _seed;
		/// <summary>
		/// Generator state for RandomInt, set from the seed at join; it always starts nonzero.
		/// </summary>
		private uint _random;

		public SimClient(SimNetwork network, int ticksPerSecond, int inputDelay)
		{
			_network = network;
			_ticksPerSecond = ticksPerSecond;
			_inputDelay = inputDelay;
		}

		public string ClientId
		{
			get { return _clientId; }
		}

		public long Tick
		{
			get { return _tick; }
		}

		public int TicksPerSecond
		{
			get { return _ticksPerSecond; }
		}

		public void OnInit(Action<string> handler)
		{
			_onInit.Add(handler);
		}

		public void OnConnect(Action<string> handler)
		{
			_onConnect.Add(handler);
		}

		public void OnDisconnect(Action<string> handler)
		{
			_onDisconnect.Add(handler);
		}

		public void OnTick(Action<long> handler)
		{
			_tickHandlers.Add(new TickHandler { handler = handler });
		}

		public void On<T>(SimBehavior behaviour, Action<T> handler)
		{
			_subscriptions.Add(new Subscription { behaviour = behaviour, eventType = typeof(T), handler = evt => handler((T)evt) });
		}

		public void OnTick(SimBehavior behaviour, Action<long> handler)
		{
			_tickHandlers.Add(new TickHandler { behaviour = behaviour, handler = handler });
		}

		public void Update()
		{
			if (!_joined)
			{
				_joined = true;
				_clientId = _network.Join(_ticksPerSecond, _inputDelay);
				_seed = _network.Seed;
				_random = SeedFrom(_seed);
				// Handlers are copied to an array first, so a handler can register more handlers
				// while the loop runs.
				foreach (Action<string> handler in _onInit.ToArray())
				{
					handler(_seed);
				}
			}
			_network.Heard(_clientId);
			_log.AddRange(_network.Receive());

			long confirmed = _network.ConfirmedTick;
			while (_tick < confirmed)
			{
				Step();
			}
		}

		/// <summary>
		/// Before the first Update there is no client id, so the event is logged as an error and
		/// dropped. Otherwise it goes out as JSON under the type's full name, which Dispatch later
		/// matches.
		/// </summary>
		public void SendEvent<T>(T evt)
		{
			if (!_joined)
			{
				Debug.LogError("SimClient: " + typeof(T).Name + " sent before the client joined its room");
				return;
			}
			_network.Send(_clientId, typeof(T).FullName, JsonUtility.ToJson(evt));
		}

		public T Spawn<T>(T prefab, string id) where T : SimBehavior
		{
			T instance = UnityEngine.Object.Instantiate(prefab);
			// The behaviour is attached and listed before SimEnter runs.
			instance.Attach(this, id);
			_behaviours.Add(instance);
			instance.SimEnter();
			return instance;
		}

		// At the end of the step under way, so that no list changes while the step goes through it.
		public void Destroy(SimBehavior behaviour)
		{
			if (behaviour == null || behaviour.IsSimDestroyed || !_behaviours.Contains(behaviour))
			{
				return;
			}
			// Marking it first makes a second Destroy on the same behaviour return early, and Step
			// and Dispatch skip it at once.
			behaviour.MarkSimDestroyed();
			_leaving.Add(behaviour);
			if (!_stepping)
			{
				RemoveLeaving();
			}
		}

		public int RandomInt()
		{
			_random ^= _random << 13;
			_random ^= _random >> 17;
			_random ^= _random << 5;
			// Dropping the low bit keeps the result in 0 to int.MaxValue. The sequence depends
			// only on the seed and the number of calls, so each client must draw in the same
			// order.
			return (int)(_random >> 1);
		}

		public Snapshot TakeSnapshot()
		{
			// The snapshot gets its own copy of the event list, so later events do not change it.
			return new Snapshot { clientId = _clientId, seed = _seed, ticksPerSecond = _ticksPerSecond, tick = _tick, events = new List<SimEvent>(_log) };
		}

		public void RestoreSnapshot(Snapshot snapshot)
		{
			_network.Restore(snapshot);
		}

		private void Step()
		{
			_tick++;
			_stepping = true;
			// Events stamped at or before the new tick run in log order. An event stamped 5
			// dispatches on the step that moves _tick from 4 to 5.
			while (_nextEvent < _log.Count && _log[_nextEvent].tick <= _tick)
			{
				Dispatch(_log[_nextEvent]);
				_nextEvent++;
			}
			foreach (TickHandler tick in _tickHandlers.ToArray())
			{
				// Global handlers always run; a behaviour's handler runs only while that behaviour
				// is listed and not marked destroyed.
				if (tick.behaviour == null || (_behaviours.Contains(tick.behaviour) && !tick.behaviour.IsSimDestroyed))
				{
					tick.handler(_tick);
				}
			}
			// Clearing the flag before RemoveLeaving lets later Destroy calls made outside a step
			// remove at once.
			_stepping = false;
			RemoveLeaving();
		}

		private void Dispatch(SimEvent evt)
		{
			if (evt.type == SimEvent.Connect || evt.type == SimEvent.Disconnect)
			{
				foreach (Action<string> handler in (evt.type == SimEvent.Connect ? _onConnect : _onDisconnect).ToArray())
				{
					handler(evt.clientId);
				}
				return;
			}
			object payload = null;
			foreach (Subscription subscription in _subscriptions.ToArray())
			{
				// A subscription matches when its event type's full name equals the event's type
				// and its behaviour's SimId equals the sending client id.
				if (subscription.eventType.FullName != evt.type || subscription.behaviour.SimId != evt.clientId || subscription.behaviour.IsSimDestroyed || !_behaviours.Contains(subscription.behaviour))
				{
					continue;
				}
				// The JSON is parsed once, on the first match, and the same object goes to every
				// matching handler.
				if (payload == null)
				{
					payload = JsonUtility.FromJson(evt.json, subscription.eventType);
				}
				subscription.handler(payload);
			}
		}

		private void RemoveLeaving()
		{
			// Drains from the front until the list is empty, so behaviours queued while SimExit
			// runs are removed too.
			while (_leaving.Count > 0)
			{
				SimBehavior behaviour = _leaving[0];
				_leaving.RemoveAt(0);
				_behaviours.Remove(behaviour);
				_subscriptions.RemoveAll(s => s.behaviour == behaviour);
				_tickHandlers.RemoveAll(t => t.behaviour == behaviour);
				if (behaviour != null)
				{
					behaviour.SimExit();
				}
			}
		}

		/// <summary>
		/// Mixes each char in by XOR and then multiplication to form the RandomInt state. A null
		/// seed counts as empty, and a zero hash becomes 1.
		/// </summary>
		private static uint SeedFrom(string seed)
		{
			uint hash = 2166136261;
			foreach (char c in seed ?? string.Empty)
			{
				hash = (hash ^ c) * 16777619;
			}
			return hash == 0 ? 1u : hash;
		}
	}
}
