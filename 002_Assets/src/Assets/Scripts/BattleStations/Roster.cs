/*
 * Keeps a fixed number of crew slots for a battle station, five by default, where an empty slot is
 * null. Adds and removes raise Changed only when a slot actually changes. ToArray compacts the
 * occupied slots in order, and the id string and count helpers build on that array.
 */
using System;
using UnityEngine;

namespace BattleStations
{
	public sealed class Roster
	{
		/// <summary>
		/// Readonly after construction; the sized constructor replaces the default five-slot array.
		/// </summary>
		private readonly Crew[] _slots = new Crew[5];
		public event Action Changed;

		public Roster()
		{
		}

		public Roster(int slots)
		{
			_slots = new Crew[slots];
		}

		public bool HasCrew
		{
			get
			{
				for (int i = 0; i < _slots.Length; ++i)
				{
					if (_slots[i] != null)
						return true;
				}
				return false;
			}
		}

		public int CrewCount
		{
			get
			{
				int count = 0;
				for (int i = 0; i < _slots.Length; ++i)
				{
					if (_slots[i] != null)
						++count;
				}
				return count;
			}
		}

		public Crew[] ToArray()
		{
			// Returns null rather than an empty array when no slot is filled.
			int crew_count = CrewCount;
			if (crew_count == 0)
				return null;
			Crew[] crew = new Crew[crew_count];
			int j = 0;
			for (int i = 0; i < _slots.Length; ++i)
			{
				if (_slots[i] != null)
				{
					crew[j] = _slots[i];
					++j;
				}
			}
			return crew;
		}

		public string IdStringFromRoster()
		{
			Crew[] roster = ToArray();

			if (roster == null || roster.Length == 0)
			{
				return string.Empty;
			}

			string[] idStrings = new string[roster.Length];

			for (int i = 0; i < idStrings.Length; ++i)
			{
				idStrings[i] = roster[i].id.ToString();
			}

			// For example, crew with ids 12 and 40 in slots 0 and 3 give "12, 40".
			return string.Join(", ", idStrings);
		}

		public bool Contains(Crew crew)
		{
			for (int i = 0; i < _slots.Length; ++i)
			{
				if (_slots[i] == crew)
					return true;
			}
			return false;
		}

		public void AddCrew(Crew crew, int index)
		{
			// An index past the last slot is logged and ignored. Putting the same crew back in its
			// own slot raises no Changed event.
			if (index >= _slots.Length)
			{
				Debug.LogError("Ship battle slot is greater than allowed");
				return;
			} else if (_slots[index] == crew)
			{
				return;
			}
			_slots[index] = crew;
			DispatchChanged();
		}

		public void RemoveCrew(Crew crew, int index)
		{
			if (index >= _slots.Length)
			{
				Debug.LogError("Ship battle slot is greater than allowed");
				return;
			} else if (_slots[index] != crew)
			{
				return;
			}

			_slots[index] = null;
			DispatchChanged();
		}

		public void RemoveCrew(Crew crew)
		{
			// Clears every slot that holds this crew and raises Changed once per cleared slot.
			for (int i = 0; i < _slots.Length; ++i)
			{
				if (_slots[i] == crew)
				{
					_slots[i] = null;
					DispatchChanged();
				}
			}
		}

		public Crew GetCrew(int index)
		{
			if (index < 0 || index >= _slots.Length)
			{
				return null;
			}
			Crew crew = _slots[index];
			// Crew in the buy-back state are reported as an empty slot.
			if (crew != null && crew.inBuyBackState)
			{
				crew = null;
			}
			return crew;
		}

		public bool HasSameCrew(Roster other)
		{
			if (other == null)
			{
				return false;
			}
			Crew[] otherSlots = other._slots;
			// Compares references slot by slot using this roster's length.
			for (int i = 0; i < _slots.Length; ++i)
			{
				if (_slots[i] != otherSlots[i])
				{
					return false;
				}
			}
			return true;
		}

		public int IndexOfCrew(Crew crew)
		{
			// Passing null returns the first empty slot, and -1 means not found.
			for (int i = 0; i < _slots.Length; ++i)
			{
				if (_slots[i] == crew)
				{
					return i;
				}
			}
			return -1;
		}

		private void DispatchChanged()
		{
			if (Changed != null)
			{
				Changed();
			}
		}
	}
}
