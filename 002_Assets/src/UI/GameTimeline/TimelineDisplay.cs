/*
 * Builds a horizontally scrolling quest timeline for a mission and an optional extra mission, with
 * one tab per mastery level. Set stores the content and rebuilds. ResetQuests clears two parallel
 * rows and appends a quest node under questItemRoot and a connector under questLineRoot for each
 * entry, then sizes the container and tints it for the mastery. The difficulty toggles rebuild
 * from the same stored fields. ScrollToQuest finds a node, tweens the scroll content so that
 * node's centre meets the mask's centre, and then pulses the node.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TimelineDisplay : MonoBehaviour
{
	public struct Params
	{
		public Dispute dispute;
		public Mission mission;
		public Mission extraMission;
		public GameEvent.ExpeditionContent expedition;

		/// <summary>
		/// The mastery level whose tab and quests are shown first.
		/// </summary>
		public Quest.MasteryLevel mastery;
	}
	
	public TimelineQuestItem   questItemPrefab;
	public TimelineLineItem	   questLinePrefab;
	public TimelineLockItem	   questLockPrefab;
	public RectTransform       questItemContainer;
	public RectTransform       questItemRoot;
	public RectTransform       questLineRoot;
	public ScrollRect          scrollRect;
	public RectTransform       scrollMaskTransform;
	public Toggle              diffLowBtn;
	public TMPro.TextMeshProUGUI diffLowCountTxt;
	public Toggle              diffMedBtn;
	public TMPro.TextMeshProUGUI diffMedCountTxt;
	public Toggle              diffHighBtn;
	public TMPro.TextMeshProUGUI diffHighCountTxt;
	public Image               backgroundImg;
	public WebSprite           currentDiffImg;
	public Color               diffLowColor;
	public Color               diffMedColor;
	public Color               diffHighColor;

	/// <summary>
	/// These four fields are written only by Set, and every later rebuild reads them.
	/// </summary>
	private Dispute            _dispute;
	private Mission            _mission;
	private Mission            _extraMission;
	private GameEvent.ExpeditionContent _expedition;

	private void Start()
	{
		// Only the true callback rebuilds, so a callback reporting a toggle turning off does
		// nothing.
		diffLowBtn.onValueChanged.AddListener((selected) =>
		{
			if (selected) ResetQuests(Quest.MasteryLevel.Standard);
		});
		diffMedBtn.onValueChanged.AddListener((selected) =>
		{
			if (selected) ResetQuests(Quest.MasteryLevel.Elite);
		});
		diffHighBtn.onValueChanged.AddListener((selected) =>
		{
			if (selected) ResetQuests(Quest.MasteryLevel.Epic);
		});
	}

	public void Set(Params param)
	{
		_dispute       = param.dispute;
		_mission       = param.mission;
		_extraMission  = param.extraMission;
		_expedition    = param.expedition;

		ResetQuests(param.mastery);
		SetMasteryTab(param.mastery);
		// _mission is dereferenced without a check inside, so Set needs a non-null mission.
		CalculateMasteryNumbers();
	}

	/// <summary>
	/// A questId of 0 targets the first node in the current state. Otherwise it targets the node
	/// whose quest id matches.
	/// </summary>
	public void ScrollToQuest(int questId)
	{
		TimelineQuestItem targetItem = null;
		for (var i=0; i<questItemRoot.transform.childCount; i++)
		{
			// Resolution nodes also carry TimelineQuestItem but have no Quest, so the null check
			// skips them.
			var item = questItemRoot.transform.GetChild(i).GetComponentInChildren<TimelineQuestItem>();
			if (item != null && item.Quest != null && (questId == item.Quest.id ||
				(questId == 0 && item.State == TimelineQuestItem.QuestState.current)))
			{
				targetItem = item;
				break;
			}
		}

		if (targetItem != null)
		{
			var scrollTransform = scrollRect.transform as RectTransform;
			var targetTransform = targetItem.GetComponent<RectTransform>();

			// Both centres are expressed in the scroll rect's local space. The delta is how far
			// the content must move so that the target centre meets the mask centre. For example,
			// a target at x=800 and a mask centre at x=200 give delta.x=-600.
			var targetPoint     = GetWorldPointInWidget(scrollTransform, GetWidgetWorldPoint(targetTransform));
			var maskPoint       = GetWorldPointInWidget(scrollTransform, GetWidgetWorldPoint(scrollMaskTransform));
			var delta           = maskPoint - targetPoint;
			delta.z             = 0;
			if (!scrollRect.horizontal) delta.x = 0;
			if (!scrollRect.vertical) delta.y = 0;

			var adjustedPos = scrollRect.content.anchoredPosition3D + delta;
			if (scrollRect.horizontal)
			{
				// The content x may range from maskWidth-contentWidth up to 0. For a 1000 mask and
				// 3000 content, -2500 clamps to -2000. Content narrower than the mask is pinned at
				// 0.
				var posXMin = Mathf.Min(0, scrollMaskTransform.rect.size.x - scrollRect.content.rect.size.x);
					adjustedPos.x = Mathf.Clamp(adjustedPos.x, posXMin, 0);
			}

			// The unclamped delta decides this. An item already centred is pulsed at once without
			// a tween.
			if (delta.x == 0f && delta.y == 0f)
			{
				targetItem.DoPulse();
			}
			else
			{
				DOTween.To(() => scrollRect.content.anchoredPosition3D, (x) => scrollRect.content.anchoredPosition3D = x, adjustedPos, 1.0f)
					.OnComplete(() => targetItem.DoPulse()); 
			}
		}
	}

	/// <summary>
	/// Select moves the EventSystem selection to the tab and does not set isOn, so the toggle
	/// listeners do not fire. The rebuild below is therefore done directly.
	/// </summary>
	public void SetMasteryTab(Quest.MasteryLevel masteryLevel)
	{
		switch (masteryLevel)
		{
			case Quest.MasteryLevel.Standard:
				diffLowBtn.Select();
				break;
			case Quest.MasteryLevel.Elite:
				diffMedBtn.Select();
				break;
			case Quest.MasteryLevel.Epic:
				diffHighBtn.Select();
				break;
		}

		if (_mission != null)
		{
			ResetQuests(masteryLevel);
		}
	}

	/// <summary>
	/// Returns the world position of the rect's centre. For a pivot of (0,1) and a size of 200x100,
	/// the offset is (100,-50) from the pivot position in parent space.
	/// </summary>
	private Vector3 GetWidgetWorldPoint(RectTransform target)
	{
		//pivot position + item size has to be included
		var pivotOffset = new Vector3(
			(0.5f - target.pivot.x) * target.rect.size.x,
			(0.5f - target.pivot.y) * target.rect.size.y,
			0f);
		var localPosition = target.localPosition + pivotOffset;
		return target.parent.TransformPoint(localPosition);
	}

	private Vector3 GetWorldPointInWidget(RectTransform target, Vector3 worldPoint)
	{
		return target.InverseTransformPoint(worldPoint);
	}

	private void CalculateMasteryNumbers()
	{
		CalculateMasteryNumbers(Quest.MasteryLevel.Standard, diffLowCountTxt);
		CalculateMasteryNumbers(Quest.MasteryLevel.Elite, diffMedCountTxt);
		CalculateMasteryNumbers(Quest.MasteryLevel.Epic, diffHighCountTxt);
	}

	/// <summary>
	/// The same counters pass through both missions' calls, so the extra mission's call receives
	/// the values left by the main mission's call.
	/// </summary>
	private void CalculateMasteryNumbers(Quest.MasteryLevel mastery, TMPro.TextMeshProUGUI text)
	{
		int maxStars = 0;
		int stars    = 0;
		
		_mission.GetStarsForMastery(mastery, ref stars, ref maxStars);
		if (_extraMission != null)
			_extraMission.GetStarsForMastery(mastery, ref stars, ref maxStars);

		text.text = string.Format("{0}/{1}", stars, maxStars);
	}

	/// <summary>
	/// Both rows are emptied together because nodes and lines are always added in pairs.
	/// </summary>
	public void Clear()
	{
		questItemRoot.ClearChildren();
		questLineRoot.ClearChildren();
	}

	/// <summary>
	/// currentQuestFound is shared across both missions, so at most one node in the whole timeline
	/// becomes current. index counts quest and lock nodes but not faction nodes.
	/// </summary>
	private void ResetQuests(Quest.MasteryLevel mastery)
	{
		Clear();

		int index                   = 0;
		bool currentQuestFound      = false;
		TimelineQuestItem currentItem = null;

		// currentItem ends up as the last node added. The extra mission's call below replaces it,
		// with null if that mission adds nothing.
		currentItem = AddQuests(_mission, mastery, ref currentQuestFound, ref index);

		if (_extraMission != null)
		{
			Dispute.History history   = null;
			if (_dispute != null)
			{
				// The faction recorded in this episode's dispute history gives the divider node
				// its icon.
				history               = Account.Instance.character.FindDisputeHistoryByEpisode(_dispute.episode);
			}
			Faction         faction   = null;
			if (history != null)
				faction               = Account.Instance.character.FindFactionById(history.faction_id);

			// This divider between the two missions shows a completed line when a faction is known
			// and a locked line otherwise.
			AddFactionItem(false, faction);
			currentItem = AddQuests(_extraMission, mastery, ref currentQuestFound, ref index);
			
		}
		else if (_dispute != null)
		{
			// do an extra section for the final screen
			AddFactionItem(_dispute.CanResolve());
		}
		else if (_expedition != null)
		{
			AddExpeditionPreview(ref index);
		}

		// One slot is the wider of node width plus spacing and line width plus spacing. For
		// example, 150+20 against 120+10 gives 170, and index 6 gives a container width of
		// 170*7.5=1275.
		float itemSize    = Mathf.Max(questItemPrefab.GetComponent<LayoutElement>().preferredWidth + questItemRoot.GetComponent<HorizontalLayoutGroup>().spacing, questLinePrefab.GetComponent<LayoutElement>().preferredWidth + questLineRoot.GetComponent<HorizontalLayoutGroup>().spacing);
		questItemContainer.sizeDelta = new Vector2(itemSize * (index + 1.5f),questItemContainer.sizeDelta.y);

		// With no current node, the first incomplete mission is found, checking the extra mission
		// first. If it has a current quest, the last node built gets resume styling.
		if (!currentQuestFound)
		{
			Mission currentMission = null;
			if (_extraMission != null && _extraMission.state != Mission.State.Completed)
			{
				currentMission = _extraMission;
			}
			else if (_mission != null && _mission.state != Mission.State.Completed)
			{
				currentMission = _mission;
			}

			if (currentMission != null && currentMission.current_quest != null && currentItem != null)
			{
				currentItem.SetResumeMission();
			}
		}

		// The vote badge goes on the last node built, and only when the main mission has a current
		// quest.
		if (_expedition != null && _expedition.hasVote)
		{
			if (_mission != null && _mission.current_quest != null && currentItem != null)
			{
				currentItem.ShowVote();
			}
		}

		// Mastery values outside these three keep the previous tint and icon.
		switch (mastery)
		{
			case Quest.MasteryLevel.Standard:
				backgroundImg.color = diffLowColor;
				currentDiffImg.ImageCom.color = diffLowColor;
				currentDiffImg.ImageRef = new ImageRef("mastery_lowest_icon", "atlas_stt_icons_info");
				break;
			case Quest.MasteryLevel.Elite:
				backgroundImg.color = diffMedColor;
				currentDiffImg.ImageCom.color = diffMedColor;
				currentDiffImg.ImageRef = new ImageRef("mastery_medium_icon", "atlas_stt_icons_info");
				break;
			case Quest.MasteryLevel.Epic:
				backgroundImg.color = diffHighColor;
				currentDiffImg.ImageCom.color = diffHighColor;
				currentDiffImg.ImageRef = new ImageRef("mastery_highest_icon", "atlas_stt_icons_info");
				break;
		}
	}

	/// <summary>
	/// Adds a node in resolution mode with its line. The line is current when the node is ready and
	/// has no faction, completed when a faction is set, and locked otherwise.
	/// </summary>
	private void AddFactionItem(bool isResolutionReady, Faction faction = null)
	{
		var factionItem = Instantiate(questItemPrefab);
		factionItem.transform.SetParent(questItemRoot, false);
		factionItem.SetResolution(isResolutionReady, faction);

		var factionLine = Instantiate(questLinePrefab);
		factionLine.transform.SetParent(questLineRoot, false);
		if (isResolutionReady && faction == null)
			factionLine.SetState(TimelineLineItem.TimelineLineState.CURRENT);
		else if (faction != null)
			factionLine.SetState(TimelineLineItem.TimelineLineState.COMPLETED);
		else
			factionLine.SetState(TimelineLineItem.TimelineLineState.LOCKED);
	}

	/// <summary>
	/// Appends one locked placeholder and one locked line for each quest of each future phase,
	/// counting each in index. For example, phases with 3 and 2 quests add 5 placeholders, and a
	/// phase with a vote shows it only on its last one.
	/// </summary>
	private void AddExpeditionPreview(ref int index)
	{
		var futurePhases = _expedition.futurePhases;
		if (futurePhases == null)
			return;
			
		for (int i = 0; i < futurePhases.Length; i++)
		{
			var phase = futurePhases[i];

			// phase.phase is shown plus one, so phase 0 is labelled 1.
			string text = LanguageManager.Get("EventPhaseNumSingle", phase.phase + 1);

			for (int j = 0; j < phase.questCount; j++)
			{
				bool lastInPhase = j >= phase.questCount - 1;
				bool hasVote     = phase.hasVote;
				
				var lockItem = Instantiate(questLockPrefab);
				lockItem.transform.SetParent(questItemRoot, false);
				lockItem.Set(text, lastInPhase, hasVote);

				var futureLine = Instantiate(questLinePrefab);
				futureLine.transform.SetParent(questLineRoot, false);
				futureLine.SetState(TimelineLineItem.TimelineLineState.LOCKED);
				
				index++;
			}

		}
	}

	/// <summary>
	/// Returns the last node added, or null when there are no quests or none is replayable.
	/// </summary>
	private TimelineQuestItem AddQuests(Mission mission, Quest.MasteryLevel mastery, ref bool currentQuestFound, ref int index)
	{
		TimelineQuestItem currentItem = null;
		if (mission.quests == null)
			return null;

		for (var j=0; j<mission.quests.Count; j++)
		{
			var q = mission.quests[j];
			if (!q.isReplayableType())
				continue;

			// A quest locked at this mastery is locked. Otherwise the first locked quest becomes
			// current and later locked quests stay locked. Unlocked quests are complete.
			var state      = TimelineQuestItem.QuestState.complete;
			var newState   = TimelineLineItem.TimelineLineState.COMPLETED;
			// The mastery's integer value is used as the index into masteryLevels.
			if (q.masteryLevels[(int)mastery].locked)
			{
				state     = TimelineQuestItem.QuestState.locked;
				newState  = TimelineLineItem.TimelineLineState.LOCKED;
			}
			else if (q.locked)
			{
				if (currentQuestFound)
				{
					state   = TimelineQuestItem.QuestState.locked;
					newState = TimelineLineItem.TimelineLineState.LOCKED;

				}
				else
				{
					state   = TimelineQuestItem.QuestState.current;
					newState = TimelineLineItem.TimelineLineState.CURRENT;
					currentQuestFound = true;
				}
			}


			// index is shared across missions, so only the very first node of the whole timeline
			// has its line hidden.
			if (index == 0)
				newState = TimelineLineItem.TimelineLineState.HIDDEN;
			

			var timelineQuestItem = Instantiate(questItemPrefab);
			timelineQuestItem.transform.SetParent(questItemRoot, false);
			timelineQuestItem.Set(q, mastery, state);
			index++;

			var nextLine = Instantiate(questLinePrefab);
			nextLine.transform.SetParent(questLineRoot, false);
			nextLine.SetState(newState);

			// The current node of a dispute that has not started gets the dispute id, and clicking
			// it starts the dispute.
			if (state == TimelineQuestItem.QuestState.current && _dispute != null && !_dispute.IsStarted())
				timelineQuestItem.SetStartDispute(_dispute.id);

			currentItem = timelineQuestItem;
		}

		return currentItem;
	}
}
