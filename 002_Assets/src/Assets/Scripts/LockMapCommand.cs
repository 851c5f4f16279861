/*
 * Runs as a tutorial step that limits the sector map to the listed stars and points of interest,
 * or lifts that limit when unlock is set. The lock is applied through a coroutine on the
 * TutorialManager, which waits until the sector map panel exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static JsonSerializable;

public class LockMapCommand : TutorialCommand
{
	public class MapLock
	{
		private readonly List<string> _openStars;
		private readonly List<string> _openPois;

		public MapLock(List<string> openStars, List<string> openPois)
		{
			// A null list becomes empty, so every star or point of interest missing from it counts
			// as locked.
			_openStars = openStars ?? new List<string>();
			_openPois = openPois ?? new List<string>();
		}

		public bool StarLocked(string star)
		{
			// Locking is by exclusion: any star not in the open list is locked.
			return !_openStars.Contains(star);
		}

		public bool PoiLocked(string poi)
		{
			return !_openPois.Contains(poi);
		}
	}

	public bool unlock;
	public List<string> stars = new List<string>();
	public List<string> pois = new List<string>();

	public LockMapCommand()
		: base()
	{
	}

	public override void Serialize(IStreamSerializer s)
	{
		s.Serialize("unlock", ref unlock);
		s.SerializeList("stars", ref stars);
		s.SerializeList("pois", ref pois);
	}

	public override void Execute(Action callback)
	{
		// Unlocking when no map exists finishes at once, without waiting, so a map made later gets
		// nothing from this command.
		if (unlock && SectorMapPanel.instance == null)
		{
			callback();
			return;
		}
		TutorialManager.instance.StartCoroutine(ApplyWhenMapExists(callback));
	}

	// the lock lives on the sector map, so it waits for the map to be made; meanwhile other commands run
	public override bool SupportsImmediateExecution()
	{
		return true;
	}

	private IEnumerator ApplyWhenMapExists(Action callback)
	{
		while (SectorMapPanel.instance == null)
		{
			yield return null;
		}
		// Unlocking clears the lock; locking replaces any earlier lock with a fresh one made from
		// these lists.
		SectorMapPanel.instance.mapLock = unlock ? null : new MapLock(stars, pois);
		callback();
	}

	public override string Info()
	{
		return string.Format("{0} unlock={1} stars={2} pois={3}", base.Info(), unlock, string.Join(",", stars), string.Join(",", pois));
	}
}
