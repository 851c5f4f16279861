/*
 * A lazily made singleton that subscribes to the character's call-to-action and location events
 * and rebuilds its sorted list on each. A current index into that list drives stepping, and a
 * rebuild keeps it on the same entry. Two events tell listeners when the unvisited count or the
 * current index may have changed. Reset unsubscribes and drops the instance, so the next access
 * binds to the account's character of that moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Orders the sector map's calls to action nearest the player first and steps through them.
public class CallToActionManager
{
	public enum Direction
	{
		Next,
		Previous
	}

	static CallToActionManager sInstance;

	public event Action NotificationCountChanged;
	public event Action CurrentIndexChanged;

	public List<NavMapCallToAction> prioritizedByLocation = new List<NavMapCallToAction>();

	Character _character;
	/// <summary>
	/// -1 means no current entry; PositionString then shows 0 over the count.
	/// </summary>
	int _currentIndex = -1;

	public static CallToActionManager instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = new CallToActionManager();
			}
			return sInstance;
		}
	}

	public static void Reset()
	{
		if (sInstance != null)
		{
			sInstance.Unwatch();
			sInstance = null;
		}
	}

	CallToActionManager()
	{
		// The character is read only here, so a new character is picked up only after Reset.
		_character = Account.Instance.character;
		_character.NavMapCallsToActionChanged += SetSortedCallsToAction;
		_character.LocationChanged += SetSortedCallsToAction;
		SetSortedCallsToAction();
	}

	void Unwatch()
	{
		_character.NavMapCallsToActionChanged -= SetSortedCallsToAction;
		_character.LocationChanged -= SetSortedCallsToAction;
	}

	public void SetSortedCallsToAction()
	{
		NavMapCallToAction current = CurrentCallToAction();

		prioritizedByLocation = new List<NavMapCallToAction>();
		if (_character.navMapCallsToAction != null)
		{
			foreach (NavMapCallToAction callToAction in _character.navMapCallsToAction)
			{
				if (callToAction != null)
				{
					prioritizedByLocation.Add(callToAction);
				}
			}
		}

		Vector2 from = PlayerPosition();
		// Sorts by squared distance to the player's system, then new before any other state, then
		// by id, so ties at one distance keep a steady order.
		prioritizedByLocation.Sort((a, b) =>
		{
			int byDistance = (a.position - from).sqrMagnitude.CompareTo((b.position - from).sqrMagnitude);
			if (byDistance != 0)
			{
				return byDistance;
			}
			if (a.state != b.state)
			{
				return a.state == MapCallToActionPrefab.State.New ? -1 : 1;
			}
			return a.id.CompareTo(b.id);
		});

		// The old current entry is looked up in the new list; if it is gone, the index falls back
		// to -1.
		_currentIndex = current != null ? prioritizedByLocation.IndexOf(current) : -1;

		if (NotificationCountChanged != null)
		{
			NotificationCountChanged();
		}
		if (CurrentIndexChanged != null)
		{
			CurrentIndexChanged();
		}
	}

	public int NumUnvisited()
	{
		int count = 0;
		foreach (NavMapCallToAction callToAction in prioritizedByLocation)
		{
			if (!_character.HasVisitedCallToAction(callToAction))
			{
				count++;
			}
		}
		return count;
	}

	public string PositionString()
	{
		return string.Format("{0}/{1}", _currentIndex + 1, prioritizedByLocation.Count);
	}

	public void ResetCurrentIndex()
	{
		_currentIndex = -1;
		if (CurrentIndexChanged != null)
		{
			CurrentIndexChanged();
		}
	}

	// steps to the next (or previous) call to action, wrapping round; the one stepped to counts as visited
	public NavMapCallToAction LocateCallToAction(Direction direction)
	{
		int count = prioritizedByLocation.Count;
		if (count == 0)
		{
			return null;
		}

		if (direction == Direction.Next)
		{
			// From -1, Next gives 0, the nearest entry; with 3 entries, index 2 wraps to 0.
			_currentIndex = (_currentIndex + 1) % count;
		}
		else
		{
			// From -1 or 0, Previous wraps to the last entry; with 3 entries that is index 2.
			_currentIndex = _currentIndex <= 0 ? count - 1 : _currentIndex - 1;
		}

		NavMapCallToAction callToAction = prioritizedByLocation[_currentIndex];
		if (!callToAction.visited)
		{
			callToAction.visited = true;
			if (NotificationCountChanged != null)
			{
				NotificationCountChanged();
			}
		}
		if (CurrentIndexChanged != null)
		{
			CurrentIndexChanged();
		}
		return callToAction;
	}

	NavMapCallToAction CurrentCallToAction()
	{
		return _currentIndex >= 0 && _currentIndex < prioritizedByLocation.Count ? prioritizedByLocation[_currentIndex] : null;
	}

	Vector2 PlayerPosition()
	{
		if (_character.navMap != null && _character.location != null)
		{
			NavMap.System system = _character.navMap.FindSystem(_character.location.system);
			if (system != null)
			{
				return new Vector2(system.x, system.y);
			}
		}
		// Without a map, a location or a known system, the player is taken to be at the origin.
		return Vector2.zero;
	}
}
