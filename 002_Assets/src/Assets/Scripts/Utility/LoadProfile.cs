/*
 * A lazily created singleton that callers feed with the stages of each request, matched by url.
 * RecordStart opens a record, RecordMiddle and RecordBytes fill it in, and RecordEnd closes it;
 * calls for a url with no open record are ignored. Times come from realtimeSinceStartup, so time
 * scale does not affect them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
	// Times each server request: waiting for the answer, reading it, and its size; one log line per finished request.
	public class LoadProfile
	{
		private sealed class Record
		{
			public string url;
			public float start;
			/// <summary>
			/// -1 marks that no answer time was recorded.
			/// </summary>
			public float middle = -1f;
			public int bytes;
		}

		public static bool isOn;

		private static LoadProfile sInstance;

		private readonly List<Record> _open = new List<Record>();
		private float _totalSeconds;
		private long _totalBytes;
		private int _count;

		public static LoadProfile instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new LoadProfile();
				}
				return sInstance;
			}
		}

		public void RecordStart(string url)
		{
			_open.Add(new Record { url = url, start = Time.realtimeSinceStartup });
		}

		public void RecordMiddle(string url)
		{
			Record record = Find(url);
			if (record != null)
			{
				record.middle = Time.realtimeSinceStartup;
			}
		}

		public void RecordBytes(string url, int bytes)
		{
			Record record = Find(url);
			if (record != null)
			{
				record.bytes += bytes;
			}
		}

		public void RecordEnd(string url)
		{
			Record record = Find(url);
			if (record == null)
			{
				return;
			}
			_open.Remove(record);
			float end = Time.realtimeSinceStartup;
			// Without a middle mark, the whole time counts as answer. Example: start 10.0, middle
			// 10.4 and end 10.5 give answer 0.400s and handling 0.100s; with no middle mark the
			// same request gives answer 0.500s and handling 0.
			float answered = record.middle >= 0f ? record.middle : end;
			_count++;
			_totalSeconds += end - record.start;
			_totalBytes += record.bytes;
			Debug.Log(string.Format("LoadProfile {0}: answer {1:0.000}s, handling {2:0.000}s, {3} bytes (requests {4}, {5:0.000}s, {6} bytes in all)",
				url, answered - record.start, end - answered, record.bytes, _count, _totalSeconds, _totalBytes));
		}

		// of several open requests to one url, the oldest is taken
		private Record Find(string url)
		{
			for (int i = 0; i < _open.Count; i++)
			{
				if (_open[i].url == url)
				{
					return _open[i];
				}
			}
			return null;
		}
	}
}
