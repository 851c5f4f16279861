using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalreRia
{
	public class Notification : SingletonMonoBehaviour<Notification, CreateOnRequest>
	{
		public delegate void InGameNotificationCB(string key, string message);

		private class InGameNote
		{
			public string key;
			public string message;
			public float fireAt;
			public InGameNotificationCB callback;
		}

		private class LocalNote
		{
			public string noteId;
			public int trackingId;
			public string title;
			public string message;
			public DateTime fireAt;
			public Dictionary<string, string> customData;
		}

		// Quiet hours for local notifications that ask for them: none is shown before 9:00 or from 21:00 on.
		private const int FirstAllowedHour = 9;
		private const int LastAllowedHour = 21;

		private static readonly List<LocalNote> sLocalNotes = new List<LocalNote>();

		private readonly List<InGameNote> _inGameNotes = new List<InGameNote>();
		private float _nextSecond;

		public event Action EverySecond;

		private void Update()
		{
			float now = Time.realtimeSinceStartup;
			if (now >= _nextSecond)
			{
				_nextSecond = now + 1f;
				if (EverySecond != null)
				{
					EverySecond();
				}
			}

			List<InGameNote> due = _inGameNotes.FindAll(note => note.fireAt <= now);
			for (int i = 0; i < due.Count; ++i)
			{
				InGameNote note = due[i];
				_inGameNotes.Remove(note);
				if (note.callback != null)
				{
					note.callback(note.key, note.message);
				}
			}
		}

		public void ScheduleInGameNotification(string key, string message, TimeSpan timeFromNow, InGameNotificationCB callback)
		{
			CancelInGameNotification(key);
			_inGameNotes.Add(new InGameNote
			{
				key = key,
				message = message,
				fireAt = Time.realtimeSinceStartup + (float)timeFromNow.TotalSeconds,
				callback = callback
			});
		}

		public void CancelInGameNotification(string key)
		{
			_inGameNotes.RemoveAll(note => note.key == key);
		}

		public void Reset()
		{
			_inGameNotes.Clear();
			EverySecond = null;
		}

		public static void ScheduleLocalNotification(string noteId, int trackingId, string title, string message, TimeSpan timeFromNow, bool restrictTime, Dictionary<string, string> customData)
		{
			RemoveScheduledLocalNotification(noteId);
			DateTime fireAt = DateTime.Now + timeFromNow;
			if (restrictTime)
			{
				if (fireAt.Hour >= LastAllowedHour)
				{
					fireAt = fireAt.Date.AddDays(1).AddHours(FirstAllowedHour);
				}
				else if (fireAt.Hour < FirstAllowedHour)
				{
					fireAt = fireAt.Date.AddHours(FirstAllowedHour);
				}
			}
			sLocalNotes.Add(new LocalNote
			{
				noteId = noteId,
				trackingId = trackingId,
				title = title,
				message = message,
				fireAt = fireAt,
				customData = customData
			});
		}

		public static void RemoveScheduledLocalNotification(string noteId)
		{
			sLocalNotes.RemoveAll(note => note.noteId == noteId);
		}

		public static void ClearDeliveredLocalNotifications()
		{
			DateTime now = DateTime.Now;
			sLocalNotes.RemoveAll(note => note.fireAt <= now);
		}
	}
}
