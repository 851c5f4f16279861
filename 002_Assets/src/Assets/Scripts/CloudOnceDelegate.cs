/*
 * Connects CloudOnce to game code. When the cloud load finishes, onCloudLoadComplete loads the
 * access token instance and then sets the flag that IsCloudInitialized exposes. grantAchievement
 * matches an internal ID against ten achievements, and submitLeaderboardScore forwards scores.
 */
using System;
using UnityEngine;
using Trollpants.CloudOnce;

public static class CloudOnceDelegate
{
    private static bool _cloudInitialized = false;
	public static bool IsCloudInitialized { get { return _cloudInitialized; } }

	public static void onCloudOnceInitializeComplete()
    {
    }
	
	public static void onCloudLoadComplete(bool result)
	{
        TalreRia.AccessToken.LoadInstance();
		// Set no matter what the result argument is, and only after LoadInstance returns, so a
		// true flag means the token load has already run.
		_cloudInitialized = true;
	}
	
	public static void grantAchievement(string symbol, Action callback)
    {
		// Wraps the caller's callback so it runs only when the unlock reports a true result.
		Action<CloudRequestResult<bool>> u = (CloudRequestResult<bool> result) =>
		{
			if(result.Result)
				callback();
		};
			
	
		// A symbol that matches none of these unlocks nothing, and the callback is not called.
		if(symbol == Achievements.to_boldly_go.InternalID)
			Achievements.to_boldly_go.Unlock(u);
		else if(symbol == Achievements.logic_under_fire.InternalID)
			Achievements.logic_under_fire.Unlock(u);
		else if(symbol == Achievements.never_forgive_never_forget.InternalID)
			Achievements.never_forgive_never_forget.Unlock(u);
		else if(symbol == Achievements.ethical_alternatives.InternalID)
			Achievements.ethical_alternatives.Unlock(u);
		else if(symbol == Achievements.art_of_war.InternalID)
			Achievements.art_of_war.Unlock(u);
		else if(symbol == Achievements.hostile_takeover.InternalID)
			Achievements.hostile_takeover.Unlock(u);
		else if(symbol == Achievements.when_falcons_clash.InternalID)
			Achievements.when_falcons_clash.Unlock(u);
		else if(symbol == Achievements.killing_syndrome.InternalID)
			Achievements.killing_syndrome.Unlock(u);
		else if(symbol == Achievements.Level_10.InternalID)
			Achievements.Level_10.Unlock(u);
		else if(symbol == Achievements.Level_30.InternalID)
			Achievements.Level_30.Unlock(u);
	}
	
	public static void submitLeaderboardScore(string symbol, long score)
    {
		// The symbol is used as the leaderboard ID as-is, and no result callback is attached.
		Cloud.Provider.Leaderboards.SubmitScore(symbol, score); 
	}
}
