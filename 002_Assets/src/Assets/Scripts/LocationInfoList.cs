/*
 * Holds the players listed at a location, and raises OnChanged after a load for which
 * SerializeList returns true.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;

public class LocationInfoList : ISerializable
{
	public List<PlayerBasic> players = new List<PlayerBasic>();

	public event Action OnChanged;

	public void Serialize(IStreamSerializer s)
	{
		if (s.SerializeList("players", ref players) && s.isLoading && OnChanged != null)
		{
			OnChanged();
		}
	}
}
