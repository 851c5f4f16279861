/*
 * Hands any object to Unity's Debug.Log, which logs its string form.
 */
using UnityEngine;

namespace Game
{
	public static class Spew
	{
		public static void DoSpew(object msg)
		{
			Debug.Log(msg);
		}
	}
}
