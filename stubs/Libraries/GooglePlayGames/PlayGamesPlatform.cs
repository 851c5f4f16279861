// Stands in for the Google Play Games plugin for Unity (GooglePlayGames.PlayGamesPlatform). No Google Play services run on this machine: signing in fails.
using System;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform sInstance;

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (sInstance == null)
				{
					sInstance = new PlayGamesPlatform();
				}
				return sInstance;
			}
		}

		public void Authenticate(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}
	}
}
