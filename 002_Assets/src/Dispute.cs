/*
 * Models a faction dispute: a timed contest in which factions collect points, along with its
 * per-faction data, map markers and the record of a completed dispute. Serialize reads server JSON
 * and, on the first read only, marks the dispute's star systems with a dispute faction. It then
 * raises Changed and, if the top-scoring faction changed, LeaderChanged. Faction entries raise
 * PointsChanged when their points rise, and history records grant an achievement when they are
 * marked completed. AfterDelete removes the system marking and announces completion to the
 * tutorial system and the character; the remaining methods look up missions, factions, the leader
 * and the winner through Account.Instance.character.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static NetMsg;

public class Dispute : RootObject, JsonSerializable.ISerializable {
    public enum MilestoneEventType {
        mission_complete,
        quest_complete,
        faction_leader,
        faction_influence_percent
    }

    public event Action Changed;
    public event Action<FactionData> LeaderChanged;
    public event Action Completed;

    public int id;
    public DisputeType type;
    public string symbol;
    public int descId;
    public string name;
    public bool started;
    public string description;
    public int episode;
    public List<string> systems;

    public Vector2 marker;
    public ImageRef marker_icon;
    public ImageRef points_icon;
    public ImageRef brand_icon;
    public int min_points;
    public Timestamp expires_in;
    public int first_mission_id;
    public Conflict.Intro intro;
    public List<FactionData> factionDatas;
    public Reward[] rewards;

    public Dispute() {
    }

    public override string GetObjectTypeName() {
        return "dispute";
    }

    [Serializable]
    public class FactionData : JsonSerializable.ISerializable {
        public event Action Changed;
        public event Action<int, int> PointsChanged;

        public int id;
        public string symbol;
        /// <summary>
        /// -1 marks points that were never read; the first Serialize uses it so that the initial
        /// load is not reported as a gain.
        /// </summary>
        public int points = -1;
        public string name;
        public ImageRef icon;
        public ImageRef portrait;
        public int shuttle_token;
        public int resolution_mission_id;
        public Reward reward;

        public int previouslySerializedPoints = 0;
        public int previouslyViewedPoints = -1;

        public FactionData() {
        }

        public void Serialize(JsonSerializable.IStreamSerializer s) {
            // The value is captured before reading so that the comparison below sees both the old
            // and the new points.
            previouslySerializedPoints = points;

            s.Serialize("id", ref id);
            s.Serialize("symbol", ref symbol);
            s.Serialize("points", ref points);
            s.Serialize("name", ref name);
            s.Serialize("icon", ref icon);
            s.Serialize("portrait", ref portrait);
            s.Serialize("shuttle_token", ref shuttle_token);
            s.Serialize("resolution_mission_id", ref resolution_mission_id);
            s.Serialize("reward", ref reward);

            // On first load the baseline is set equal to the new value, so no PointsChanged fires.
            // After that only increases fire it: 10 to 15 raises (10, 15), while 15 to 12 raises
            // nothing.
            if (previouslySerializedPoints == -1) {
                previouslySerializedPoints = points;
            }
            if (points > previouslySerializedPoints && PointsChanged != null) {
                PointsChanged(previouslySerializedPoints, points);
            }

            // Changed fires on every read, whether or not any field differed.
            if (Changed != null) {
                Changed();
            }
        }

        public bool CanResolve() {
            return true;
        }

        public Faction Faction { get { return Account.Instance.character.FindFactionById(id); } }
    }

    [Serializable]
    public class Marker : JsonSerializable.ISerializable {
        public int x;
        public int y;
        public ImageRef icon;
        public string text;

        public Marker() {
        }

        public void Serialize(JsonSerializable.IStreamSerializer s) {
            s.Serialize("x", ref x);
            s.Serialize("y", ref y);
            s.Serialize("icon", ref icon);
            s.Serialize("text", ref text);
        }
    }

    [Serializable]
    public class History : RootObject, JsonSerializable.ISerializable {
        public event Action Changed;

        public int id;
        public string symbol;
        public string name;
        public int episode;
        public Vector2 marker;
        public bool completed;
        public int faction_id;
        public int[] mission_ids;
        public bool exclude_from_timeline;

        public int starsEarned;
        public int totalStars;

        public History() {
        }

        public override string GetObjectTypeName() {
            return "dispute_history";
        }

        public void Serialize(JsonSerializable.IStreamSerializer s) {
            s.Serialize("id", ref id);
            s.Serialize("symbol", ref symbol);
            s.Serialize("name", ref name);
            s.Serialize("episode", ref episode);
            s.Serialize("marker", ref marker);
            // The achievement is granted only when the serializer returns true for this field and
            // the value read is true.
            if (s.Serialize("completed", ref completed) && completed) {
                UnlockAchievement();
            }
            s.Serialize("faction_id", ref faction_id);
            s.SerializeArray("mission_ids", ref mission_ids);
            s.Serialize("exclude_from_timeline", ref exclude_from_timeline);
            s.Serialize("stars_earned", ref starsEarned);
            s.Serialize("total_stars", ref totalStars);

            if (Changed != null) {
                Changed();
            }
        }

        private void UnlockAchievement() {
            // based on the dispute symbol, find the achievement key to grant
            string key = symbol.Replace("dispute_", string.Empty).Replace("the_", string.Empty).Replace("_NPE", string.Empty);
            CloudOnceDelegate.grantAchievement(key, () => { });
        }
    }

    public override void AfterDelete() {
        base.AfterDelete();

        var evt = new Dictionary<string, string>();
        evt["event"] = "DisputeCompleted";
        evt["symbol"] = symbol;
        TutorialStateMachineManager.Instance.FireEvent(evt);

        NavMap navMap = Account.Instance.character.navMap;
        // Clears the faction override that the first Serialize placed on each listed system the
        // nav map can find.
        for (int i = 0; i < systems.Count; ++i) {
            NavMap.System system = navMap.FindSystem(systems[i]);
            if (system != null) {
                system.OverrideFaction(null);
            }
        }

        TutorialStateMachineManager.Instance.FireEvent(new Dictionary<string, string>() { { "event", "DisputeCompleted" }, { "symbol", symbol } });

        if (Completed != null) {
            Completed();
        }

        // The character is told last, after local Completed subscribers have run.
        Account.Instance.character.DispatchDisputeCompleted(this);
    }

    public bool IsResolutionMission(Mission mission) {
        for (int i = 0; i < factionDatas.Count; ++i) {
            // Only resolution missions are matched; the dispute's first mission is not.
            if (mission.id == factionDatas[i].resolution_mission_id) {
                return true;
            }
        }
        return false;
    }

    public void FirstMission(Action<Mission> callback) {
        Account.Instance.character.FindOrFetchMission(first_mission_id, callback);
    }

    /// <summary>
    /// Fetches this dispute's missions, possibly from the server, and passes the first mission and
    /// an open resolution mission to the callback.
    /// </summary>
    public void Missions(Action<Mission, Mission> callback) {
        List<int> missionIds = new List<int>();
        // The fetch list holds the first mission followed by one resolution mission per faction,
        // in faction order.
        missionIds.Add(first_mission_id);
        for (int i = 0; i < factionDatas.Count; ++i) {
            missionIds.Add(factionDatas[i].resolution_mission_id);
        }
        Account.Instance.character.FindOrFetchMissions(missionIds, (missions) => {
            Mission firstMission = null;
            Mission resolutionMission = null;
            for (int i = 0; i < missions.Length; ++i) {
                Mission mission = missions[i];
                if (mission.id == first_mission_id) {
                    firstMission = mission;
                    continue;
                }
                //This mission is a resolution mission
                FactionData factionData = null;
                for (int j = 0; j < factionDatas.Count; ++j) {
                    if (factionDatas[j].resolution_mission_id == mission.id) {
                        factionData = factionDatas[j];
                        break;
                    }
                }
                // A mission is skipped if no faction matches it, if its faction's CanResolve is
                // false, or if it is RESOLVED. When several missions qualify, the last one in the
                // fetched array wins.
                if (factionData == null || !factionData.CanResolve() || mission.state == Mission.State.RESOLVED) {
                    continue;
                }

                resolutionMission = mission;
            }

            // Either argument may be null, when the matching mission was not returned or none
            // qualified.
            callback(firstMission, resolutionMission);
        });
    }

    public bool IsStarted() {
        return started;
    }

    public bool CanResolve() {
        for (int i = 0; i < factionDatas.Count; ++i) {
            if (factionDatas[i].CanResolve()) {
                return true;
            }
        }
        return false;
    }

    public bool AllFactionsFull() {
        for (int i = 0; i < factionDatas.Count; ++i) {
            // Every faction must reach min_points, so an empty faction list yields true.
            if (factionDatas[i].points < min_points) {
                return false;
            }
        }
        return true;
    }

    // Few places in the client assert on that all a dispute is being worked by at most one quest, by checking for *a* quest in
    // a mission, but that's not correct - e.g. on alt weapon missions. So note that this is far from a foolproof check.
    public bool HasQuest() {
        List<Mission> missions = Account.Instance.character.accepted_missions;
        for (int i = 0; i < missions.Count; ++i) {
            Mission mission = missions[i];
            if (mission.dispute_id == id && mission.current_quest != null) {
                return true;
            }
        }
        return false;
    }

    public FactionData GetFactionData(int factionId) {
        if (factionDatas != null) {
            for (int i = 0; i < factionDatas.Count; ++i) {
                if (factionDatas[i].id == factionId) {
                    return factionDatas[i];
                }
            }
        }
        return null;
    }

    public FactionData GetFactionDataByName(string factionName) {
        if (factionDatas != null) {
            for (int i = 0; i < factionDatas.Count; ++i) {
                if (factionDatas[i].name == factionName) {
                    return factionDatas[i];
                }
            }
        }
        return null;
    }

    public List<Faction> GetFactions() {
        List<Faction> returnFactions = new List<Faction>();
        if (factionDatas != null) {
            for (int i = 0; i < factionDatas.Count; ++i) {
                Faction faction = Account.Instance.character.FindFactionById(factionDatas[i].id);
                returnFactions.Add(faction);
            }
        }
        return returnFactions;
    }

    public FactionData GetLeader() {
        FactionData leader = null;
        if (factionDatas != null) {
            for (int i = 0; i < factionDatas.Count; ++i) {
                // Ties keep the earlier entry because only a strictly higher score replaces the
                // leader: points of 5, 8 and 8 pick the second faction.
                if (leader == null) {
                    leader = factionDatas[i];
                }
                else if (factionDatas[i].points > leader.points) {
                    leader = factionDatas[i];
                }
            }
        }

        // Null when factionDatas is null or empty.
        return leader;
    }

    public FactionData GetWinner() {
        History history = GetHistory();
        if (history != null) {
            // The winner is whichever faction the history record names, so this stays null until a
            // history matching this dispute's descId exists.
            return GetFactionData(history.faction_id);
        }
        return null;
    }

    public Mission GetResolutionMission() {
        for (int i = 0; i < factionDatas.Count; ++i) {
            if (factionDatas[i].CanResolve()) {
                // Only missions the character already holds are checked, unlike Missions, which
                // may fetch them. Factions are tried in list order and the first unresolved
                // mission found is returned.
                Mission mission = Account.Instance.character.GetMissionById(factionDatas[i].resolution_mission_id);
                if (mission != null && mission.state != Mission.State.RESOLVED) {
                    return mission;
                }
            }
        }
        return null;
    }

    public void Serialize(JsonSerializable.IStreamSerializer s) {
        // The leader is captured before the fields are read so that the comparison after reading
        // can detect a change.
        FactionData oldLeader = GetLeader();

        s.Serialize("id", ref id);
        s.SerializeEnum("type", ref type);
        s.Serialize("symbol", ref symbol);
        s.Serialize("desc_id", ref descId);
        s.Serialize("name", ref name);
        s.Serialize("started", ref started);
        s.Serialize("description", ref description);
        s.Serialize("episode", ref episode);
        s.SerializeList("systems", ref systems);
        s.Serialize("marker", ref marker);
        s.Serialize("marker_icon", ref marker_icon);
        s.Serialize("points_icon", ref points_icon);
        s.Serialize("brand_icon", ref brand_icon);
        s.Serialize("min_points", ref min_points);
        s.SerializeTimestamp("expires_in", ref expires_in);
        s.Serialize("first_mission", ref first_mission_id);
        s.Serialize("intro", ref intro);
        s.SerializeList("factions", ref factionDatas);
        s.SerializeArray("rewards", ref rewards);

        // Systems are marked with the dispute faction only on the first read, so later updates do
        // not apply the override again.
        if (!_everSerialized) {
            _everSerialized = true;
            NavMap navMap = Account.Instance.character.navMap;
            for (int i = 0; i < systems.Count; ++i) {
                NavMap.System system = navMap.FindSystem(systems[i]);
                if (system != null) {
                    system.OverrideFaction("faction_dispute");
                }
            }
        }

        if (Changed != null) {
            Changed();
        }

        FactionData newLeader = GetLeader();
        // LeaderChanged needs a leader both before and after the read and compares them by
        // reference, so a first load with no prior factions never raises it.
        if (LeaderChanged != null && oldLeader != null && newLeader != null && oldLeader != newLeader) {
            LeaderChanged(newLeader);
        }
    }

    public History GetHistory() {
        for (int i = 0; i < Account.Instance.character.disputeHistories.Count; ++i) {
            History history = Account.Instance.character.disputeHistories[i];
            // Histories are matched by descId, not by the dispute's own id.
            if (history.id == descId) {
                return history;
            }
        }
        return null;
    }

    public void OpenUI(int focusQuestId = 0, Quest.MasteryLevel forceMasteryLevel = Quest.MasteryLevel.UNKNOWN) {
        // The map first pans to the marker; the dispute panel or the intro prompt opens only once
        // that pan completes.
        SectorMapPanel.Open().ToPoint(new Vector2(marker.x, marker.y)).OnComplete(() => {
            if (IsStarted()) {
                DisputePanel.Open(this, focusQuestId, forceMasteryLevel);
            } else {
                // A dispute that has not started first shows its intro speaker and text, and
                // confirming opens the same panel. The button reads "Engage" when the intro gives
                // no response text.
                MissionResponsePanel.ShowConfirm(new MissionResponsePanel.ConfirmContext() {
                    speakerImage = intro.portrait,
                    speakerName = intro.speaker_name,
                    text = intro.text,
                    confirmText = intro.response == null ? "Engage" : intro.response,
                    onConfirm = () => { DisputePanel.Open(this, focusQuestId, forceMasteryLevel); },
                    voiceOverBundle = intro.voice_over_bundle
                });
            }
        })
          .Show();
    }

    /// <summary>
    /// Set by the first Serialize; it guards the one-time marking of systems.
    /// </summary>
    private bool _everSerialized;
}
