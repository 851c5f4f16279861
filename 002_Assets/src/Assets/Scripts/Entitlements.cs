/*
 * Entitlement records, and EntitlementInfo, which holds the granted and claimed lists of them. One
 * Serialize call loads both lists and raises OnEntitlementsUpdated after a load that changed
 * either list. EntitlementInfo also answers lookups by key, by symbol, or by symbol plus
 * specialization.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;

public class Entitlements
{
	public sealed class Entitlement : ISerializable
	{
		public string symbol;
		public string specialization;
		public string state;
		public Timestamp cwinTimeTillClose;
		public Dictionary<string, string> parameters = new Dictionary<string, string>();

		/// <summary>
		/// Only the exact lowercase strings "granted" and "claimed" count; any other state makes
		/// both of these properties false.
		/// </summary>
		public bool IsGranted { get { return state == "granted"; } }

		public bool IsClaimed { get { return state == "claimed"; } }

		// the owned lists name an entitlement by its symbol and, when it has one, its specialization
		public string Key
		{
			// Symbol "x" with specialization "y" gives "x:y"; with a null or empty specialization
			// the key is just "x".
			get { return string.IsNullOrEmpty(specialization) ? symbol : symbol + ":" + specialization; }
		}

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("symbol", ref symbol);
			s.Serialize("specialization", ref specialization);
			s.Serialize("state", ref state);
			s.SerializeTimestamp("cwin_secs_till_close", ref cwinTimeTillClose);
			s.SerializeDictionary("params", ref parameters);
		}

		public string GetParam(string key)
		{
			string value;
			return parameters != null && parameters.TryGetValue(key, out value) ? value : null;
		}
	}

	public sealed class EntitlementInfo : ISerializable
	{
		public List<Entitlement> granted = new List<Entitlement>();
		public List<Entitlement> claimed = new List<Entitlement>();

		public event Action OnEntitlementsUpdated;

		public void Serialize(IStreamSerializer s)
		{
			bool changed = s.SerializeList("granted", ref granted);
			changed |= s.SerializeList("claimed", ref claimed);
			// Writing never raises the event, and neither does a load in which neither list call
			// reported a change.
			if (changed && s.isLoading && OnEntitlementsUpdated != null)
			{
				OnEntitlementsUpdated();
			}
		}

		public List<string> GetGranted()
		{
			return Keys(granted);
		}

		public List<string> GetClaimed()
		{
			return Keys(claimed);
		}

		public List<string> GetOwned()
		{
			List<string> owned = GetGranted();
			// Granted keys come first, then claimed keys; a key present in both lists appears
			// twice.
			owned.AddRange(GetClaimed());
			return owned;
		}

		public int CountGranted(string symbol, string specialization)
		{
			// Both fields must match exactly, so a null specialization matches only entries whose
			// specialization is also null, not entries with an empty one.
			return granted.FindAll(e => e.symbol == symbol && e.specialization == specialization).Count;
		}

		public int CountGrantedWithoutSpec(string symbol)
		{
			return granted.FindAll(e => e.symbol == symbol).Count;
		}

		public bool HasClaimed(string symbol, string specialization)
		{
			// Unlike CountGranted, a null or empty specialization here matches any claimed entry
			// with the symbol.
			return claimed.Exists(e => e.symbol == symbol && (string.IsNullOrEmpty(specialization) || e.specialization == specialization));
		}

		// a granted entitlement comes before a claimed one of the same name
		public Entitlement FindOwnedDetailed(string key)
		{
			// Matches on the full key or on the bare symbol, so asking for "x" can return an "x:y"
			// entry.
			Entitlement found = granted.Find(e => e.Key == key || e.symbol == key);
			return found ?? claimed.Find(e => e.Key == key || e.symbol == key);
		}

		private static List<string> Keys(List<Entitlement> entitlements)
		{
			var keys = new List<string>();
			for (int i = 0; entitlements != null && i < entitlements.Count; i++)
			{
				keys.Add(entitlements[i].Key);
			}
			return keys;
		}
	}
}
