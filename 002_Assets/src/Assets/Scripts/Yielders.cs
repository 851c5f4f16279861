/*
 * Caches yield instructions for coroutines to reuse: one shared WaitForEndOfFrame and one
 * WaitForSeconds per distinct duration.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Yielders
{
	static readonly Dictionary<float, WaitForSeconds> sSeconds = new Dictionary<float, WaitForSeconds>();
	static readonly WaitForEndOfFrame sEndOfFrame = new WaitForEndOfFrame();

	public static WaitForEndOfFrame EndOfFrame
	{
		get { return sEndOfFrame; }
	}

	public static WaitForSeconds Seconds(float seconds)
	{
		WaitForSeconds wait;
		// Keyed by the exact float value; the cache is never cleared.
		if (!sSeconds.TryGetValue(seconds, out wait))
		{
			wait = new WaitForSeconds(seconds);
			sSeconds[seconds] = wait;
		}
		return wait;
	}
}
