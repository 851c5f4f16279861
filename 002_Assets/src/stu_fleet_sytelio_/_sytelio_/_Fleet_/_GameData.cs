/*
 * Reads the "name" entry of a stats dictionary into Name, which stays null when the key is
 * missing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game.Fleet
{
	public struct GameData
	{
		public string Name;

		public GameData( long id, Dictionary<string,string> stats )
		{
			stats.TryGetValue( "name", out Name );
		}
	}
}
