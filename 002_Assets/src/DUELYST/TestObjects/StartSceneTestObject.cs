/*
 * Returns the start scene's object pool from SceneMaster, either whole or narrowed to objects that
 * are active and visible, and builds it again on each read.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TrilleonAutomation
{
	public class StartSceneTestObject
	{
		#region ObjectPool
		public static List<GameObject> objectPool
		{
			get
			{
				return SceneMaster.GetObjectPool();
			}
		}

		public static List<GameObject> activeObjectPool
		{
			get
			{
				return SceneMaster.GetObjectPool().GetActiveAndVisibleObjectsInList();
			}
		}
		#endregion
	}
}
