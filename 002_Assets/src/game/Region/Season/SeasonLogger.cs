/*
 * Season log output sent to Spew, compiled only under SPEW_ALL or SPEW_SEASON.
 */
using System.Diagnostics;

namespace Game.Season 
{
	public static class SeasonLogger 
	{
		[Conditional("SPEW_ALL"), Conditional("SPEW_SEASON")]
		public static void Log(object msg)
		{
			Spew.DoSpew(msg);
		}
	}
}
