// Stands in for the CloudOnce library (Trollpants.CloudOnce): Cloud.Provider, the game's cloud-save, achievement and leaderboard services. No cloud service is on this machine: the provider is never signed in, a cloud load finds nothing and requests answer false; CloudPrefs keeps its local copy as CloudOnce does.
using System;

namespace Trollpants.CloudOnce
{
	public static class Cloud
	{
		static readonly CloudProvider sProvider = new CloudProvider();

		public static CloudProvider Provider
		{
			get { return sProvider; }
		}
	}

	public class CloudProvider
	{
		readonly AchievementsWrapper m_Achievements = new AchievementsWrapper();
		readonly LeaderboardsWrapper m_Leaderboards = new LeaderboardsWrapper();

		public event Action OnInitializeComplete;
		public event Action<bool> OnCloudLoadComplete;

		public bool IsSignedIn
		{
			get { return false; }
		}

		public AchievementsWrapper Achievements
		{
			get { return m_Achievements; }
		}

		public LeaderboardsWrapper Leaderboards
		{
			get { return m_Leaderboards; }
		}

		public void Initialize(bool cloudSaveEnabled = true, bool autoSignIn = true, bool autoCloudLoad = true)
		{
			if (OnInitializeComplete != null)
			{
				OnInitializeComplete();
			}
			if (cloudSaveEnabled && autoCloudLoad && OnCloudLoadComplete != null)
			{
				OnCloudLoadComplete(false);
			}
		}
	}

	public class AchievementsWrapper
	{
		public void ShowOverlay()
		{
		}
	}

	public class LeaderboardsWrapper
	{
		public void SubmitScore(string leaderboardId, long score, Action<CloudRequestResult<bool>> onComplete = null)
		{
			if (onComplete != null)
			{
				onComplete(new CloudRequestResult<bool>(false, "Not signed in"));
			}
		}
	}

	public class CloudRequestResult<T>
	{
		public CloudRequestResult(T result, string error = null)
		{
			Result = result;
			Error = error;
		}

		public T Result { get; private set; }

		public string Error { get; private set; }
	}
}
