/*
 * Starts up the game from a singleton MonoBehaviour. Start picks the config from the "server"
 * deeplink parameter, then hooks up account, crash reporting, AppsFlyer, CloudOnce and Facebook,
 * and sets the global volume. It also loads sector scenes from asset bundles, with an optional
 * progress bar. It tracks pause and resume to choose between a plain resume and a full restart
 * after a configured idle period. ForceRestart tears down the subsystems and reloads through an
 * "Empty" scene and then a "Login" scene. AppsFlyer attribution data is stored and sent to the
 * server once the account has loaded.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelveVia;
using DG.Tweening;
using TalreRia;
using Facebook.Unity;
using Core.Service;
using Core.Coroutines;
using Trollpants.CloudOnce;
using AccessToken = TalreRia.AccessToken;

public class GameInit : SingletonMonoBehaviour<GameInit, DontCreateOnRequest>
{
	public AppsFlyerTrackerCallbacks appsFlyerTracker;

	private string attributionData;

	public TMPro.TextMeshProUGUI environmentText;

	public CanvasGroup environmentCanvas;

	public override void Awake()
    {
        base.Awake();
        // Creates helper singletons in Awake so they exist before any Start runs.
        SingletonMonoBehaviour<TutorialRunner, CreateOnRequest>.EnsureExists();
        SingletonMonoBehaviour<AndroidBackButton, CreateOnRequest>.EnsureExists();
    }

	private void Start() 
	{
		UnityDeeplinks.EnsureInitialUrl();

		// Must run first, because the crash reporting ID, the AppsFlyer setup and the volume below
		// all read Config.
		InitializeConfig();

		Account.Instance.OnLoaded += Swrve.Initialize;
		Account.Instance.character.LevelChanged += OnLevelChanged;

		isFullGame = true;

        // Initialize expected object types in Netmessaging.
        NetMsg.InitObjectTypesIfRequired();

        // Make Service Resolvers available. 
        ServiceManager.DisableEditorResolvers();

        // Add CoroutineService to services.
        ServiceManager.Provide<CoroutineService>(MonoBehaviourServiceContainer<CoroutineService>.CreateComponent(gameObject), true);

		UnityEngine.CrashLog.CrashReporting.Init(Config.GetString("unity_performance_id"), BuildVersion.Revision, string.Empty);

		// The tracker reference is optional. Subscribing before AppsFlyerDelegate.Initialize
		// requests conversion data means the handler is already in place when that data arrives.
		if (appsFlyerTracker != null) 
		{
			appsFlyerTracker.OnReceivedConversionData += OnReceivedAttribution;
		}

		AppsFlyerDelegate.Initialize();

		// Both handlers are attached before Initialize(true), so the completion events are not
		// missed.
		Cloud.Provider.OnInitializeComplete += CloudOnceDelegate.onCloudOnceInitializeComplete;
		Cloud.Provider.OnCloudLoadComplete += onCloudLoadComplete;
		Cloud.Provider.Initialize(true);

		// FB.Init is called only when Facebook is not yet initialized; otherwise the completion
		// handler runs directly.
		if (FB.IsInitialized)
		{
			Debug.Log("FB.Init already done!");
			OnFacebookInitComplete();
		}
		else
		{
			FB.Init(new InitDelegate(OnFacebookInitComplete));
		}

		AudioListener.volume = Config.GetFloat("volume");
        TrilleonAutomation.AutomationMaster.Initialize();

        // Remove any outstanding notifications in case there was somehow an error before that removed it.
        Notification.ClearDeliveredLocalNotifications();
	}

	public void onCloudLoadComplete(bool b)
	{
		CloudOnceDelegate.onCloudLoadComplete(b);
	}

	/// <summary>
	/// An empty "server" parameter uses the default config. Each known name sets the access token's
	/// server target and loads the matching defaults file. Any other value calls neither.
	/// </summary>
	private void InitializeConfig()
	{
		string server = UnityDeeplinks.GetParameter("server");
		if (string.IsNullOrEmpty(server))
		{
			Config.Init();
		}
		else
		{
			if (server == "staging")
			{
				AccessToken.SetServerTarget(server);
				Config.Init("config-defaults-staging");
			}
			else if (server == "live")
			{
				AccessToken.SetServerTarget(server);
				Config.Init("config-defaults-production");
			}
			else if (server == "daily")
			{
				AccessToken.SetServerTarget(server);
				Config.Init("config-defaults-daily");
			}
			else if (server == "ci")
			{
				AccessToken.SetServerTarget(server);
				Config.Init("config-defaults-ci");
			}
			else if (server == "hotfix")
			{
				AccessToken.SetServerTarget(server);
				Config.Init("config-defaults-hotfix");
			}
			else if (server == "liveclone")
			{
				AccessToken.SetServerTarget(server);
				Config.Init("config-defaults-liveclone");
			}
			else if (server == "ecs")
			{
				AccessToken.SetServerTarget(server);
				Config.Init("config-defaults-ecs");
			}
		}

		// true if the profile key exists else false
		if (UnityDeeplinks.GetParameter("profile") != string.Empty)
		{
			Utility.LoadProfile.isOn = true;
		}
	}

	public void LoadServerScript(string scriptName)
	{
		Wenzil.Console.ConsoleCommandsDatabase.ExecuteCommand("script", new string[] {scriptName});
	}

	public void OnFacebookInitComplete()
	{
	}
	
	private string lastSpaceBundle;
	
	private int fileCount;
	private int curFile;

	private DateTime timeAppWasPaused;

	public DateTime timeAppWasResumed;

	private bool pauseReceived = false;

	public static bool isFullGame
	{
		get;
		private set;
	}

	/// <summary>
	/// Checked in priority order: an entered ConflictPanel wins over an open sector map, which wins
	/// over an existing SpaceWorld; anything else is Other.
	/// </summary>
	public ViewMode currentViewMode
	{
		get
		{
			ConflictPanel nowPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
			if (nowPanel != null && nowPanel.Entered)
			{
				return ViewMode.Conflict;
			}

			if (SectorMapPanel.instance != null)
			{
				var sectorMapOpen = SectorMapPanel.instance && SectorMapPanel.instance.open;
				if (sectorMapOpen)
				{
					return ViewMode.SectorMap;
				}
			}
			
			return SpaceWorld.exists ? ViewMode.Space : ViewMode.Other;
		}
	}

	// this function basically loads the level, cleaning up the last sector first, downloading the asset bundles and so on.
	// it's split like this so we can potentially pre-emptively load the next sector while the user is doing something else.
	public IEnumerator LoadScene(Location loc, bool showLoadingBar)
	{
		// An unknown system ends the coroutine before the current world is torn down.
		var system = Account.Instance.character.navMap.FindSystem(loc.system);
		if (system == null)
		{
			Debug.LogError("Could not find system " + loc.system + " in NavMap");
			yield break;
		}
		
		// The old world and its bundle are released, with a garbage collection and one frame's
		// wait, before the next bundle is loaded.
		if (SpaceWorld.exists)
		{
			UnityEngine.Object.DestroyImmediate(SpaceWorld.instance.gameObject);
			AssetBundleManager.instance.UnloadAssetBundle(lastSpaceBundle);
			GC.Collect();
			Resources.UnloadUnusedAssets();
			yield return null;
		}

		// Remembered so the next LoadScene call can unload this bundle.
		lastSpaceBundle = loc.FindMapFile();

		if (showLoadingBar)
		{
			fileCount = AssetBundleManager.instance.FileCount(lastSpaceBundle);
			curFile = 0;

			LoadingBarPanel.StartTask("loadWorld", "loadParked");
			// The progress handler is subscribed only while this load runs and is removed after
			// it.
			AssetBundleManager.instance.OnDownloadFinished += UpdateProgress;
		}
		
		AssetBundleLoadOperation op = AssetBundleManager.instance.LoadLevelAsync(lastSpaceBundle, "scene", true);

		// Polls the load operation once per frame.
		while (!op.IsDone())
		{
			yield return null;
		}

		if (showLoadingBar)
		{
			AssetBundleManager.instance.OnDownloadFinished -= UpdateProgress;
			LoadingBarPanel.EndTask("loadWorld");
		}
		yield return null;
	}

	/// <summary>
	/// Called once per finished download. Progress is curFile/fileCount clamped to 0–1: the third
	/// of four files gives 0.75. With fileCount 0 the division is infinite and clamps to 1. The
	/// development env shows the raw first argument instead of localized text.
	/// </summary>
	private void UpdateProgress(string arg0, string arg1)
	{
		++curFile;
		
		string displayText = Config.GetString("env") == "development" ? arg0 :  LanguageManager.Get("loadDownloadingFiles");
		LoadingBarPanel.SetTaskProgress("loadWorld", Mathf.Clamp01(curFile / (float)fileCount));
		LoadingBarPanel.SetTaskDisplay("loadWorld", displayText, false);
	}

	private void OnApplicationPause(bool pauseStatus) {
		HandlePauseChange(pauseStatus);
	}

	public void HandlePauseChange(bool pauseStatus)
	{
		if (pauseStatus)
		{ 
			// pausing
			new CustomEvent(instance, "ui:game_paused").Send();
			pauseReceived = true;
			timeAppWasPaused = DateTime.Now;
		} else {
			// A resume with no pause before it is ignored.
			if (pauseReceived)
			{
				pauseReceived = false;
				new CustomEvent(instance, "ui:game_resumed").Send();

				// A restart requested through RestartOnResume takes precedence over the idle
				// check.
				if (bRestartOnResume)
				{
					bRestartOnResume = false;
					ForceRestart();
				}
				else
				{
					TimeSpan diff = DateTime.Now - timeAppWasPaused;
					timeAppWasResumed = DateTime.Now;
					int restartIfBackgroundedForSeconds = Account.Instance.environment.background_idle_period;

					// A background_idle_period of 0 turns off idle restarts. With 300, a pause of
					// 301 seconds forces a restart and a pause of 300 seconds resumes.
					if (restartIfBackgroundedForSeconds == 0)
					{
						OnResume();
					}
					else
					{
						if (diff.TotalSeconds > restartIfBackgroundedForSeconds)
						{
							ForceRestart();
						}
						else
						{
							OnResume();
						}
					}
				}
				
			} else {
				return;
			}
		}
	}

	protected void OnResume()
	{
		// Refreshes event messages only when the token, the server config and the account have all
		// loaded; GatherQuestPanel is closed when the refresh responds.
		if (AccessToken.IsTokenLoaded && ConfigFromServer.Loaded && Account.Loaded)
		{
            EventMessages.RefreshAll(response => 
            {
                UIMgr.Instance.ClosePanel<GatherQuestPanel>();
                return;
            });
		}

		Notification.ClearDeliveredLocalNotifications();
	}

	private bool bRestartOnResume = false;
	/// <summary>
	/// Delays the restart until the next resume after a pause, instead of restarting now.
	/// </summary>
	public static void RestartOnResume()
	{
		instance.bRestartOnResume = true;
	}

	// They should really have called this "HardReset"
	public static void ForceRestart(bool ignoreLoadingState = false)
	{
		// Unless ignoreLoadingState is set, the call returns silently while asset bundles are not
		// ready or are still loading.
		if (!ignoreLoadingState)
		{
			if (!AssetBundleManager.instance.isReady || AssetBundleManager.instance.isLoading)
			{
				return;
			}
		}
		
		new CustomEvent(instance, "ui:force_restart").Send();
		
		var animations = FindObjectsOfType(typeof(Animation)) as Animation[];
		for (int i = 0; i < animations.Length; ++i)
		{
			animations[i].Stop();
		}
		
		var audios = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		for (int i = 0; i < audios.Length; ++i)
		{
			audios[i].Stop();
		}

        // The screen is covered at once, before cameras are destroyed and subsystems are reset.
        SceneFader.FadeOut(0, Color.black, Ease.InOutCubic);

		Camera[] cams = Camera.allCameras;
		for (int i = 0; i < cams.Length; ++i)
		{
			Destroy(cams[i]);
		}

		NetMsg.Reset();
		Account.Reset();
		Account.FullReset();
        ConfigFromServer.Reset();
		Notification.instance.Reset();

		GameDataUpdates.Reset();
		CrewNotificationManager.Reset();
		TutorialManager.instance.DestroySelf();

        AsyncPanelLoader.EnsureDestroyed();

        if (SectorMapPanel.instance != null)
        {
            DestroyImmediate(SectorMapPanel.instance, true);
            SectorMapPanel.instance = null;
        }

		RenderingStack.Reset();
		ObjectPool.Reset();
		TalreRia.Payments.PaymentDelegate.Reset();
		CallToActionManager.Reset();
		UIButtonSound.Reset();

		PlatformUser.Reset();
        PlatformService.Reset();
		JalvoLio.Ads.AdContext.Reset();
        ServiceManager.OnTeardown();

        // Moving to the empty scene first drops the current scene's objects before the bundles are
        // unloaded in LoadSceneForRestart.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Empty", UnityEngine.SceneManagement.LoadSceneMode.Single);

		// Runs on the singleton instance because this method is static.
		instance.StartCoroutine(LoadSceneForRestart());
	}

	private static IEnumerator LoadSceneForRestart()
	{
		// SceneManager.LoadScene completes on a later frame, so the two waits let the empty scene
		// load before the loading bar is removed and all bundles are unloaded.
		yield return null;
		yield return null;

		GameObject loadingBar = GameObject.Find("CanvasLoadingbar");
		if (loadingBar != null)
		{
			Destroy(loadingBar);
		}

		AssetBundleManager.instance.UnloadAllBundles();
		
		GC.Collect();
		// Waits for the unused-asset unload to finish before loading Login and fading in over 0.2
		// seconds.
		yield return Resources.UnloadUnusedAssets();

        UnityEngine.SceneManagement.SceneManager.LoadScene("Login", UnityEngine.SceneManagement.LoadSceneMode.Single);
        SceneFader.FadeIn(0.2f, Color.black, Ease.InOutCubic);
	}

	public void OnReceivedAttribution(string attributionData)
	{
		this.attributionData = attributionData;
		// If the account is not loaded yet, sending is put off until its OnLoaded event fires.
		if (Account.Loaded)
		{
			OnAccountLoaded();
		}
		else
		{
			Account.Instance.OnLoaded += OnAccountLoaded;
		}
	}

	public void OnAccountLoaded()
	{
		// Unsubscribes so each subscription sends the attribution data only once.
		Account.Instance.OnLoaded -= OnAccountLoaded;
		NetMsg.Send("player/record_attribution_data", true, null, null, new string[] {"data", attributionData});
	}

	public void OnLevelChanged()
	{
		AppsFlyerDelegate.TrackLevelAchieved(Account.Instance.character.level);
	}

	public enum ViewMode
	{
		Space,
		Conflict,
		SectorMap,
		Other
	}

	public void DisplayEnvironmentInfo(string text)
	{
		if (environmentCanvas != null)
		{
			// Shows the canvas by setting its alpha to 1; environmentText is assumed to be
			// assigned whenever environmentCanvas is.
			environmentCanvas.alpha = 1;
			environmentText.text = text;
		}
	}
}
