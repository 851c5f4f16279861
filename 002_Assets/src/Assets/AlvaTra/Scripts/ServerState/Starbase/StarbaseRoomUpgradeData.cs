/*
 * Holds one donation requirement for a room upgrade: the item symbol, the amount needed (key
 * "quantity") and the points donated so far (key "points"). StarbaseRoomData.State compares the
 * last two.
 */
using static JsonSerializable;

namespace Assets.AlvaTra.Scripts.ServerState.Starbase {
	public class DonationCost : JsonSerializable.ISerializable {
		private string _itemSymbol;
		private int _totalRequired;
		private int _currentPoints;

		public int TotalRequired {
			get { return _totalRequired; }
		}
		public int CurrentPoints {
			get { return _currentPoints; }
		}
		public string ItemSymbol {
			get { return _itemSymbol; }
		}

		public void Serialize(IStreamSerializer s) {
			s.Serialize("item_symbol", ref _itemSymbol);
			s.Serialize("quantity", ref _totalRequired);
			s.Serialize("points", ref _currentPoints);
		}
	}
}
