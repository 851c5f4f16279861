/*
 * Drives the UI automatically once the static Enable switch is set. On each poll it classifies the
 * screen into a GameState by probing UIMgr panels and scene objects. It then presses the button
 * that state calls for, or clicks an unlocked sector-map place. Every press goes through
 * PushButton, which waits prePushDelay, rechecks the button and allows one pending press at a
 * time. Coroutines raise boolean flags for fixed intervals, and Update and the handlers read those
 * flags to throttle polling and repeated actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialRunner : SingletonMonoBehaviour<TutorialRunner, CreateOnRequest>
{	
	public enum GameState
	{
		Normal,
		InAutoSignIn,
		InMap,
		InTutorialToolTip,
		InConflict,
		InRewardsPanel,
		InQuestNotification,
		InShipBattle,
		InMissionResponsePanel,
	}

	/// <summary>
	/// Static, so it holds across instances; it stays false until Enable(true) is called.
	/// </summary>
	static bool _enabled = false;
	public static void Enable(bool bEnable)
	{
		_enabled = bEnable;
	}

	bool bReadyToPushButton = false;
	bool bRunningButtonDelay = false;
	bool bRunningMapDelay = false;
	bool bRunningLongDelay = false;
	bool bRunningMiddleDelay = false;
	bool bPendingButtonPush = false;
	bool bWaitingForPoll = false;

	float prePushDelay = 2f;
	float pushDelay = 1.0f;
	float pushMiddleDelay = 4f;
	float pushLongDelay = 10f;
	float pollDelay = 0.5f;
	
	void Start()
	{
	}	

	void Update()
	{
		if (_enabled)
		{
			// Returning while the poll timer runs limits EvaluateState to about once per
			// pollDelay, 0.5 s.
			if (bWaitingForPoll)
				return;

			EvaluateState();
		}
	}
	
	protected void EvaluateState()
	{
		// The timer starts before any handler, so a poll that acts and one that finds nothing wait
		// the same time.
		StartCoroutine(WaitForPoll());
		
		// Handlers run in order, and the first to return true ends the poll.
		// PerformTutorialOperations returns false, so button handling comes first.
		if (PerformTutorialOperations())
			return;

		if(PerformButtonOperations())
			return;

		if(PerformMapOperations())
			return;;
   }
	
	protected bool PerformTutorialOperations()
	{
		return false;
	}
	
	protected bool PerformMapOperations()
	{
		if (bRunningMapDelay)
		 return false;

		if (InGameState(GameState.InMap) && SectorMapPanel.instance.mapLock != null)
		{	
			// Find all the map places we could go to
			MapPlaces[] map = (MapPlaces[]) FindObjectsOfType(typeof(MapPlaces));
		
			// Clicks the first unlocked place in FindObjectsOfType order. The map delay starts
			// before the click, so later polls skip map clicks for pushDelay.
			for (int i = 0; i < map.Length; ++i)
			{
				// If the map is not locked, click it!
				if (!SectorMapPanel.instance.mapLock.PoiLocked(map[i].place.symbol))
				{
					StartCoroutine(WaitForMapDelay());
					map[i].Click();
					return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Each call reruns the whole GetGameState probe, so PerformButtonOperations can repeat it up
	/// to seven times in one poll.
	/// </summary>
	protected bool InGameState(GameState state)
	{
		return (state == GetGameState());
	}

	/// <summary>
	/// The check order sets precedence when several panels are open: auto sign-in, quest
	/// notification, mission response, open map, ship battle, blocking tooltip, rewards, then
	/// conflict. Example: with the rewards and conflict panels both active, the state is
	/// InRewardsPanel.
	/// </summary>
	protected GameState GetGameState()
	{
		AutoSignInPanel autoSignIn = UIMgr.Instance.FindPanel<AutoSignInPanel>();
		if (autoSignIn != null && autoSignIn.Active)
		{
			return GameState.InAutoSignIn;
		}

		QuestNotifier questNotification = (QuestNotifier) FindObjectOfType(typeof(QuestNotifier));
		// The notifier must also pass CheckVisible here, unlike the check in
		// TriggerQuestNotificationActions.
		if (questNotification != null && questNotification.isActiveAndEnabled && CheckVisible(questNotification.gameObject))
		{
			return GameState.InQuestNotification;
		}

		MissionResponsePanel missionResponse = UIMgr.Instance.FindPanel<MissionResponsePanel>();
		if (missionResponse != null && missionResponse.Active)
		{
			return GameState.InMissionResponsePanel;
		}

		if (SectorMapPanel.instance != null && SectorMapPanel.instance.open)
		{
			return GameState.InMap;
		}

		ShipBattlePanel shipBattle = UIMgr.Instance.FindPanel<ShipBattlePanel>();
		if (shipBattle != null && shipBattle.Active)
		{
			return GameState.InShipBattle;
		}

		TutorialTooltipPanel tutorialTooltip = UIMgr.Instance.FindPanel<TutorialTooltipPanel>();
		// A tooltip that does not block the world does not count, so handling continues under it.
		if (tutorialTooltip != null && tutorialTooltip.Active && tutorialTooltip.BlockWorld)
		{
			return GameState.InTutorialToolTip;
		}

		RewardsPanel rewardsPanel = UIMgr.Instance.FindPanel<RewardsPanel>();
		if (rewardsPanel != null && rewardsPanel.Active)
		{
			return GameState.InRewardsPanel;
		}
				
		ConflictPanel conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
		if (conflictPanel != null && conflictPanel.Active)
		{
			return GameState.InConflict;
		}

		return GameState.Normal;
	}

	protected bool TriggerTutorialTooltipContinue()
	{
		TutorialTooltipPanel tutorialTooltip = UIMgr.Instance.FindPanel<TutorialTooltipPanel>();
		if (tutorialTooltip != null && tutorialTooltip.Active)
		{
			// Find the continue button in position
			TutorialID[] tut = tutorialTooltip.gameObject.GetComponentsInChildren<TutorialID>();
			
			// Takes the first child TutorialID whose id contains "continue" (case-sensitive) and
			// that carries a Button. Pressability is checked only when the delayed press fires.
			for (int i = 0; i < tut.Length; ++i)
			{
				if (tut[i].tutorial_id.Contains("continue"))
				{
					Button continue_btn = tut[i].GetComponent<Button>();
					if (continue_btn != null)
					{
						PushButton(continue_btn);	
						return true;
					}
				}
			}
		}
		
		return false;
	}

	protected bool TriggerAutoSignInActions()
	{
		AutoSignInPanel autoSignIn = UIMgr.Instance.FindPanel<AutoSignInPanel>();
		if (autoSignIn != null && autoSignIn.Active)
		{
			// Returns true even when Play is not pressable yet, which keeps EvaluateState from
			// falling through to map operations.
			if(IsButtonPressable(autoSignIn.playBtn))
			{
				PushButton(autoSignIn.playBtn);	
			}
			return true;
		}

		return false;
	}	

	protected bool TriggerMissionResponseActions()
	{
		MissionResponsePanel missionResponse = UIMgr.Instance.FindPanel<MissionResponsePanel>();
		if (missionResponse != null && missionResponse.Active)
		{
			Button button = missionResponse.GetComponentInChildren<Button>();

			if (button != null && IsButtonPressable(button))
			{
				PushButton(button);
			}
			return true;
		}

		return false;
	}	

	protected bool TriggerQuestNotificationActions()
	{
		if (bRunningMiddleDelay)
			return true;

		QuestNotifier questNotification = (QuestNotifier) FindObjectOfType(typeof(QuestNotifier));
		if (questNotification != null && questNotification.isActiveAndEnabled)
		{
			if(IsButtonPressable(questNotification.btn))
			{
				// Starting the middle delay before pushing keeps later polls from pressing the
				// notification again for pushMiddleDelay.
				StartCoroutine(WaitForMiddleDelay());
				PushButton(questNotification.btn);	
			}
			return true;
		}

		return false;
	}	

	protected bool TriggerRewardActions()
	{
		if (bRunningLongDelay)
			return true;

		RewardsPanel rewardsPanel = UIMgr.Instance.FindPanel<RewardsPanel>();
		if (rewardsPanel != null && rewardsPanel.Active)
		{				
			// The long delay starts even when neither button is pressable, and actionBtn is tried
			// before levelActionBtn.
			StartCoroutine(WaitForLongDelay());

			if (IsButtonPressable(rewardsPanel.actionBtn))
			{
				PushButton(rewardsPanel.actionBtn);
			}
			else if(IsButtonPressable(rewardsPanel.levelActionBtn))
			{
				PushButton(rewardsPanel.levelActionBtn);
			}
			return true;
		}

		return false;
	}

	protected bool TriggerConflictActions()
	{
		if (bRunningLongDelay)
			return true;

		ConflictPanel conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();

		if (conflictPanel != null && conflictPanel.Active)
		{
		
			
			// This press and one below can both be requested in one poll. PushButtonDelay raises
			// bPendingButtonPush before its first yield, so the second PushButton call returns
			// without pressing.
			if(CheckVisible(conflictPanel.challengeResult.group.gameObject))
			{				
				StartCoroutine(WaitForLongDelay());
				PushButton(conflictPanel.challengeResult.btn);
			}
			
			// Presses the first crew card until a crew is selected, then the first conflict
			// button; both arrays must be non-empty.
			if(conflictPanel.IsCrewSelected())
			{
				StartCoroutine(WaitForLongDelay());
				PushButton(conflictPanel.conflictButtons[0].button);
				return true;
			}
			else
			{
				StartCoroutine(WaitForLongDelay());
				PushButton(conflictPanel.crewCards[0].button);	
				return true;
			}
		}

		return false;
	}

	protected bool TriggerShipBattleActions()
	{
		// Only honours the middle delay and otherwise reports nothing done, so a ship battle gets
		// no presses.
		if (bRunningMiddleDelay)
			return true;

		return false;
	}

	protected bool PerformButtonOperations()
	{
		if (InGameState(GameState.InAutoSignIn))
		{
			return TriggerAutoSignInActions();
		}
		else if (InGameState(GameState.InQuestNotification))
		{
			return TriggerQuestNotificationActions();
		}
		else if (InGameState(GameState.InMissionResponsePanel))
			{
			return TriggerMissionResponseActions();
		}
		else if  (InGameState(GameState.InRewardsPanel))
		{
			return TriggerRewardActions();
		}
		else if (InGameState(GameState.InTutorialToolTip))
			return TriggerTutorialTooltipContinue();
		else if (InGameState(GameState.InShipBattle))
		{
			return TriggerShipBattleActions();
		}
		else if (InGameState(GameState.InConflict))
		{
			return TriggerConflictActions();
		}
		
		return false;
	}
	
	private bool TriggerMapButtonPress()
	{
		HUD hud = UIMgr.Instance.FindPanel<HUD>();
		
		if(hud != null) 
		{				
			if (hud.btnSectorMap != null && IsButtonPressable(hud.btnSectorMap))
			{
				PushButton(hud.btnSectorMap);	
			}
			return true;
		}	

		return false;
	}

	
	private bool TriggerOtherButtonPresses()
	{
		// Presses the first pressable button in FindObjectsOfType order. An unpressable button met
		// before it starts the button delay if none is running.
		Button[] buttons = (Button[]) FindObjectsOfType(typeof (Button));
		for (int i = 0; i < buttons.Length; ++i)
		{				
			Button button = buttons[i];
			if ( IsButtonPressable(button))
			{
				PushButton(button);
				return true;
			}
			else
			{
				if (!bRunningButtonDelay)
					StartCoroutine(WaitForButtonDelay());
			}
		}
		
		return false;
	}

	/// <summary>
	/// A button passes only if it is enabled, interactable and active in the hierarchy. It must
	/// also sit under no hiding CanvasGroup, be visible through any Renderer on it and not be
	/// excluded by name.
	/// </summary>
	private bool IsButtonPressable(Button button)
	{
		if (button == null)
			return false;

		if (CanPushAnyButton() && 
			button.enabled && button.interactable 
			&& button.isActiveAndEnabled 
			&& button.IsInteractable() 
			&& CheckVisible(button.gameObject)
		    )
		{
			if ( (button.GetComponent<Renderer>() == null || button.GetComponent<Renderer>().isVisible))				
			{
				if (ButtonIsNotExcluded(button))
					return true;
			}
		}
		
		return false;
	}
	
	private bool ButtonIsNotExcluded(Button button)
	{
		// These are case-sensitive substring tests, so "planet_btn" is excluded but "Planet_btn"
		// is not.
		if (button.name.Contains("planet") || 
		    button.name.Contains("overlay") ||
		    button.name.Contains("ship_battle_status_icon") 
		    )
			return false;
		
		return true;
	}

	private bool CanPushAnyButton()
	{
		if (bReadyToPushButton)
			return true;

		return true;
	}
	
	private IEnumerator WaitForPoll()
	{
		// Set before the first yield, so the flag is already raised when StartCoroutine returns.
		bWaitingForPoll = true;
		yield return new WaitForSeconds(pollDelay);
		bWaitingForPoll = false;
	}
	
	private IEnumerator WaitForButtonDelay()
	{
		bRunningButtonDelay = true;
		yield return new WaitForSeconds(pushDelay);
		bRunningButtonDelay = false;
		bReadyToPushButton = true;
	}
	
	private IEnumerator WaitForMapDelay()
	{
		bRunningMapDelay = true;
		yield return new WaitForSeconds(pushDelay);
		bRunningMapDelay = false;
	}

	private IEnumerator WaitForMiddleDelay()
	{
		bRunningMiddleDelay = true;
		yield return new WaitForSeconds(pushMiddleDelay);
		bRunningMiddleDelay = false;
	}

	private IEnumerator WaitForLongDelay()
	{
		bRunningLongDelay = true;
		yield return new WaitForSeconds(pushLongDelay);
		bRunningLongDelay = false;
	}

	private void PushButton(Button button)
	{
		if (bPendingButtonPush)
			return;

		StartCoroutine(PushButtonDelay(button));
	}
	
	/// <summary>
	/// bPendingButtonPush is raised before the yield, so presses requested during the wait are
	/// dropped. The button is rechecked after prePushDelay because the UI may have changed
	/// meanwhile.
	/// </summary>
	private IEnumerator PushButtonDelay(Button button)
	{
		bPendingButtonPush = true;
		yield return new WaitForSeconds(prePushDelay);

		if (IsButtonPressable(button))
		{
			Debug.Log("Pushing button " + button.name);
			bReadyToPushButton = false;
			button.onClick.Invoke();			 
		}
		
		bPendingButtonPush = false;
	}

	
	/// <summary>
	/// Returns true if BOTH the obect and all of its parents are turned on.
	/// </summary>		
	private static bool CheckVisible(GameObject obj)
	{		
		// Only CanvasGroup settings on the object and its ancestors are checked, not active state.
		// Alpha must be exactly 0 to count as hidden, so 0.01 passes.
		Transform curTrans = obj.transform;					
		
		while(curTrans!=null)
		{
			CanvasGroup cg = curTrans.gameObject.GetComponent<CanvasGroup>();
			
			if (cg != null)
			{
				if (cg.alpha == 0f || !cg.blocksRaycasts || !cg.interactable)
					return false;
			}
			
			curTrans = curTrans.parent;			
		}

		return true;
	}	
}
