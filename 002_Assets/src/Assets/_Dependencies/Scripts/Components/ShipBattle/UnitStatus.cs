/*
 * Lazily builds and caches, in static fields, the union of every UnitStatus flag and an array of
 * all values except None. The union is then used to test whether a status value uses only defined
 * flags.
 */
using System;


namespace ShipBattle
{
	public static class UnitStatusUtil
	{
		static private UnitStatus sAllStatuses;
		static private UnitStatus[] sAllStatusesArray;
		
		
		static public UnitStatus AllStatuses
		{
			get
			{
				// A value of 0 marks the cache as unbuilt, so the union is built on first access.
				if(sAllStatuses == 0)
				{
					UnitStatus combined = UnitStatus.None;
					foreach(object val in Enum.GetValues(typeof(UnitStatus)))
					{
						combined |= (UnitStatus)val;
					}
					sAllStatuses = combined;
				}
				return sAllStatuses;
			}
		}

		static public UnitStatus[] AllStatusesArray
		{
			get
			{
				if(sAllStatusesArray == null)
				{
					Array allValues = Enum.GetValues(typeof(UnitStatus));
					// One slot is subtracted for None, which the loop skips.
					sAllStatusesArray = new UnitStatus[allValues.Length - 1];
					int i = 0;
					foreach(UnitStatus val in allValues)
					{
						if(val == UnitStatus.None)
							continue;
						sAllStatusesArray[i++] = val;
					}
				}
				return sAllStatusesArray;
			}
		}
		
		
		static public bool IsUnknown(UnitStatus status)
		{
			return !IsKnown(status);
		}
		
		static public bool IsKnown(UnitStatus status)
		{
			// None always counts as known; any other value is known only if each of its set bits
			// belongs to a defined flag.
			return status == UnitStatus.None || (AllStatuses & status) == status;
		}
	}
}
