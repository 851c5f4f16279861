/*
 * Batches tutorial events in memory and, on flush, sends each one as a "tutorial_complete" or
 * "tutorial_step" CustomEvent. One shared instance is made on first use.
 */
using System.Collections.Generic;

namespace TalreRia.Analytics
{
	public class AnalyticsTracker : IAnalyticsTracker
	{
		private static AnalyticsTracker sInstance;

		private readonly List<TutorialEvent> _pending = new List<TutorialEvent>();
		private long _pendingPlayerId;

		public static AnalyticsTracker Instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new AnalyticsTracker();
				}
				return sInstance;
			}
		}

		// events wait until one asks for a flush; another player's events never join a batch of the last one
		public void TrackEvent(long playerId, TutorialEvent analyticsEvent, bool flush)
		{
			// If player 1 has two events waiting and player 2 tracks one, player 1's two go out
			// first.
			if (_pending.Count > 0 && playerId != _pendingPlayerId)
			{
				Flush();
			}
			_pendingPlayerId = playerId;
			_pending.Add(analyticsEvent);
			if (flush)
			{
				Flush();
			}
		}

		private void Flush()
		{
			// The list is copied and emptied before sending, so an event tracked during a Send
			// starts a new batch.
			var events = new List<TutorialEvent>(_pending);
			_pending.Clear();
			for (int i = 0; i < events.Count; i++)
			{
				TutorialEvent tutorialEvent = events[i];
				new CustomEvent(tutorialEvent.Completed ? "tutorial_complete" : "tutorial_step")
					.Category(tutorialEvent.Tutorial)
					.Subcategory(tutorialEvent.State)
					.Value(tutorialEvent.Name)
					.ValueInt(tutorialEvent.Order)
					.Send();
			}
		}
	}
}
