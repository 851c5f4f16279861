/*
 * Describes one level of a starbase room upgrade as sent by the server: its texts, upgrade time,
 * buffs, items and donation costs, exposed through read-only properties. The lists start empty. An
 * upgrade created with new, as StarbaseRoomData.NextUpgrade does past the last level, therefore
 * has no donation costs.
 */
using static JsonSerializable;
using System.Collections.Generic;

namespace Assets.AlvaTra.Scripts.ServerState.Starbase {
	public class StarbaseRoomUpgrade : JsonSerializable.ISerializable {
		private string _name;
		private string _shortDescription;
		private string _longDescription;
		private int _timeToUpgrade;
		private List<Item> _buffs = new List<Item>();
		private List<Item> _items = new List<Item>();
		private List<DonationCost> _donationCosts = new List<DonationCost>();


		public string Name {
			get { return _name; }
		}
		public string ShortDescription {
			get { return _shortDescription; }
		}
		public string LongDescription {
			get { return _longDescription; }
		}
		public int TimeToUpgrade {
			get { return _timeToUpgrade; }
		}
		public List<Item> Buffs {
			get { return _buffs; }
		}
		public List<Item> Items {
			get { return _items; }
		}
		public List<DonationCost> DonationCosts {
			get { return _donationCosts; }
		}

		public void Serialize(IStreamSerializer s) {
			s.Serialize("name", ref _name);
			s.Serialize("short_description", ref _shortDescription);
			// The long description is read from the "description" key, and the donation costs from
			// "cost".
			s.Serialize("description", ref _longDescription);
			s.Serialize("time_to_upgrade", ref _timeToUpgrade);
			s.SerializeList("buffs", ref _buffs);
			s.SerializeList("items", ref _items);
			s.SerializeList("cost", ref _donationCosts);
		}
	}
}
