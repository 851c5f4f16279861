/*
 * Finds dispute markers on the sector map by searching the SectorMap object pool by name. Unlike
 * most test objects here, it is a plain class rather than a component, so it has no steps
 * instance. objectPool asks SceneMaster for the pool on every read, and each button list is copied
 * into a new list before it is returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TrilleonAutomation
{
	public class SectorMapTestObject
	{
		const string NAME_EDITOR_MODE = "SectorMap";
		const string NAME_NON_EDITOR_MODE = "SectorMap";

		#region Object Pool
		public static List<GameObject> objectPool
		{
			get
			{
				return SceneMaster.GetObjectPool(NAME_EDITOR_MODE);
			}
		}
		#endregion

		#region Buttons
		public static List<GameObject> button_disputes
		{
			get
			{
				List<GameObject> returnThis = new List<GameObject>();
				List<GameObject> allTestDisputes = Q.driver.FindAllIn(objectPool, By.Name, "callout_bg");
				foreach (GameObject dispute in allTestDisputes)
				{
					returnThis.Add(dispute);
				}
				return returnThis;
			}
		}

		public static List<GameObject> button_testDisputes
		{
			get
			{
				List<GameObject> returnThis = new List<GameObject>();
				List<GameObject> allTestDisputes = Q.driver.FindAllIn(objectPool, By.Name, "dispute", true);
				foreach (GameObject dispute in allTestDisputes)
				{
					returnThis.Add(dispute);
				}
				return returnThis;
			}
		}
		#endregion
	}
}
