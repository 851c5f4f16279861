// Stands in for the Trilleon automation framework: TrilleonAutomation.BuddyHandler, the details that a test hands to the
// buddy client of a buddy-system run and reads back from it. No buddy client runs on this machine: the details stay here,
// and the tests that need the buddy are skipped.
using System.Collections.Generic;

namespace TrilleonAutomation
{
	public static class BuddyHandler
	{
		static readonly Dictionary<string, string> sDetails = new Dictionary<string, string>();

		public static bool HasBuddy
		{
			get { return false; }
		}

		public static void SendInfoForBuddyTests(string key, string value)
		{
			sDetails[key] = value;
		}

		public static string GetValueFromBuddyTestDetails(string key)
		{
			string value;
			return sDetails.TryGetValue(key, out value) ? value : string.Empty;
		}
	}
}
