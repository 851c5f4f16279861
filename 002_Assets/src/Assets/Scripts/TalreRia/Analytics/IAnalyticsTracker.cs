/*
 * Contract for recording a tutorial event for a player, with a flag asking for it to be sent.
 */
namespace TalreRia.Analytics
{
	public interface IAnalyticsTracker
	{
		void TrackEvent(long playerId, TutorialEvent analyticsEvent, bool flush);
	}
}
