/*
 * Fetches cadet data with a single GET that carries no parameters.
 */
using UnityEngine;

public static class CadetMessages
{
	public static void Refresh(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
	{
		NetMsg.Get("cadet", success, error);
	}
}
