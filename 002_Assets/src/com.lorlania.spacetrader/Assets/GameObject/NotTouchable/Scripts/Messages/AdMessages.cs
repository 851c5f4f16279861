/*
 * Sends a network message to the "ad/" route and hands both callbacks to NetMsg.
 */
using UnityEngine;

namespace DBUtils
{
	public static class AdMessages
	{
		
		public static void Config(NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate error)
		{
			NetMsg.Send("ad/", false, success, error);
		}
		
	}
	
}
