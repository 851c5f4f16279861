/*
 * Tracks temporary stat changes on ships and takes them back when their time runs out.
 * AddStatRecord stores the modifiers with a tick count and an optional effect attached to the
 * ship, and makes sure the ship's simulation calls Tick once per tick. Applying the modifiers is
 * left to the caller. The manager is one lazily created instance shared by all simulations.
 */
using System.Collections.Generic;
using SimLog;
using UnityEngine;

namespace Royale
{
	public class StatManager
	{
		public class StatRecord
		{
			public SimClient client;
			public Ship target;
			public Ship.StatModifiers modifiers;
			public int ticksLeft;
			public GameObject fx;
		}

		private static StatManager _instance;

		public readonly List<StatRecord> modifiedStatRecords = new List<StatRecord>();

		private readonly List<SimClient> _followed = new List<SimClient>();

		public static StatManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new StatManager();
				}
				return _instance;
			}
		}

		public static void AddStatRecord(Ship target, Ship.StatModifiers modifiers, int duration, GameObject effectFX)
		{
			StatManager manager = Instance;
			SimClient client = target.SimClient;
			// Follow subscribes each client only once, so all records on one simulation share a
			// single tick callback.
			manager.Follow(client);

			GameObject fx = null;
			if (effectFX != null)
			{
				fx = ObjectPool.Spawn(effectFX, target.transform.position, target.transform.rotation);
				fx.transform.SetParent(target.transform, true);
			}
			manager.modifiedStatRecords.Add(new StatRecord { client = client, target = target, modifiers = modifiers, ticksLeft = duration, fx = fx });
		}

		private void Follow(SimClient client)
		{
			if (client == null || _followed.Contains(client))
			{
				return;
			}
			_followed.Add(client);
			client.OnTick(tick => Tick(client));
		}

		// Each simulation counts down the records of its own ships.
		private void Tick(SimClient client)
		{
			for (int i = 0; i < modifiedStatRecords.Count; i++)
			{
				StatRecord record = modifiedStatRecords[i];
				if (record.client != client)
				{
					continue;
				}
				bool alive = record.target != null && !record.target.IsSimDestroyed;
				// A duration of 3 is removed on the third tick, and a duration of 1 or less on the
				// first. A destroyed ship's record goes at once, without RemoveStats.
				record.ticksLeft--;
				if (alive && record.ticksLeft > 0)
				{
					continue;
				}
				modifiedStatRecords.RemoveAt(i);
				// Steps back after RemoveAt so that the record which moved into slot i is not
				// skipped.
				i--;
				if (alive)
				{
					record.target.RemoveStats(record.modifiers);
				}
				if (record.fx != null)
				{
					// The effect is detached before it is deactivated, so it is not destroyed with
					// the ship and ObjectPool.Spawn can hand it out again.
					record.fx.transform.SetParent(null, true);
					record.fx.SetActive(false);
				}
			}
		}
	}
}
