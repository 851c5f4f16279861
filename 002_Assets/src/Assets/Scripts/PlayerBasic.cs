/*
 * Holds a player's basic public profile, read through the JSON stream serializer, and turns its
 * last-active time into UI state; OnlineStatus is a separate small presence record. The
 * recent-activity test and the label colouring share the 30-minute threshold in _recentInSeconds.
 */
using System;
using TMPro;
using static JsonSerializable;
using UnityEngine;

using ColorCat = UIConfig.UIColor;

public class PlayerBasic : ISerializable
{
	public int id;
	
	public long dbid;
	
	public int userId;
	
	public int playerId;
	
	public string displayName;
	public ImageRef image;
	public int level;
	public Timestamp lastActive;
	private static int _recentInSeconds = 30*60; // 30 minutes

	public virtual void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("dbid", ref dbid);
		s.Serialize("uid", ref userId);
		s.Serialize("pid", ref playerId);
		s.Serialize("display_name", ref displayName);
		s.Serialize<ImageRef>("avatar", ref image);
		s.Serialize("level", ref level);
		// la starts at 0 and is converted after the call, so lastActive is rebuilt from whatever
		// offset la holds on every Serialize.
		long la = 0;
		s.Serialize("last_active", ref la);
		lastActive = Timestamp.FromOffset(la);
	}

	public bool ActiveRecently()
	{
		return lastActive.SecondsFromNow < _recentInSeconds;
	}

	public void ActivityTextField(TextMeshProUGUI memberScoreTxt)
	{
		// Three bands: under 1800 s shows the localized Active label in green, under 86400 s a
		// short elapsed time in white, and anything older the same text in gray; e.g. 7200 s gives
		// white text.
		int secondsFromNow = (int)lastActive.SecondsFromNow;
		if (secondsFromNow < _recentInSeconds)
		{
			memberScoreTxt.color = ColorCat.Green;
			memberScoreTxt.text = LanguageManager.Get("Active");
		}
		else if (secondsFromNow < 86400)
		{
			memberScoreTxt.color = ColorCat.White;
			memberScoreTxt.text = Timestamp.FormatSecondsFromNowShort(secondsFromNow);
		}
		else
		{
			memberScoreTxt.color = ColorCat.Gray;
			memberScoreTxt.text = Timestamp.FormatSecondsFromNowShort(secondsFromNow);
		}
	}
}

[Serializable]
public class OnlineStatus : ISerializable
{
	public bool isOnline = false;
	public long lastSeen = -1;

	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("lastSeen", ref lastSeen);
		s.Serialize("online", ref isOnline);
	}
}
