/*
 * Models quests read from serialized data: a factory picks the subclass from the "quest_type"
 * string, Serialize fills the shared fields and each subclass appends its own, and a status change
 * raises a character-level quest event. Starting runs through Resume, which sends the start
 * request and then waits for the server, the intro, both or neither before firing a tutorial
 * "QuestStarted" event and opening the subtype's panel. The TravelAndResume variants first check
 * the character's location and transit state. Nested classes carry narrative screens and
 * responses, ship battle mastery data and mastery progress.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;
using static NetMsg;
using Conflict;
using TelveVia;
using Pvp;

public class Quest : RootObject, ISerializable
{
	public QuestType type;

	public int  id;
	public string symbol;
	public string name;
	public string action;
	public string placeSymbol;
	public Status status;
	public ImageRef notifier_icon;
	public Intro intro;
	public string current_quest_path;

	[NonSerialized]
	public Mission mission; // cached back reference to the mission 

	/// <summary>
	/// ConflictQuest, Conflict and MissionQuest all share value 0, so they compare equal and parse
	/// to the same case.
	/// </summary>
	public enum QuestType
	{
		ConflictQuest,
		Conflict = ConflictQuest,
		MissionQuest = ConflictQuest,
		NarrativeQuest,
		ShipBattleQuest,
		AnimationQuest,
		Invalid = 999
	}

	/// <summary>
	/// Unstarted and NotStarted are the same value.
	/// </summary>
	public enum Status
	{
		Unstarted,
		NotStarted = Unstarted,
		Started,
		Completed
	}

	public static class State
	{
		public const Status Started = Status.Started;
		public const Status Completed = Status.Completed;
	}

	/// <summary>
	/// Enum.Parse throws on an unknown name and also accepts numeric strings such as "1", and a
	/// missing "quest_type" key throws; Invalid or any value without a case returns null, and
	/// GatherQuest has no case here.
	/// </summary>
	public static Quest QuestFactory(IDictionary<string, object> dict)
	{
		Quest quest = null;

		// check the id to create a proper quest
		QuestType type = (QuestType)Enum.Parse(typeof(QuestType), dict["quest_type"] as string);

		switch (type) {
		case QuestType.ConflictQuest:
			quest = new ConflictQuest();
			break;
		case QuestType.NarrativeQuest:
			quest = new NarrativeQuest();
			break;
		case QuestType.ShipBattleQuest:
			quest = new ShipBattleQuest();
			break;
		case QuestType.AnimationQuest:
			quest = new AnimationQuest();
			break;
		}

		return quest;
	}
	
	public virtual void Serialize(IStreamSerializer s)
	{
		s.SerializeEnum("quest_type", ref type);
		
		s.Serialize("id", ref id);
		s.Serialize("symbol", ref symbol);
		s.Serialize("name", ref name);
		s.Serialize("action", ref action);
		s.Serialize("place", ref placeSymbol);
		// The status is captured before it is read, so the quest-changed event fires only when
		// this pass actually changed it.
		var oldStatus = status;
		s.SerializeEnum("status", ref status);
		s.Serialize<ImageRef>("notifier_icon", ref notifier_icon);
		s.Serialize<Intro>("intro", ref intro);
		s.Serialize("current_quest_path", ref current_quest_path);
		if (oldStatus != status)
			Character.DispatchQuestChangedEvent();
		// Subclass overrides call AfterLoad again after reading their own fields, so it runs twice
		// for them.
		this.AfterLoad();
	}

	/// <summary>
	/// Fires the tutorial "QuestCompleted" event, then marks the quest Completed, which makes
	/// CanOpenUI and CanRedeemAt return false from then on.
	/// </summary>
	public override void AfterDelete()
	{
		base.AfterDelete();

		var eventData = new Dictionary<string, string> {
			{ "event", "QuestCompleted" },
			{ "symbol", symbol },
		};
		if (mission != null) // guard against quest not having mission
			eventData["mission"] = mission.symbol;
		TutorialStateMachineManager.Instance.FireEvent(eventData);
		status = Status.Completed;
	}

	/// <summary>
	/// A null place means the quest has no location requirement.
	/// </summary>
	public virtual bool AllowOpenAnywhere()
	{
		return placeSymbol == null;
	}

	// allow other scripts to disable auto open for a particular quest
	private static List<string> autoOpenDisabledList = new List<string>();
	public static void DisableAutoOpen(string questId)
	{
		autoOpenDisabledList.Add(questId);
	}

	/// <summary>
	/// An unstarted quest takes one of three paths: narrative quests send the start request and
	/// open at once without waiting; quests with an intro wait for both the server reply and the
	/// intro to finish; the rest wait only for server success. A started quest skips the request
	/// and goes straight through ShowIntro.
	/// </summary>
	public void Resume(System.Action<bool> onComplete)
	{
		if (status == Status.Unstarted) {
			if (this.CanOpenBeforeStartResponse()) { // narrative
				MissionMessages.StartQuest(symbol, id.ToString(), null, ErrorPanel.DoStandardError);
				OnResumeComplete(onComplete);
			} else if (intro != null) {
				// The continuation runs only after both OnStartSuccess and OnClientReady have been
				// called, in either order.
				PendingQuestStart start = new PendingQuestStart(() => OnResumeComplete(onComplete));
				MissionMessages.StartQuest(symbol, id.ToString(), start.OnStartSuccess, start.OnStartError);
				ShowIntro(start.OnClientReady);
			} else { // no intro, wait for server to tell us before starting
				MissionMessages.StartQuest(symbol, id.ToString(), (Response response) => OnResumeComplete(onComplete), ErrorPanel.DoStandardError);
			}
		} else {
			ShowIntro(() => OnResumeComplete(onComplete));
		}
	}

	/// <summary>
	/// NarrativeQuest overrides this to true.
	/// </summary>
	protected virtual bool CanOpenBeforeStartResponse()
	{
		return false;
	}

	public bool isReplayableType()
	{
		// ConflictQuest also matches its aliases Conflict and MissionQuest.
		return type == QuestType.ConflictQuest || type == QuestType.ShipBattleQuest;
	}

	/// <summary>
	/// The tutorial event fires before OpenUI, and OpenUI's result, false for a completed or
	/// auto-open-disabled quest, is what the callback receives.
	/// </summary>
	private void OnResumeComplete(System.Action<bool> onComplete)
	{
		var eventData = new Dictionary<string, string> {
			{ "event", "QuestStarted" },
			{ "symbol", symbol },
		};
		if (mission != null) // guard against quest not having mission
			eventData["mission"] = mission.symbol;
		TutorialStateMachineManager.Instance.FireEvent(eventData);
		bool result = OpenUI();
		if (onComplete != null)
			onComplete(result);
	}

	public void TravelAndResumeNoConfirm(System.Action<bool> callback)
	{
		// Otherwise the quest and its callback are parked on the HUD and a navigation request is
		// sent; the callback is not invoked here.
		if (AllowOpenAnywhere() || Account.Instance.character.location.place == placeSymbol)
			Resume(callback);
		else {
			HUD.SetQuestPendingTravel(this, callback);
			MissionMessages.NavigateToPlace(placeSymbol, null, ErrorPanel.DoStandardError);
		}
	}

	public void TravelAndResumeNoConfirm()
	{
		TravelAndResumeNoConfirm(null);
	}

	/// <summary>
	/// At the right place but in warp or subspace travel, a popup is shown and confirming it
	/// reports false. At another place a travel confirmation is shown; accepting parks the quest on
	/// the HUD, declining reports false.
	/// </summary>
	public void TravelAndResume(System.Action<bool> callback)
	{
		// The null check in AllowOpenAnywhere short-circuits, so CompareTo never receives a null
		// placeSymbol.
		if (AllowOpenAnywhere() || Account.Instance.character.location.place.CompareTo(placeSymbol) == 0) {
			if (SpaceShip.instance.inWarp || SpaceShip.instance.inSubspaceTravel) {
				var builder = ConfirmationPopupPanel.Build()
					.Title("In transit")
					.Message("Cannot begin a quest while traveling.")
					.UseBigConfirm(true);
				if (callback != null)
					builder.OnConfirm(() => callback(false));
				builder.Show();
			} else {
				Resume(success => {
					if (callback != null)
						callback(success);
				});
				
			}
			
		} else {
			NavMap.Place place = FindPlace();
			TravelConfirmationPopup.Build()
				.Destination(place)
				.OnComplete(accepted => {
					if (accepted) {
						HUD.SetQuestPendingTravel(this, callback);
					} else {
						if (callback != null)
							callback(false);
					}
				})
				.Show();
		}
	}

	public void TravelAndResume()
	{
		TravelAndResume(null);
	}

	public void Continue()
	{
		if (mission != null)
			mission.Continue(this);
	}

	/// <summary>
	/// Continues only when this quest is not already the mission's current quest; with no mission
	/// nothing happens.
	/// </summary>
	public void ContinueIfImmediate()
	{
		if (mission != null && mission.current_quest != this)
			Continue();
	}

	private const Quest.MasteryLevel DEFAULT_UI_MASTERY = Quest.MasteryLevel.Standard;
		
	/// <summary>
	/// The base check refuses completed quests and any whose symbol is on the disabled list.
	/// </summary>
	public virtual bool CanOpenUI(MasteryLevel mastery = DEFAULT_UI_MASTERY)
	{
		// no UIs should be open for a completed quest
		if (status == Status.Completed)
		{
			return false;
		}

		// check if this id is on the do-not-auto-open-list
		if (autoOpenDisabledList.Contains(symbol))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// The base only checks; subclasses call it first and open their panel only when it returns
	/// true.
	/// </summary>
	public virtual bool OpenUI(MasteryLevel mastery = DEFAULT_UI_MASTERY)
	{
		return CanOpenUI();
	}

	/// <summary>
	/// No intro UI at this level, so next runs immediately and force has no effect.
	/// </summary>
	public virtual void ShowIntro(System.Action next, bool force=false)
	{
		if (next != null)
			next();
	}

	/// <summary>
	/// Any place is accepted while the quest is not completed.
	/// </summary>
	public virtual bool CanRedeemAt(string place)
	{
		return status != Status.Completed;
	}

	public override string GetObjectTypeName()
	{
		return "quest";
	}
	
	public NavMap.Place FindPlace()
	{
		return Account.Instance.character.navMap.FindPlace(placeSymbol);
	}

	public class NarrativeQuest : Quest
	{
		/// <summary>
		/// Screen and response ids are combined in path entries such as "s3r9r2".
		/// </summary>
		private const string SCREEN_PATTERN = @"s(\d+)"; // screens are prefix with s, IE "s12"
		private const string RESPONSE_PATTERN = @"r(\d+)"; // responses are prefixed with r, IE "r3"

		public List<Quest.NarrativeText> screens = new List<Quest.NarrativeText>();
		public List<string> compiled_paths = new List<string>();

		/// <summary>
		/// Starts at -1 and is sent with every response choice.
		/// </summary>
		private int event_instance_id = -1;
		
		// parsing "arrays" of messages, like s3r9r2
		private static System.Text.RegularExpressions.Regex screenRegex = new System.Text.RegularExpressions.Regex(SCREEN_PATTERN);
		private static System.Text.RegularExpressions.Regex responseRegex = new System.Text.RegularExpressions.Regex(RESPONSE_PATTERN);
		
		
		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.SerializeList("screens", ref screens);
			s.SerializeList("compiled_paths", ref compiled_paths);
			s.Serialize("event_instance_id", ref event_instance_id);
			this.AfterLoad();
		}

		public override bool OpenUI(MasteryLevel mastery = DEFAULT_UI_MASTERY)
		{
			if (!base.OpenUI(mastery))
				return false;
			MissionResponsePanel.ShowNarrative(this, null);
			return true;
		}

		protected override bool CanOpenBeforeStartResponse()
		{
			return true;
		}

		/// <summary>
		/// For example "s12" maps to screens[12]; null or empty maps to screens[0]. An id with no
		/// "s" digits makes int.Parse throw, and an index past the list throws.
		/// </summary>
		public NarrativeText GetQuestScreenById(string screenId)
		{
			int screenIndex = GetScreenIndex(screenId);
			
			return screens[screenIndex];
		}

		public string GetCurrentQuestScreenId()
		{
			if (current_quest_path != null) {
				var split = current_quest_path.Split(',');
				// The path is comma-separated: a single entry is returned as is, otherwise the
				// second-to-last, so "s1,s4,s7" gives "s4". A null path gives an empty string,
				// which GetScreenIndex maps to 0.
				return split.Length == 1 ? split[0] : split[split.Length - 2];
			}
			return string.Empty;
		}
		
		private int GetScreenIndex(string screenId)
		{
			if (!string.IsNullOrEmpty(screenId)) {
				// Takes the first "s" followed by digits, so "s3r9r2" gives 3.
				System.Text.RegularExpressions.Match m = screenRegex.Match(screenId);
				return int.Parse(m.Groups[1].Value);
			}

			return 0;
		}

		/// <summary>
		/// Every "r" followed by digits is collected in order, so "s3r9r2" gives [9, 2], and an id
		/// with none gives an empty list.
		/// </summary>
		public List<int> GetScreenResponseIds(string screenId)
		{
			var ids = new List<int>();
			var matches = responseRegex.Matches(screenId);

			for (int i = 0; i < matches.Count; i++)
			{
				ids.Add(int.Parse(matches[i].Groups[1].Value));
			}

			return ids;
		}

		public void ChooseResponse(string screenId, int responseIndex, NetMsg.CallbackDelegate success, NetMsg.CallbackDelegate failure)
		{
			MissionMessages.QuestChoice(id, event_instance_id, screenId, responseIndex, success, failure);
		}
	}
	public class AnimationQuest : Quest
	{
	
		public string[] animation_keys;
		public string text;
		public bool letterbox = true;
			
		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.SerializeArray("animation_keys", ref animation_keys);
			s.Serialize("text", ref text);
			s.Serialize("letterbox", ref letterbox);
			this.AfterLoad();
		}
	
		/// <summary>
		/// Returns true as soon as the animation is triggered; closing the panels, reporting
		/// completion and continuing the mission happen later in the finish callback.
		/// </summary>
		public override bool OpenUI(MasteryLevel mastery = DEFAULT_UI_MASTERY)
		{
			if (!base.OpenUI(mastery))
				return false;

			if (!string.IsNullOrEmpty(text))
			{
				UIMgr.Instance.FindPanel<NPESubtitlesPanel>().narrativeText.text = text;
				UIMgr.Instance.TogglePanel(typeof(NPESubtitlesPanel));
			}

			if (letterbox)
				UIMgr.Instance.FindPanel<CinematicBarsPanel>().Open();

			SingletonMonoBehaviour<AnimationQuestMgr, CreateOnRequest>.instance.TriggerEvent(animation_keys, delegate()
			{
				UIMgr.Instance.ClosePanel<CinematicBarsPanel>();
				UIMgr.Instance.ClosePanel<NPESubtitlesPanel>();
				
				MissionMessages.CompleteAnimation(symbol, id, delegate(NetMsg.Response response)
				{
					if (mission != null)
						this.Continue();
				}, ErrorPanel.DoStandardError);
				
			}, "cutscene");

			return true;

		}

	}

	/// <summary>
	/// Adds item demands, each an archetype id, a count and a prompt; QuestFactory never creates
	/// this type.
	/// </summary>
	public class GatherQuest : Quest
	{
		public sealed class Demand : ISerializable
		{
			public int archetypeId;
			public int count;
			public string prompt;

			public void Serialize(IStreamSerializer s)
			{
				s.Serialize("archetype_id", ref archetypeId);
				s.Serialize("count", ref count);
				s.Serialize("prompt", ref prompt);
			}
		}

		public List<Demand> demands = new List<Demand>();

		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.SerializeList("demands", ref demands);
		}
	}

	public class ShipBattleQuest : Quest
	{
		/// <summary>
		/// A mastery level that also carries the opponent for the battle.
		/// </summary>
		public class Mastery : QuestMastery
		{
			public ShipBattle.OpponentInfo opponent;

			public override void Serialize(IStreamSerializer s)
			{
				base.Serialize(s);
				s.Serialize("opponent", ref opponent);
			}
		}

		public bool locked;
	
		public Mastery[] masteryLevels;
		
		public override void Serialize(IStreamSerializer s)
		{
			base.Serialize(s);
			s.Serialize("locked", ref locked);
			s.SerializeArray("mastery_levels", ref masteryLevels);
			this.AfterLoad();
		}
	
		public override bool OpenUI(MasteryLevel mastery = DEFAULT_UI_MASTERY)
		{
			if (!base.OpenUI(mastery))
				return false;

			// Opens the battle start panel for the requested mastery level.
			ShipBattleStartPanel.OpenForQuest(this, MissionQuestContext.ForQuest(this), false, mastery);
			return true;
		}

		public override void ShowIntro(System.Action next, bool force = false)
		{
			// The confirm panel appears only when there is an intro and either force is set or the
			// base UI check passes; its reward list comes from masteryLevels[0], so at least one
			// level must be present. Confirming, or skipping the panel, runs next.
			if (intro != null && (force || base.OpenUI())) {
				MissionResponsePanel.ShowConfirm(new MissionResponsePanel.ConfirmContext
				{
					speakerImage = intro.portrait,
					speakerName = intro.speaker_name,
					text = intro.text,
					confirmText = intro.response,
					rewards = masteryLevels[0].AllRewards,
					onConfirm = () => base.ShowIntro(next, force),
					voiceOverBundle = intro.voice_over_bundle
				});
			} else {
				base.ShowIntro(next, force);
			}
		}
		
	}

	public class NarrativeText : ISerializable
	{
		public string speaker_name;
		public ImageRef speaker_image;
		public string text;
		public List<NarrativeResponse> responses = new List<NarrativeResponse>();
		public string voice_over_bundle;
		
		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("speaker_name", ref speaker_name);
			s.Serialize("speaker_image", ref speaker_image);
			s.Serialize("text", ref text);
			s.Serialize("voice_over_bundle", ref voice_over_bundle);
			s.SerializeList("responses", ref responses);
		}
	}

	public class NarrativeResponse : ISerializable
	{
		public string paraphrase;
		public string text;
		public string image;
		public List<Reward> rewards;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("paraphrase", ref paraphrase);
			s.Serialize("text", ref text);
			s.Serialize("image", ref image);
			// The response's rewards are read from the "loot_rewards" key.
			s.SerializeList("loot_rewards", ref rewards);
		}
	}

	public enum MasteryLevel
	{
		Invalid = -1,
		UNKNOWN = Invalid,
		Standard = 0,
		Elite = 1,
		Epic = 2
	}

	/// <summary>
	/// Records the completion state before and after a play at one mastery level, plus any mastery
	/// unlocked, which starts as Invalid.
	/// </summary>
	public class MasteryProgress : ISerializable
	{
		public class CompletionProgress : ISerializable
		{
			public MasteryLevel level;
			public Timeline.Completion before;
			public Timeline.Completion after;

			public void Serialize(IStreamSerializer s)
			{
				s.SerializeEnum("level", ref level);
				s.Serialize("before", ref before);
				s.Serialize("after", ref after);
			}
		}
		public CompletionProgress progress;
		public MasteryLevel masteryUnlocked = MasteryLevel.Invalid;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("progress", ref progress);
			s.SerializeEnum("mastery_unlocked", ref masteryUnlocked);
		}
	}
}
