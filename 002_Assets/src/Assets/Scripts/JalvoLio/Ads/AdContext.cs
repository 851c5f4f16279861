/*
 * Tracks which video-ad channels currently hold a reservation and tells each channel's subscribers
 * when its reservation starts or ends. Default is a lazily built shared instance that Reset
 * discards. A reservation is won by a random roll against the channel's chance, and it is released
 * when the ad finishes. A completed video or a lost roll starts the channel's timer, which blocks
 * new reservations while it runs.
 */
using System;
using System.Collections.Generic;

namespace JalvoLio.Ads
{
	public class AdContext
	{
		private static AdContext sDefault;

		private readonly HashSet<VideoAds> _active = new HashSet<VideoAds>();
		private readonly Dictionary<VideoAds, Action<VideoAds, bool>> _subscribers = new Dictionary<VideoAds, Action<VideoAds, bool>>();

		public static AdContext Default
		{
			get
			{
				if (sDefault == null)
				{
					sDefault = new AdContext();
				}
				return sDefault;
			}
		}

		public static void Reset()
		{
			sDefault = null;
		}

		public bool IsActive(VideoAds channel)
		{
			return _active.Contains(channel);
		}

		public bool CouldReserve(VideoAds channel)
		{
			// A new reservation needs the timer stopped, a chance above zero and a ready ad
			// provider; an existing reservation always passes.
			return IsActive(channel) || (!channel.IsTimerRunning && channel.Chance > 0f && VideoAds.AdProvider.IsReady);
		}

		// An offer is made by chance; a missed chance waits out the campaign's period like a watched video.
		public bool TryReserve(VideoAds channel)
		{
			if (IsActive(channel))
			{
				return true;
			}
			if (!CouldReserve(channel))
			{
				return false;
			}
			// With a chance of 0.3, a roll of 0.5 starts the timer and returns false, while a roll
			// of 0.2 reserves the channel.
			if (UnityEngine.Random.value >= channel.Chance)
			{
				channel.StartTimer();
				return false;
			}
			_active.Add(channel);
			Notify(channel, true);
			return true;
		}

		public void CancelActive(VideoAds channel)
		{
			if (_active.Remove(channel))
			{
				Notify(channel, false);
			}
		}

		// A channel whose offer is shown without a reservation (warp, shuttle) is reserved when its video is asked for.
		public bool TryWatch(VideoAds channel, Action<bool> onComplete)
		{
			if (!TryReserve(channel))
			{
				return false;
			}
			ShowAd(channel, onComplete);
			return true;
		}

		public void ShowAd(VideoAds channel, Action<bool> onComplete)
		{
			// ShowAd itself does not check for a reservation. When the ad ends, any reservation is
			// released with a notification, the timer restarts only for a completed view, and
			// onComplete always receives the result.
			VideoAds.AdProvider.ShowAd(channel.Name, completed =>
			{
				CancelActive(channel);
				if (completed)
				{
					channel.StartTimer();
				}
				onComplete(completed);
			});
		}

		public void Subscribe(VideoAds channel, Action<VideoAds, bool> handler)
		{
			Action<VideoAds, bool> existing;
			_subscribers.TryGetValue(channel, out existing);
			// Handlers for one channel are combined into a single delegate, so the same handler
			// added twice runs twice.
			_subscribers[channel] = existing + handler;
		}

		public void Unsubscribe(VideoAds channel, Action<VideoAds, bool> handler)
		{
			Action<VideoAds, bool> existing;
			if (_subscribers.TryGetValue(channel, out existing))
			{
				// Removing the last handler can leave a null entry, and Notify checks for that.
				_subscribers[channel] = existing - handler;
			}
		}

		private void Notify(VideoAds channel, bool isActive)
		{
			Action<VideoAds, bool> handlers;
			if (_subscribers.TryGetValue(channel, out handlers) && handlers != null)
			{
				handlers(channel, isActive);
			}
		}
	}
}
