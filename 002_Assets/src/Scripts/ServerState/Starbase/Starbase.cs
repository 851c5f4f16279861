/*
 * Holds the player's fleet starbase as sent by the server: donation limit and count, donation
 * reset cost, acceleration values, fleet items and reclamator room symbols, all exposed read-only.
 * Subscribers to OnChanged are notified after every Serialize pass, whether loading or saving.
 * Rooms is not serialized here and is assigned through its setter. StarbaseRoomData.State checks
 * ReclamatorRooms for its symbol.
 */
using static JsonSerializable;
using System;
using System.Collections.Generic;

namespace Assets.AlvaTra.Scripts.ServerState.Starbase {
    public class Starbase : NetMsg.RootObject, JsonSerializable.ISerializable {
        public int id;

        public event Action OnChanged;

        private int _donationLimit;
        private int _donationsToday;
        private Cost _donationResetCost;
        private int _accelerationCost;
        private int _accelerationRate;
        private string _symbol;
        private List<Item> _fleetItems = new List<Item>();
        private List<string> _reclamatorRooms = new List<string>();

        public string Symbol {
            get { return _symbol; }
        }
        public List<Item> FleetItems {
            get { return _fleetItems; }
        }
        public int DonationLimit {
            get { return _donationLimit; }
        }
        public int DonationsToday {
            get { return _donationsToday; }
        }
        public int DonationsRemaining {
            // The limit minus today's count, so 10 and 3 give 7. The result goes below zero if
            // today's count exceeds the limit.
            get { return _donationLimit - _donationsToday; }
        }
        public Cost DonationResetCost {
            get { return _donationResetCost; }
        }

        public List<StarbaseRoomData> Rooms {
            get; set;
        }

        public int AccelerationCost {
            get { return _accelerationCost; }
        }
        public int AccelerationRate {
            get { return _accelerationRate; }
        }

        public List<string> ReclamatorRooms {
            get { return _reclamatorRooms; }
        }

        public void Serialize(IStreamSerializer s) {

            s.Serialize("id", ref id);
            s.Serialize("symbol", ref _symbol);
            s.SerializeList("fleet_items", ref _fleetItems);

            s.Serialize("donation_limit", ref _donationLimit);
            s.Serialize("donations_today", ref _donationsToday);
            s.Serialize("donation_reset_cost", ref _donationResetCost);

            s.Serialize("acceleration_cost", ref _accelerationCost);
            s.Serialize("acceleration_rate", ref _accelerationRate);

            s.SerializeList("reclamator_rooms", ref _reclamatorRooms);

            // Raised only after all fields are handled, so listeners see the complete new values.
            if (OnChanged != null) {
                OnChanged();
            }
        }

        public override string GetObjectTypeName() {
            return "starbase";
        }
    }
}
