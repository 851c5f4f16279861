/*
 * Holds the client's state for one gauntlet and defines the server data types it is read from.
 * UpdateGauntlet uses the static dirty flag and the active gauntlet's timers to decide whether to
 * ask the server for status. StatusResponse then runs initialize on the active gauntlet, which
 * loads crew avatars once before calling back. Serialize fills the fields from a response, clears
 * dirty and timerResetPending, and refreshes the HUD pip count. The chosen opponent, the pre-loss
 * streak and the pending update callback are static, so they belong to no single instance.
 */
using UnityEngine;
using System.Collections.Generic;
using LannoMex;


public enum GauntletState
{
    NOT_STARTED,
    /// <summary>
    /// Alias with the same underlying value as NOT_STARTED, so the two names compare equal.
    /// </summary>
    UNSTARTED = NOT_STARTED,
    STARTED,
    ENDED,
    ENDED_WITH_REWARDS,
    UNAVAILABLE,
    WAITING_FOR_PERMISSION,
}

public class Gauntlet : JsonSerializable.ISerializable {

	public CrewContestResults lastContestResult;

	public string bracketId;
	public int gauntletId;
	public int rank;
	public int score;
	public Timestamp secondsToCrewRefresh;
	public Timestamp secondsToOppRefresh;
	public Timestamp secondsToEnd;
	public Timestamp secondsToJoin;
	public GauntletState state;
	public Cost refreshCost;
	public Cost reviveCost;
	public Cost reviveAfterLossCost;
	public ContestData contestData;
	public GauntletOpponent[] opponents;

	public int consecutiveWins;
	public static int preloss_consecutiveWins; // gross. server needs to hold serialization until after alert, so to recover the losing streak for the revive after loss UI, we read the losing amount off the client...

	string jackPotCrewSymbol;
	public string unavailableMsg;
	public string unavailableDescMsg;

	/// <summary>
	/// Static and starts true, so the first UpdateGauntlet always asks the server. Serialize clears
	/// it, and UpdateGauntlet sets it again when no gauntlet is running or a timer has run out.
	/// </summary>
	public static bool dirty = true;

	private bool _initialized;

	/// <summary>
	/// Shared by all instances: ChooseOpponent sets it and GetChosenOpponent returns it.
	/// </summary>
	private static GauntletOpponent _chosenOpponent;

	public GauntletLeaderBaord leaderboard;

	/// <summary>
	/// Rarities 1 to 5 each map to their own image; any other value, such as 0, 6 or a negative
	/// number, falls through to the generic box icon.
	/// </summary>
	public static ImageRef LootBox( int lootBoxRarity ) {
		if (lootBoxRarity == 1) {
			return new ImageRef("/items/equipment/loot_chest_01");
		}
		if (lootBoxRarity == 2) {
			return new ImageRef("/gauntlet/gauntlet_box_02");
		}
		if (lootBoxRarity == 3) {
			return new ImageRef("/gauntlet/gauntlet_box_03");
		}
		if (lootBoxRarity == 4) {
			return new ImageRef("/gauntlet/gauntlet_box_04");
		}
		if (lootBoxRarity == 5) {
			return new ImageRef("/gauntlet/gauntlet_box_05");
		}
		return new ImageRef("/items/equipment/box02_icon");
	}

	/// <summary>
	/// Example: a streak of 7 just lost leaves consecutiveWins at 0 and preloss_consecutiveWins at
	/// 7, so this returns true. With no prior streak both are 0 and it returns false.
	/// </summary>
	public bool CanPreserveStreak() {
		if (this.consecutiveWins == 0 && Gauntlet.preloss_consecutiveWins != 0) { // we are post-loss
			return true;
		}
		return false;
	}

	/// <summary>
	/// Chooses the dearer revive that also keeps the streak only when CanPreserveStreak holds;
	/// otherwise it returns the plain revive cost.
	/// </summary>
	public Cost GetPostLossReviveCost() {
		if (this.CanPreserveStreak()) {
			return this.reviveAfterLossCost;
		}

		return this.reviveCost;
	}

	/// <summary>
	/// Builds the localization key by appending the number, so rarity 3 looks up GauntletLootBox3.
	/// </summary>
	public static string LootBoxName( int lootBoxRarity ) {
		return LanguageManager.Get ("GauntletLootBox" + lootBoxRarity);
	}

	/// <summary>
	/// Set by timerReset and cleared only at the end of Serialize, so at most one timer-driven
	/// update is in flight per instance.
	/// </summary>
	private bool timerResetPending = false;
	public void timerReset( GauntletCallback cb, bool lockUI ) {
		if (this.timerResetPending) {
			return; // don't make a duplicate call
		}
		this.timerResetPending = true;
		UpdateGauntlet(cb, lockUI);
	}

	/// <summary>
	/// Single static slot, so a second UpdateGauntlet made before the status response arrives
	/// replaces the first caller's callback.
	/// </summary>
	private static GauntletCallback _updateCallback;
	/// <summary>
	/// A clean state survives only when the active gauntlet is STARTED and neither its end timer
	/// nor its crew-refresh timer has finished. Every other case marks it dirty and requests
	/// status. When it stays clean, the callback runs at once without a network call.
	/// </summary>
	public static void UpdateGauntlet( GauntletCallback cb, bool lockUI ) {
		// if the gauntlet isn't 'dirty' or the gauntlet doesn't exist just move on..
		if (!Gauntlet.dirty) {
			Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet ();
			if (gauntlet == null) {
				Gauntlet.dirty = true; // not in gauntlet, but we switched scenes from map....
			} else if (gauntlet.state == GauntletState.STARTED) { // if in a gauntlet....
				if (gauntlet.secondsToEnd.IsComplete || gauntlet.secondsToCrewRefresh.IsComplete) { // if at 0 besides crews, refresh
					Gauntlet.dirty = true;
				}
			} else {
				// if not in a gauntlet
				// for some reason it has to go dirty... but thankfully inits are light...
				Gauntlet.dirty = true;
			}
		}

		// if the gauntlet is 'dirty' go update it... otherwise just handle the callback...
		if (Gauntlet.dirty) {
			Gauntlet._updateCallback = cb;
			// The lockUI variant uses the error handler that also unlocks the UI, so a failed
			// request does not leave input blocked.
			if (lockUI) {
				GauntletMessages.Status(-1, new NetMsg.CallbackDelegate(Gauntlet.StatusResponse), new NetMsg.CallbackDelegate(ErrorPanel.DoStandardErrorUnlockUI));
			} else {
				GauntletMessages.Status(-1, new NetMsg.CallbackDelegate(Gauntlet.StatusResponse), new NetMsg.CallbackDelegate(ErrorPanel.DoStandardError));
			}
		} else {
			cb();
		}
	}

	/// <summary>
	/// Clears the static slot before calling initialize, so a callback that starts another update
	/// can store its own callback. It works on whatever gauntlet the account reports as active.
	/// </summary>
	private static void StatusResponse( NetMsg.Response response ) {
		GauntletCallback cb = Gauntlet._updateCallback;
		Gauntlet._updateCallback = null;

		Gauntlet gauntlet = Account.Instance.character.ActiveGauntlet ();
		gauntlet.initialize (cb);
	}



	/// <summary>
	/// STARTED shows one pip per usable crew member, an ended gauntlet shows a single pip, and
	/// every other state shows none.
	/// </summary>
	public int GetHudPipCount() {
		if (this.state == GauntletState.STARTED) {
			return this.CountActiveGauntletCrew();
		}
		if( this.state == GauntletState.ENDED_WITH_REWARDS || this.state == GauntletState.ENDED ) {
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Example: three selected crew, where one is disabled and one has skills[0].min of 0, give a
	/// count of 1. Null contest data or a null crew array gives 0. Each entry that gets as far as
	/// the skill check must have at least one skill.
	/// </summary>
	public int CountActiveGauntletCrew() {
		ContestData c_data = this.contestData;
		if (c_data == null) {
			return 0;
		}
		ContestCrew[] cr = c_data.selectedCrew;
		if (cr == null) {
			return 0;
		}
		int activeCount = 0;
		for (int i = 0; i < cr.Length; i++) {
			ContestCrew c = cr [i];
			if (c == null) {
				continue;
			}
			if (c.disabled) {
				continue;
			}
			if (c.debuff > 0) {
				continue;
			}
			if (c.skills [0].min <= 0) { // if the crew doesn't at least satisfy the gauntlet min...
				continue;
			}
			activeCount += 1;
		}
		return activeCount;
	}

	/// <summary>
	/// Called with the response stream, so reading a status reply is what resets dirty, updates the
	/// HUD and re-arms timerReset.
	/// </summary>
	public void Serialize(JsonSerializable.IStreamSerializer s){
		s.Serialize ("bracket_id", ref bracketId);
		s.Serialize ("gauntlet_id", ref gauntletId);
		s.Serialize ("rank", ref rank);
		s.Serialize ("score", ref score);
		s.SerializeEnum<GauntletState> ("state", ref state);
		// One local is reused for all four countdowns. Each value the server sends in seconds is
		// turned into a Timestamp through FromOffset immediately after it is read.
		int offset = 0;
		s.Serialize ("seconds_to_next_opponent_refresh", ref offset);
		this.secondsToOppRefresh = Timestamp.FromOffset (offset);
		s.Serialize ("seconds_to_next_crew_refresh", ref offset);
		this.secondsToCrewRefresh = Timestamp.FromOffset (offset);
		s.Serialize ("seconds_to_end", ref offset);
		this.secondsToEnd = Timestamp.FromOffset (offset);
		s.Serialize ("seconds_to_join", ref offset);
		this.secondsToJoin = Timestamp.FromOffset (offset);
		s.Serialize<Cost> ("refresh_cost", ref refreshCost);
		s.Serialize<Cost> ("revive_cost", ref reviveCost);
		s.Serialize<Cost> ("revive_and_save_cost", ref reviveAfterLossCost);
		s.Serialize<ContestData> ("contest_data", ref contestData);
		s.Serialize ("consecutive_wins", ref consecutiveWins);
		s.Serialize ("jackpot_crew", ref jackPotCrewSymbol);
		s.SerializeArray<GauntletOpponent> ("opponents", ref opponents);
		// When the server omits either message, a localized default takes its place, so the
		// unavailable texts are set after every read.
		if (s.HasKey ("unavailable_msg")) {
			s.Serialize ("unavailable_msg", ref unavailableMsg);
		} else {
			unavailableMsg = LanguageManager.Get ("GauntletUnavailable");
		}
		if (s.HasKey ("unavailable_desc_msg")) {
			s.Serialize ("unavailable_desc_msg", ref unavailableDescMsg);
		} else {
			unavailableDescMsg = LanguageManager.Get ("GauntletUnavailableDesc");
		}

		Gauntlet.dirty = false;

		HUD hud = UIMgr.Instance.FindPanel<HUD> ();
		if (hud != null && hud.gauntletMarker != null) {
			// Pushes the new pip count into the HUD marker, if one is open, as soon as the data
			// lands.
			hud.gauntletMarker.UpdatePips (this.GetHudPipCount ());
		}

		this.timerResetPending = false;
	}

	/// <summary>
	/// Returns null when no jackpot symbol was sent. A failed lookup is logged and also yields
	/// null.
	/// </summary>
	public CrewAvatar GetJackPotAvatar() {
		if (this.jackPotCrewSymbol == null) {
			return null;
		}
		CrewAvatar ca;
		bool success = Account.Instance.GetCrewAvatarForSymbol (this.jackPotCrewSymbol, out ca);
		if (!success) {
			Debug.LogError("couldn't find avatar for jackpot: " + this.jackPotCrewSymbol);
		}
		return success ? ca : null;
	}

	public delegate void GauntletCallback();

	private GauntletCallback _callback;

	private GauntletCallback _leaderBoardCallback;

	/// <summary>
	/// Both a null array and an empty one count as no opponents.
	/// </summary>
	public bool HasOpponents() {
		if (opponents == null) {
			return false;
		}
		if (opponents.Length == 0) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// The callback is stored per instance, so a later request replaces an earlier one. The top
	/// flag picks the top-of-board request; otherwise the request centred on the player is sent.
	/// </summary>
	public void GetLeaderBoard( GauntletCallback callback, bool top ) {
		this._leaderBoardCallback = callback;
		if (top) {
			GauntletMessages.TopRankings (this.gauntletId, new NetMsg.CallbackDelegate (this.ReadLeaderBaord), new NetMsg.CallbackDelegate (ErrorPanel.DoStandardError));
		} else {
			GauntletMessages.YourRankings (this.gauntletId, new NetMsg.CallbackDelegate (this.ReadLeaderBaord), new NetMsg.CallbackDelegate (ErrorPanel.DoStandardError));
		}
	}

	/// <summary>
	/// Replaces the leaderboard outright on every reply.
	/// </summary>
	private void ReadLeaderBaord ( NetMsg.Response response )
	{
		this.leaderboard = new GauntletLeaderBaord ();
		response.DeserializeInto (this.leaderboard);
		// The callback fires before the player's rank and score are copied below, so at that
		// moment it still sees the previous values.
		if (this._leaderBoardCallback != null) {
			this._leaderBoardCallback ();
		}
		if (this.leaderboard.members == null) {
			return;
		}
		int cap = this.leaderboard.members.Length;
		long playerId = Account.Instance.dbid;
		for (int i = 0; i < cap; i++) {
			Leaderboard.LeaderboardEntry entry = this.leaderboard.members [i];
			// Copies rank and score into the account's active gauntlet, which may be a different
			// object from this one.
			if (entry.dbid == playerId) {
				Gauntlet g = Account.Instance.character.ActiveGauntlet ();
				g.rank = entry.rank;
				g.score = entry.score;
			}
		}
	}

	/// <summary>
	/// Scans all opponents, so with duplicate ids the last match wins. If no id matches, the
	/// earlier choice is kept; only a null opponents array clears it.
	/// </summary>
	public void ChooseOpponent ( int id )
	{
		if (this.opponents == null) {
			Gauntlet._chosenOpponent = null;
		} else {
			for (int i = 0; i < this.opponents.Length; i++) {
				if (this.opponents [i].playerId == id) {
					Gauntlet._chosenOpponent = this.opponents [i];
				}
			}
		}
	}

	public GauntletOpponent GetChosenOpponent () {
		return Gauntlet._chosenOpponent;
	}

	/// <summary>
	/// The callback is stored for AccountPopulateAvatars. Only the first call on an instance may
	/// fetch avatars, and only when the account list is empty. Every other path invokes the
	/// callback synchronously.
	/// </summary>
	public void initialize( GauntletCallback callback ) {
		this._callback = callback;

		// don't get stuff again...
		if (!this._initialized) {
			this._initialized = true;
			// we need crew avatars...
			if (Account.Instance.allCrewAvatars.Count == 0) {
				CharacterMessages.GetCrewAvatars (new NetMsg.CallbackDelegate (this.AccountPopulateAvatars), new NetMsg.CallbackDelegate (ErrorPanel.DoStandardError));
			} else { // if we already have the crew lookup, just... go again...
				this._callback ();
			}
		} else {
			this._callback ();
		}
	}

	/// <summary>
	/// Builds a new account avatar list from the response before resuming the pending initialize
	/// callback.
	/// </summary>
	private void AccountPopulateAvatars (NetMsg.Response response){
		Account.Instance.allCrewAvatars = new List<CrewAvatar> ();
		CrewAvatar.ListResponse l = new CrewAvatar.ListResponse ();
		response.DeserializeInto (l);
		for (int i = 0; i < l.crewAvatars.Count; i++) {
			Account.Instance.allCrewAvatars.Add (l.crewAvatars [i]);
		}
		this._callback ();
	}
}

/// <summary>
/// Reads the ranking rows from the "leaderboard" key. ReadLeaderBaord scans them for the player's
/// own entry.
/// </summary>
public class GauntletLeaderBaord : JsonSerializable.ISerializable {
	public Leaderboard.LeaderboardEntry[] members;

	public void Serialize(JsonSerializable.IStreamSerializer s){
		s.SerializeArray<Leaderboard.LeaderboardEntry>("leaderboard", ref members);
	}
}

/// <summary>
/// CountActiveGauntletCrew treats a crew member whose first skill has a min of 0 or less as
/// unusable.
/// </summary>
public class ContestCrewSkill: JsonSerializable.ISerializable {
	public Skill skill;
	public int min;
	public int max;

	public void Serialize(JsonSerializable.IStreamSerializer s){
		s.SerializeEnum<Skill>("skill", ref skill);
		s.Serialize("min", ref this.min);
		s.Serialize("max", ref this.max);
	}
}

/// <summary>
/// Rolls and crit flags come in matching player and opponent arrays.
/// </summary>
public class CrewContestResults : JsonSerializable.ISerializable {
	public int[] playerRolls;
	public int[] opponentRolls;
	public bool[] playerCritRolls;
	public bool[] opponentCritRolls;
	public bool win;
	public int value;
	public int opponentValue;
	public int opponentScore;
	public List<Reward> lootRewards;
	public int lootBoxRarity;

	public void Serialize(JsonSerializable.IStreamSerializer s){
		s.SerializeArray<int>("player_rolls", ref playerRolls);
		s.SerializeArray<int>("opponent_rolls", ref opponentRolls);
		s.SerializeArray<bool>("player_crit_rolls", ref playerCritRolls);
		s.SerializeArray<bool>("opponent_crit_rolls", ref opponentCritRolls);
		s.Serialize("value", ref value);
		s.Serialize("win", ref win);
		s.Serialize("opponent_value", ref opponentValue);
		s.Serialize("opponent_score", ref opponentScore);
		s.SerializeList ("loot", ref lootRewards);
		s.Serialize ("loot_box_rarity", ref lootBoxRarity);
	}
}

public class ContestCrew : JsonSerializable.ISerializable {
	public string archetypeSymbol;
	public int crewId;
	public ContestCrewSkill[] skills;
	public int debuff;
	public bool disabled;
	public bool selected;
	public int critChance;
	public int level;
	public int rarity;

	/// <summary>
	/// On a failed lookup this logs and returns whatever the lookup left in the out value.
	/// </summary>
	public CrewAvatar GetAvatar() {
		CrewAvatar crewAvatar;
		bool success = Account.Instance.GetCrewAvatarForSymbol (this.archetypeSymbol, out crewAvatar);
		if (!success) {
			Debug.LogError("couldn't find avatar for crew");
		}
		return crewAvatar;
	}

	public void Serialize(JsonSerializable.IStreamSerializer s){
		s.Serialize("crew_id", ref crewId);
		s.Serialize("archetype_symbol", ref archetypeSymbol);
		s.SerializeArray<ContestCrewSkill>("skills", ref skills);
		s.Serialize("debuff", ref debuff);
		s.Serialize("rarity", ref rarity);
		s.Serialize("level", ref level);
		s.Serialize("disabled", ref disabled);
		s.Serialize("crit_chance", ref critChance);
		s.Serialize("selected", ref selected);
	}
}

public class CrewContestOpponentData: JsonSerializable.ISerializable {
	public ContestCrew[] crew;

	public void Serialize(JsonSerializable.IStreamSerializer s){
		s.SerializeArray<ContestCrew> ("crew", ref this.crew);
	}

	/// <summary>
	/// Returns the first crew member flagged selected. An empty or missing crew array, or one with
	/// no selected member, logs an error and returns null.
	/// </summary>
	public ContestCrew GetContestCrew() {
		if (this.crew == null || this.crew.Length < 1) {
			Debug.LogError("opponent does not have correct crew data");
			return null;
		}
		for (int i = 0; i < this.crew.Length; i++) {
			ContestCrew c = this.crew [i];
			if( c.selected ) {
				return c;
			}
		}
		Debug.LogError("no crew from opponent had selected set.");
		return null;
	}
}

public class GauntletOpponent : JsonSerializable.ISerializable {
	public int playerId;
	public int rank;
	public int level;
	public string name;
	public ImageRef icon;
	public CrewContestOpponentData contestData;
	public string squad;
	public string fleet;
	public int value;

	public void Serialize(JsonSerializable.IStreamSerializer s){
		s.Serialize ("player_id", ref playerId);
		s.Serialize ("rank", ref rank);
		s.Serialize ("squad", ref squad);
		s.Serialize ("fleet", ref fleet);
		s.Serialize ("value", ref value);
		s.Serialize ("level", ref level);
		s.Serialize ("name", ref name);
		s.Serialize<ImageRef> ("icon", ref icon);
		s.Serialize<CrewContestOpponentData> ("crew_contest_data", ref contestData);
	}
}

public class RankReward : JsonSerializable.ISerializable {
	public int first;
	public int last;
	public int quantity;
	public int lootBoxRarity;

	public void Serialize(JsonSerializable.IStreamSerializer s){
		s.Serialize ("first", ref first);
		s.Serialize ("last", ref last);
		s.Serialize ("loot_box_rarity", ref lootBoxRarity);
		s.Serialize ("quantity", ref quantity);
	}

	/// <summary>
	/// Uses the same rarity-to-image mapping as the gauntlet loot boxes.
	/// </summary>
	public ImageRef LootBoxImageRef() {
		return Gauntlet.LootBox (this.lootBoxRarity);
	}
}

public class ContestReward : JsonSerializable.ISerializable {
	public int streakRequired;
	public int quantity;
	public int winInterval;
	public int lootBoxRarity;

	public void Serialize(JsonSerializable.IStreamSerializer s){
		s.Serialize ("streak_required", ref streakRequired);
		s.Serialize ("loot_box_rarity", ref lootBoxRarity);
		s.Serialize ("quantity", ref quantity);
		s.Serialize ("win_interval", ref winInterval);
	}
}
