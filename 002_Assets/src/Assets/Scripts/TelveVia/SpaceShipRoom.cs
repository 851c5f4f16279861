/*
 * While enabled, each room sits once in a shared static list, and disabling removes it. Each room
 * holds a camera shot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelveVia
{
	public class SpaceShipRoom : MonoBehaviour
	{
		public static readonly List<SpaceShipRoom> sAllRooms = new List<SpaceShipRoom>();

		public LayeredCamShot camShot;

		void OnEnable()
		{
			if (!sAllRooms.Contains(this))
			{
				sAllRooms.Add(this);
			}
		}

		void OnDisable()
		{
			sAllRooms.Remove(this);
		}
	}
}
