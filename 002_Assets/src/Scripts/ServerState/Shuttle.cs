/*
 * Models one shuttle mission on the client. Serialize loads the state, slots and rewards, links
 * each slot back to the shuttle and sizes the crew-assignment array. It also reschedules
 * notifications when the state or expiry changed, then raises the shuttles-changed event. The
 * owning ShuttleAdventure attaches itself through SetAdventure, which looks up matching event
 * bonuses and runs any notification update that was deferred for lack of an adventure. Slots score
 * crew with CalcSkillValue, using those bonuses through their back reference. Complete, Speedup
 * and SpeedupWithAd send server requests and pass the parsed CompleteResponse to the caller's
 * callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Shuttle : NetMsg.RootObject, IComparable, JsonSerializable.ISerializable {
    public long id;
    public string name;
    public string description;
    public State state;

    public Timestamp expires_in;
    public List<Slot> slots;
    public Reward[] rewards;
    public int factionId;
    public bool isRental;
    /// <summary>
    /// Crew picked per slot index. It is kept locally only and is not part of Serialize.
    /// </summary>
    Crew[] crewInSlots;

    public ShuttleAdventure shuttleAdventure;
    /// <summary>
    /// Set while a Complete request is outstanding, so repeated calls send nothing; it is cleared
    /// only on error.
    /// </summary>
    bool completeMessageSent = false;
    /// <summary>
    /// Marks a notification update that Serialize could not run yet, because UpdateNotifications
    /// reads the adventure's coordinates.
    /// </summary>
    bool updateNotificationsOnAdventureSet = false;

    public GameEvent.ShuttleOverride gameEventData;

    public enum State {
      /// <summary>
      /// Available and Queued share Revealed's value, so all three compare equal. InProcess,
      /// Completed and Expired follow as 1, 2 and 3.
      /// </summary>
      Revealed,
      Available = Revealed,
      Queued = Revealed,
      InProcess,
      Completed,
      Expired
    }

    public class Slot : JsonSerializable.ISerializable {
      public int level;
      public string required_trait;
      public List<string[]> skills; // a set of skill type arrays
      public Dictionary<string, int> trait_bonuses; // track skills that are crew traits

      public void Serialize(JsonSerializable.IStreamSerializer s) {
        s.Serialize("level", ref level);
        s.Serialize("required_trait", ref required_trait);
        s.SerializeDictionary("trait_bonuses", ref trait_bonuses);
        SkillValue.SerializeSkillsArrays(s, ref skills);
      }

      private Shuttle _shuttle;
      public void SetShuttle(Shuttle shuttle) {
        _shuttle = shuttle;
      }

      public bool ValidateCrew(Crew crew) {
        // A crew member passes only if it is active or pending on a shuttle, is at least the slot
        // level, and holds required_trait when one is set.
        if (crew.activeLocation.status != CrewActiveStatus.Active && crew.activeLocation.status != CrewActiveStatus.PendingOnShuttle)
          return false;

        if (crew.level < this.level)
          return false;

        if (this.required_trait != null && !crew.HasTrait(this.required_trait))
          return false;

        return true;
      }


      public float GetBonusMultiplier(Crew crew) {
        float bonus = 1f;
        // Requires SetShuttle to have run. Returns the event bonus for this crew symbol, or 1 when
        // there is no event data or no entry for the symbol.
        if (_shuttle.gameEventData != null && _shuttle.gameEventData.crew_bonuses.TryGetValue(crew.symbol, out bonus)) {
          return bonus;
        }
        return 1f;
      }

      /// <summary>
      /// arrays are - primary skill, secondary skill, tertiary, etc... the highest value counts in full, the rest at the secondary skill percentage
      /// </summary>
      public float CalcSkillValue(Crew crew, Item consumable) {
        // Scores each skill array: the highest crew value counts in full, each other value at
        // secondary_skill_percentage, plus the consumable's core bonus for that array's skills.
        // The best array wins. Example: values 300 and 100 at 0.25 give 300 + 25 = 325. Matching
        // trait bonuses are then added and the event multiplier applied, so 325 with a 1.5
        // multiplier becomes 487.5.
        if (crew == null) return 0f;
        float arraySkillMultiplier = ConfigFromServer.Instance.shuttle_adventures.secondary_skill_percentage;
        float maxArrayValue = 0f;
        float consumableBonus = 0;
        for (int i = 0; i < skills.Count; i++) { //array (one or more skills)
          float cumulative = 0;
          // The reset makes only the skills of the array being scored count toward the consumable
          // bonus.
          consumableBonus = 0;
          float[] skillValues = new float[skills[i].Length];
          for (int j = 0; j < skills[i].Length; j++) { //skill
            // Enum.Parse throws when a skill string is not a Skill name.
            Skill skill = (Skill)Enum.Parse(typeof(Skill), skills[i][j]);
            skillValues[j] = crew.GetSkillValue(skill, true);//get value, possibly non-core
            if (consumable != null && consumable.bonuses != null && consumable.bonuses.ContainsKey(skill)) {
              consumableBonus += consumable.bonuses[skill].core;
            }
          }

          // Sorting and then reversing puts the largest value first, and that is the one counted
          // in full.
          Array.Sort<float>(skillValues);
          Array.Reverse(skillValues);
          for (int j = 0; j < skillValues.Length; j++) {
            if (j == 0) cumulative += skillValues[j];
            else cumulative += skillValues[j] * arraySkillMultiplier;
          }
          cumulative += consumableBonus;//static value - made up system for this, so let it go through

          maxArrayValue = Mathf.Max(maxArrayValue, cumulative);
        }

        if (trait_bonuses != null) {
          foreach (var trait in trait_bonuses) {
            if (crew.HasTrait(trait.Key)) maxArrayValue += trait.Value;
          }
        }

        float bonus = GetBonusMultiplier(crew);
        maxArrayValue *= (bonus != 1f) ? bonus : 1f;

        return maxArrayValue;
      }
    }

    public Shuttle() {}

    public void Serialize(JsonSerializable.IStreamSerializer s) {
      s.Serialize("id", ref id);
      s.Serialize("faction_id", ref factionId);
      s.Serialize("name", ref name);
      s.Serialize("description", ref description);
      s.Serialize("is_rental", ref isRental);
      var stateChanged = s.SerializeEnum("state", ref state);
      var expiresChanged = s.SerializeTimestamp("expires_in", ref expires_in);

      if (s.SerializeList("slots", ref slots)) {
        for (int i = 0; i < slots.Count; i++)
          slots[i].SetShuttle(this);
      }
      s.SerializeArray("rewards", ref rewards);

      // The array is created once at the slot count and stays that size when the slot count
      // changes later; SetCrew grows it when needed.
      if (slots!=null && crewInSlots == null)
        crewInSlots = new Crew[slots.Count]; // whether loading or saving - same creation size

      // UpdateNotifications reads shuttleAdventure, so without an adventure the update waits for
      // SetAdventure.
      if (stateChanged || expiresChanged) {
        if (shuttleAdventure != null)
          UpdateNotifications();
        else
          updateNotificationsOnAdventureSet = true;
      }

      AfterLoad();

      Character.DispatchShuttlesChangedEvent();
    }

    public void SetAdventure(ShuttleAdventure adventure) {
      shuttleAdventure = adventure;

      // add shuttle event data for this shuttle adventure
      if (shuttleAdventure.token_archetype_id == 0) {
        Faction faction = this.GetFaction();
        if (faction != null && Account.Instance.character.events != null) {
          for (int i = 0; i < Account.Instance.character.events.Count; i++) {
            GameEvent ge = Account.Instance.character.events[i];
            if (ge.ContentType == GameEvent.Content.ShuttleEventContent) {
              var shuttleContent = ge.content as GameEvent.ShuttleEventContent;
              for (int j = 0; j < shuttleContent.shuttles.Length; j++) {
                if (shuttleContent.shuttles[j].token == faction.shuttle_token_id) {
                  gameEventData = shuttleContent.shuttles[j];
                  break;
                }
              }
            }
            if (gameEventData != null)
              break;
          }
        }
      }

      if (updateNotificationsOnAdventureSet) {
        updateNotificationsOnAdventureSet = false;
        UpdateNotifications();
      }
    }
    private void UpdateNotifications() {
      // Example: id 42 gives the key STT.SHUTTLE_ADV.42. Local and in-game notifications under
      // that key are cancelled first, so running this again never stacks duplicates. They are
      // scheduled again only while the shuttle is InProcess, timed to expires_in.
      string scheduleId = string.Format("STT.SHUTTLE_ADV.{0}", id);
      TalreRia.Notification.RemoveScheduledLocalNotification(scheduleId);
      TalreRia.Notification.instance.CancelInGameNotification(scheduleId);

      if (state == State.InProcess) {
        Dictionary<string, string> data = new Dictionary<string, string>() {
          { "xcoord", shuttleAdventure.x.ToString() },
          { "ycoord", shuttleAdventure.y.ToString() },
        };
        TimeSpan time = TimeSpan.FromSeconds(expires_in.SecondsFromNow);
        TalreRia.NotificationDef.TryNotify("shuttle_adventure_1", time, data, null, scheduleId);
        TalreRia.NotificationDef.TryNotify("shuttle_adventure_2", time, null, (key, message) => {
          NotificationPopupPanel.Build().Title(message).Show();
        }, scheduleId);
      }
    }

    public override string GetObjectTypeName() {
      return "shuttle";
    }

    public delegate void CompletionHandler(CompleteResponse response);

    public void Complete(CompletionHandler callback) {
      // Does nothing unless the shuttle is Completed, or InProcess with its timer run out. Even
      // then, the callback runs only on a successful response.
      if (state == State.Completed || (state == State.InProcess && expires_in.IsComplete)) {
        if (this.completeMessageSent) return;
        this.completeMessageSent = true;
        ShuttleMessages.Complete(this.id, (NetMsg.Response response) => {
          var r = new CompleteResponse();
					response.DeserializeInto(r);
					callback(r);
				}, (NetMsg.Response response) => {
          // Clearing the flag on error allows a later call to retry.
          this.completeMessageSent = false;
          ErrorPanel.DoStandardError(response);
        });
      }
    }

    public void SpeedupWithAd(CompletionHandler callback) {
      if (state == State.Completed || (state == State.InProcess && expires_in.IsComplete)) {
        Complete(callback);
        return;
      }

      ShuttleMessages.SpeedupWithAd(this.id, (NetMsg.Response response) => {
        var r = new CompleteResponse();
        response.DeserializeInto(r);
        callback(r);
        // The callback runs before state becomes Completed, so it still sees the earlier state.
        // The refresh that follows cancels the scheduled alerts, since the shuttle is no longer
        // InProcess.
        state = State.Completed;
        UpdateNotifications();
      }, ErrorPanel.DoStandardErrorUnlockUI);
    }

    public void Speedup(CompletionHandler callback) {
      if (state == State.Completed || (state == State.InProcess && expires_in.IsComplete)) {
        Complete(callback);
        return;
      }

      // The price is based on the time left at the moment of the call. The server request is sent
      // only after the purchase popup completes.
      var premiumCost = SpeedUpCost();
      Cost cost = new Cost(premiumCost, Currency.PremiumPurchasable);

      PurchasePopupPanel.Build()
        .TMessage("SpeedupNow")
        .Cost(cost)
        .DisableChronitonTimerText()
        .OnCompletion(() => {
          ShuttleMessages.Speedup(this.id, (NetMsg.Response response) => {
            var r = new CompleteResponse();
            response.DeserializeInto(r);
            callback(r);
            state = State.Completed;
            UpdateNotifications();
          }, ErrorPanel.DoStandardError);
        }).Show();
    }

    public void SetCrew(int index, Crew crew) {
      if (crewInSlots == null)
        crewInSlots = new Crew[index + 1]; // index starts at zero
      else if (index >= crewInSlots.Length)
        Array.Resize(ref crewInSlots, index + 1); // if the list is shorter than index, grow it

      crewInSlots[index] = crew;
    }

    public Crew CrewInSlot(int index) {
      return crewInSlots != null && crewInSlots.Length > index ? crewInSlots[index] : null;
    }
    public Crew[] AssignedCrew() {
      return crewInSlots;
    }

    public Faction GetFaction() {
      var faction = Account.Instance.character.factions.Find(faction1 => faction1.id == this.factionId);
      return faction;
    }

    //----------- instant completion ------------

    public int SpeedUpCost() {
      // The cost is predicted from the seconds left until expires_in, with the account's
      // useUpdatedShuttleSpeedCost flag passed through.
      var adventureConfig = ConfigFromServer.Instance.shuttle_adventures;
      return adventureConfig.PredictSpeedupCost(this.expires_in.SecondsFromNow, Account.Instance.environment.useUpdatedShuttleSpeedCost);
    }

    /// <summary>
    /// Orders shuttles by expires_in, earliest first. A null argument sorts after this shuttle.
    /// </summary>
    public int CompareTo(object obj) {
      int result = -1;
      if (obj == null)
        return 1;

      Shuttle other = (obj as Shuttle);

      if (this.expires_in < other.expires_in)
        result = -1;
      else if (this.expires_in >= other.expires_in)
        result = 1;

      return result;
    }

    public class Results : JsonSerializable.ISerializable {
      public bool success;
      public string message;
      public List<Crew> crew = new List<Crew>();
      
      public Results() { }

      public void Serialize(JsonSerializable.IStreamSerializer s) {
        s.Serialize("success", ref success);
        s.Serialize("message", ref message);
        var crew_ids = new List<int>();
        // The crew list is rebuilt on each pass. On load, every id in the response is resolved
        // through the character's FindCrew.
        crew.Clear();
        if (s.SerializeList("crew", ref crew_ids)) {
          for (var i=0; i<crew_ids.Count; i++) {
            crew.Add(Account.Instance.character.FindCrew(crew_ids[i]));
          }
        }
      }
    }

    public class RedeemTokenResponse : JsonSerializable.ISerializable {
      public long shuttle_id;

      public RedeemTokenResponse() { }

      public void Serialize(JsonSerializable.IStreamSerializer s) {
        s.Serialize("shuttle_id", ref shuttle_id);
      }
    }

    public class CompleteResponse : Rewards.EphemeralResponse {
      public Results shuttle_results;

      public CompleteResponse() : base() { }

      override public void Serialize(JsonSerializable.IStreamSerializer s) {
        base.Serialize(s);
        s.Serialize("shuttle_results", ref shuttle_results);
      }
    }
}
