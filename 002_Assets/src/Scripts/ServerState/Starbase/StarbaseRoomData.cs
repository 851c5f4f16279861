/*
 * Holds one starbase room from the server: its level, lock flag, upgrade finish time and per-level
 * upgrades. State derives the room's stage from the level, the lock flag and donation progress
 * toward NextUpgrade. Priority turns that stage into a sort score. NextUpgrade is the entry at
 * Level + 1, or an empty upgrade when no later entry exists.
 */
using static JsonSerializable;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.AlvaTra.Scripts.ServerState.Starbase {
	public class StarbaseRoomData : NetMsg.RootObject, JsonSerializable.ISerializable {

		public int id;
		private int _roomTypeId;
		private string _symbol;
		private string _name;
		private string _shortDescription;
		private string _longDescription;
		private int _level;
		private int _maxLevel;
		private bool _locked;
		private Timestamp _upgradeFinishTime;
		private bool _recommended;
		private RoomState _state;
		private string _filePath;

		private List<StarbaseRoomUpgrade> _upgrades = new List<StarbaseRoomUpgrade>();

		public int RoomTypeId {
			get { return _roomTypeId; }
		}
		public string Symbol {
			get { return _symbol; }
		}
		public string Name {
			get { return _name; }
		}
		public string ShortDescription {
			get { return _shortDescription; }
		}
		public string LongDescription {
			get { return _longDescription; }
		}
		public int Level {
			get { return _level; }
		}
		public int MaxLevel {
			get { return _maxLevel; }
		}
		public bool Locked {
			get { return _locked; }
		}
		public Timestamp UpgradedFinishTime {
			get { return _upgradeFinishTime; }
		}
		public bool RecommendedAndDonatable {
			get { return _recommended && _level < _maxLevel; }
		}
		public ImageRef Background {
			get {
				return new ImageRef(_filePath);
			}
		}
		public RoomState State {
			get {
				// ReadyForUpgradeBlocked can only come from the setter and is returned unchanged;
				// any other read recomputes the state and stores it. An unlocked room is ready
				// when each donation cost has reached its total. Officers, leaders and reclamator
				// rooms then get ReadyForUpgradeOfficer, and everyone else gets
				// ReadyForUpgradeMember. A locked room below max level reads as Upgrading.
				if (_state == RoomState.ReadyForUpgradeBlocked)
					return _state;

				if (Level == MaxLevel)
					_state = RoomState.MaxLevel;
				else if (!Locked) {
					var ready = true;
					// The empty upgrade returned past the last entry has no costs, so ready stays
					// true.
					foreach (DonationCost cost in NextUpgrade.DonationCosts)
						if (cost.CurrentPoints < cost.TotalRequired)
							ready = false;

					if ((ready && Account.Instance.IsFleetOfficer()) || (ready && Account.Instance.IsFleetLeader()) || (ready && Account.Instance.character.Starbase.ReclamatorRooms.Contains(Symbol)))
						_state = RoomState.ReadyForUpgradeOfficer;
					else if (ready)
						_state = RoomState.ReadyForUpgradeMember;
					else
						_state = RoomState.Donating;
				} else
					_state = RoomState.Upgrading;

				return _state;
			}
			set {
				_state = value;
			}
		}
		public int Priority {
			get {
				// Higher means more urgent. Example: a donating room at level 2, below max, with
				// one cost at 30 of 120 points, scores 25 + 2000 = 2025, or 13025 if recommended.
				// A locked room gets 100000 plus level × 1000. A max-level room ends at −6000 −
				// MaxLevel × 5000.
				var highPriority = 5000;
				var priority = 0;

				if (Locked) {
					priority += highPriority * 20;
				} else if (State == RoomState.ReadyForUpgradeOfficer) {
					priority += highPriority + 300;
				} else if (State == RoomState.Donating) {
                    for (int i = 0; i < NextUpgrade.DonationCosts.Count; i++) { 
					    // Each cost adds its rounded percentage done; costs with no points yet add
					    // nothing.
					    if (NextUpgrade.DonationCosts[i].CurrentPoints != 0) {
							float totalRequired = NextUpgrade.DonationCosts[i].TotalRequired;
						    float currentPoints = NextUpgrade.DonationCosts[i].CurrentPoints;
						    float percentComplete = (currentPoints / totalRequired);

						    priority += Mathf.RoundToInt(percentComplete * 100);
						}
                    }
				} else if (State == RoomState.ReadyForUpgradeBlocked || State == RoomState.ReadyForUpgradeMember) {
					priority -= highPriority;
				}

				if (RecommendedAndDonatable) {
					priority += highPriority * 2 + 1000;
				}

				if (_level < _maxLevel) {
					priority += Level * 1000;
				} else {
					priority -= highPriority + 1000;
					priority -= MaxLevel * 5000;
				}

				return priority;
			}
		}

		public List<StarbaseRoomUpgrade> Upgrades {
			get { return _upgrades; }
		}
		public StarbaseRoomUpgrade CurrentUpgrade {
			// Level must be a valid index into Upgrades; otherwise the list indexer throws.
			get { return Upgrades[Level]; }
		}
		public StarbaseRoomUpgrade NextUpgrade {
			get { return Level >= Upgrades.Count - 1 ? new StarbaseRoomUpgrade() : Upgrades[Level + 1]; }
		}
		

		public void Serialize(IStreamSerializer s) {

			s.Serialize("id", ref id);
			s.Serialize("room_type_id", ref _roomTypeId);
			s.Serialize("symbol", ref _symbol);
			s.Serialize("name", ref _name);
			s.Serialize("max_level", ref _maxLevel);
			s.Serialize("short_description", ref _shortDescription);
			s.Serialize("description", ref _longDescription);
			s.Serialize("level", ref _level);
			s.Serialize("locked", ref _locked);
			s.SerializeTimestamp("upgrade_finish_in", ref _upgradeFinishTime);
			s.Serialize("recommended", ref _recommended);

			s.SerializeList("upgrades", ref _upgrades);
			s.Serialize("background", ref _filePath);
		}

		public override string GetObjectTypeName() {
			return "starbase_room";
		}
	}
}
