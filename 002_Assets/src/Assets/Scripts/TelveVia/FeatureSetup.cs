/*
 * Manages a scene's slots for features and ships. On Awake it registers itself as the current
 * setup, then picks the ship slot for the player's ship and the travel anchor nearest to it.
 * Friends' ships are children of the other ship slots; InitAvailableFriends shows or hides them,
 * and UpdateFriends reruns it with the last visibility chosen. OnBattleStart hides them while
 * remembering that choice, and OnBattleEnd restores it. Slot choice depends on SpaceShip.instance,
 * so calling GetFirstShipParent(true) after the player's ship changes moves the current slot and
 * anchor to match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelveVia
{
	public class FeatureSetup : MonoBehaviour
	{
		[Serializable]
		public class Slot
		{
			public enum ContentType
			{
				Feature,
				Ship_Small,
				Ship_Standard,
				Ship_Large
			}

			public ContentType contentType;
			public Transform item;
		}

		/// <summary>
		/// Set by the most recent Awake, so a second setup replaces the first. Only the same
		/// instance's OnDestroy clears it.
		/// </summary>
		public static FeatureSetup currentSetup { get; private set; }

		public Slot[] slots;
		public FeaturePrefab[] myPrefabs;
		public Transform postcardCamera;
		public Transform pvpArea;

		public Slot currentSlot { get; private set; }
		public TravelAnchor currentAnchor { get; private set; }

		private TravelAnchor[] anchors;
		/// <summary>
		/// The visibility last asked for; it starts true, so friends show by default.
		/// </summary>
		private bool friendsShown = true;

		void Awake()
		{
			currentSetup = this;
			anchors = GetComponentsInChildren<TravelAnchor>(true);
			currentSlot = FindShipSlot();
			currentAnchor = NearestAnchor(currentSlot);
		}

		void OnDestroy()
		{
			if (currentSetup == this)
			{
				currentSetup = null;
			}
		}

		public static void UpdateFriends()
		{
			if (currentSetup != null)
			{
				currentSetup.InitAvailableFriends(currentSetup.friendsShown);
			}
		}

		// Friends' ships wait in the ship slots that the player's ship does not take.
		public void InitAvailableFriends(bool show)
		{
			friendsShown = show;
			if (slots == null)
			{
				return;
			}
			for (int i = 0; i < slots.Length; i++)
			{
				Slot slot = slots[i];
				if (!IsShipSlot(slot) || slot.item == null)
				{
					continue;
				}
				// The current slot is never free, so its other children stay hidden even when show
				// is true.
				bool free = slot != currentSlot;
				for (int c = 0; c < slot.item.childCount; c++)
				{
					Transform child = slot.item.GetChild(c);
					// The player's ship is skipped, so hiding friends never hides it.
					if (SpaceShip.instance != null && child == SpaceShip.instance.transform)
					{
						continue;
					}
					child.gameObject.SetActive(show && free);
				}
			}
		}

		public Transform[] GetShipParents()
		{
			List<Transform> parents = new List<Transform>();
			if (slots != null)
			{
				for (int i = 0; i < slots.Length; i++)
				{
					if (IsShipSlot(slots[i]) && slots[i].item != null)
					{
						parents.Add(slots[i].item);
					}
				}
			}
			return parents.ToArray();
		}

		// The first ship slot that holds the player's ship model (any ship slot when there is no model); makeCurrent moves the player there, with the travel anchor nearest it.
		public Transform GetFirstShipParent(bool makeCurrent = false)
		{
			Slot slot = FindShipSlot();
			if (slot == null)
			{
				// With no usable ship slot, the setup's own transform is returned and the current
				// slot stays as it was.
				return transform;
			}
			if (makeCurrent)
			{
				currentSlot = slot;
				currentAnchor = NearestAnchor(slot);
				InitAvailableFriends(friendsShown);
			}
			return slot.item;
		}

		public void OnBattleStart()
		{
			// InitAvailableFriends overwrites friendsShown, so the value is saved and put back,
			// letting OnBattleEnd restore it.
			bool shown = friendsShown;
			InitAvailableFriends(false);
			friendsShown = shown;
		}

		public void OnBattleEnd()
		{
			InitAvailableFriends(friendsShown);
		}

		private Slot FindShipSlot()
		{
			if (slots == null)
			{
				return null;
			}
			// Returns the first ship slot the ship fits, or else the first ship slot that has an
			// item. Slots without an item are ignored.
			Slot first = null;
			for (int i = 0; i < slots.Length; i++)
			{
				Slot slot = slots[i];
				if (!IsShipSlot(slot) || slot.item == null)
				{
					continue;
				}
				if (first == null)
				{
					first = slot;
				}
				if (Fits(slot))
				{
					return slot;
				}
			}
			return first;
		}

		// A slot takes ships of its size or smaller.
		private static bool Fits(Slot slot)
		{
			SpaceShip ship = SpaceShip.instance;
			// With no player ship or no model, every slot fits, so the first ship slot wins.
			if (ship == null || ship.model == null)
			{
				return true;
			}
			// Example: a Standard ship fits Ship_Standard and Ship_Large slots but not Ship_Small,
			// while a Small ship fits any of them. Feature slots never reach here, because callers
			// filter with IsShipSlot first.
			switch (slot.contentType)
			{
				case Slot.ContentType.Ship_Large:
					return true;
				case Slot.ContentType.Ship_Standard:
					return ship.model.shipSize != SpaceShipModel.ShipSize.Large;
				default:
					return ship.model.shipSize == SpaceShipModel.ShipSize.Small;
			}
		}

		private static bool IsShipSlot(Slot slot)
		{
			return slot != null && slot.contentType != Slot.ContentType.Feature;
		}

		private TravelAnchor NearestAnchor(Slot slot)
		{
			if (anchors == null || anchors.Length == 0)
			{
				return null;
			}
			// Distance is measured from the slot's item, or from this setup when there is none.
			// Squared distances compare the same as real ones, ties keep the earlier anchor, and
			// null anchors are skipped.
			Vector3 from = slot != null && slot.item != null ? slot.item.position : transform.position;
			TravelAnchor nearest = null;
			float best = float.MaxValue;
			for (int i = 0; i < anchors.Length; i++)
			{
				if (anchors[i] == null)
				{
					continue;
				}
				float d = (anchors[i].transform.position - from).sqrMagnitude;
				if (d < best)
				{
					best = d;
					nearest = anchors[i];
				}
			}
			return nearest;
		}
	}
}
