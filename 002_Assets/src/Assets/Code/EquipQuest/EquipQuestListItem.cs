/*
 * Builds one row in an equipment source list: a quest, ship battle, conflict jackpot, shuttle
 * token or replicator entry that tells the player where an item comes from. A SetSource overload
 * or SetReplicateSource fills the labels and icons and picks an action delegate (_gotoSource)
 * together with the button text and lock state. The button then either passes these to a details
 * pane or runs the delegate directly. Every action that navigates away calls Follow, which raises
 * OnFollow so a host such as the source context can close itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EquipQuestListItem : MonoBehaviour {
    /// <summary>
    /// Raised by Follow just before this row navigates elsewhere; the context overload of SetSource
    /// subscribes the context's Close here.
    /// </summary>
    public event Action OnFollow;

    public WebSprite questIconImg;
    public TextMeshProUGUI questInfoTxt;
    public TextMeshProUGUI questNameTxt;
    public TextMeshProUGUI questDescriptionTxt;
    public Button actionBtn;
    public WebSprite questRewardIcon;
    public TextMeshProUGUI questEpisodeTxt;
    public TextMeshProUGUI actionTxt;
    public TextMeshProUGUI lockedTxt;
    public StarDisplay[] starDisplay;
    public GameObject starsObj;
    QuestContext _context;
    bool _locked;
    Dispute _sourceDispute;
    Mission _mainStoryMission;

    QuestDetailContainer _detailsPane;
    /// <summary>
    /// Action the row performs when followed; chosen by SetTokenSource, SetPlayOrShowMe or
    /// SetReplicateSource, and left null for source types none of them handle.
    /// </summary>
    Action _gotoSource;

    string _goText;
    string _lockedText;

    ItemSource.DisplayRec _displayRec;
    EquipmentArchetype _item;

    bool _isDispute;
    bool _placeDiscovered;
    bool _missionStarted;

    /// <summary>
    /// Resets the button text and lock state, then lets the type-specific setup overwrite them.
    /// SetRewardIcon runs last because it reads _locked, which SetTokenSource or ReplayQuest may
    /// have set. _displayRec must be assigned before UpdateStars, which reads the field rather than
    /// its argument.
    /// </summary>
    public void SetSource(EquipmentArchetype item, ItemSource.DisplayRec display, QuestContext context, QuestDetailContainer detailsPanel) {
        _item = item;
        _displayRec = display;
        _context = context;
        _detailsPane = detailsPanel;

        _goText = LanguageManager.Get("Locked");
        _locked = false;
        _lockedText = string.Empty;

        if (display.source.type == ItemSource.Type.ShuttleToken) {
            SetTokenSource (display.source as ItemSource.TokenSource);
        } else if (display.source.type == ItemSource.Type.Quest || display.source.type == ItemSource.Type.ShipBattle || display.source.type == ItemSource.Type.ConflictJackpot) {   
            UpdateStars (display);
            ReplayQuest (display);
        }

        SetRewardIcon (display.source.type);
       
        actionBtn.onClick.AddListener(PopulateDetailsGroup);
    }

    /// <summary>
    /// Builds a one-element list so the shared display preparation can be reused, then calls the
    /// main overload with no item and no details pane. PopulateDetailsGroup therefore falls through
    /// to running _gotoSource directly. The action and locked labels are written here because the
    /// main overload only computes them.
    /// </summary>
    public void SetSource(ItemSource source, ItemSourceContext sourceContext) {
        OnFollow += sourceContext.Close;
        ItemSource.PrepareSourceListForDisplay(new System.Collections.Generic.List<ItemSource> { source }, displays => {
            SetSource(null, displays[0], sourceContext.CreateConflictContext(), null);
            actionTxt.text = _goText;
            if (lockedTxt != null) {
                lockedTxt.text = _lockedText;
            }
        });
    }

    /// <summary>
    /// The lock icon wins over the source type, so a locked jackpot still shows the lock.
    /// </summary>
    public void SetRewardIcon(ItemSource.Type type) {
        if (_locked) {
            questRewardIcon.ImageRef = new ImageRef ("lock_icon", "atlas_stt_icons_info");
        } else if (type == ItemSource.Type.ConflictJackpot) {
            questRewardIcon.ImageRef = new ImageRef ("loot_crate_open", "atlas_stt_icons_info");
        } else {
            questRewardIcon.ImageRef = new ImageRef ("reward_consumable_icon", "atlas_stt_icons_info");
        }
    }

    /// <summary>
    /// With a details pane, the computed action, texts and lock flag are handed over and nothing
    /// runs yet; without one, the click triggers the action immediately.
    /// </summary>
    public void PopulateDetailsGroup() {
        actionBtn.Select ();

        if (_detailsPane) {
            _detailsPane.ChangeDisplayWithQuestData(_item, _displayRec, _gotoSource, _locked, _goText, _lockedText);
        } else if (_gotoSource != null) {
            _gotoSource();
        }
    }
    /// <summary>
    /// Hides the stars and points both _gotoSource and the button itself at GoReplicate, so the
    /// button replicates even though it never goes through PopulateDetailsGroup.
    /// </summary>
    public void SetReplicateSource(EquipmentArchetype archetype, QuestContext context) {
        starsObj.SetActive (false);

        _item = archetype;
        _context = context;

        actionTxt.text = LanguageManager.Get ("ReplicateAction");
        questNameTxt.text = LanguageManager.Get ("ReplicateAction");
        questInfoTxt.text = string.Empty;
        questDescriptionTxt.text = string.Empty;
        _gotoSource = GoReplicate;
        questIconImg.ImageRef = new ImageRef("sb_hull_repair", "atlas_stt_icons_info");

        actionBtn.onClick.AddListener (GoReplicate);
    }
    void GoReplicate() {
        // Follow is passed to the permission check as well, and on success Follow runs before the
        // replicator opens, so the host closes first.
        if (ReplicatorPanel.CheckIfReplicationAllowed(Follow)) {
            Follow ();
            ReplicatorPanel.Open (_item, _context);
        }
    }
    void SetTokenSource(ItemSource.TokenSource source) {
        questIconImg.ImageRef = new ImageRef("shuttle_icon", "atlas_stt_icons_info");
        questEpisodeTxt.text = LanguageManager.Get("ShuttleToken");

        questNameTxt.text = source.name;

        // A player holding tokens can redeem one at once; without tokens the row is locked and
        // offers to lead them to the faction store instead.
        if (source.HasTokens)
        {
            _goText = LanguageManager.Get("Engage");
            _lockedText = string.Empty;
            _gotoSource = RedeemToken;
        }
        else
        {
            _goText = LanguageManager.Get("ShowMe");
            _lockedText = LanguageManager.Get("NoFactionTransmission");
            _locked = true;
            _gotoSource = ShowTokenSource;
        }
    }
    void UpdateStars(ItemSource.DisplayRec display) {
        starsObj.SetActive(true);
        var source = display.source as ItemSource.QuestSource;
        // Star count comes from the quest overview for this source's mastery, capped by the number
        // of star widgets; with no overview no stars show. Example: with 3 widgets and a count of
        // 2, indices 0 and 1 are active and index 2 is hidden.
        int starsToDisplay = _displayRec.questOverview != null ? _displayRec.questOverview.Stars(source.mastery, starDisplay.Length) : 0;

        for (int i = 0; i < starDisplay.Length; i++) {
            starDisplay[i].SetActive(i < starsToDisplay);
        }
    }
    /// <summary>
    /// Chooses between three outcomes: hide the row when the quest's place is unknown or there is
    /// no overview, lock it when its mission hasn't started, or let SetPlayOrShowMe pick the
    /// action. Main-story quests and dispute quests differ in how the episode label is found.
    /// </summary>
    void ReplayQuest(ItemSource.DisplayRec display) {
        ItemSource.QuestSource source = display.source as ItemSource.QuestSource;

        questNameTxt.text = source.name;
        questInfoTxt.text = LanguageManager.Get (source.type.ToString ());
        if (display.source.type == ItemSource.Type.ShipBattle) {
            questIconImg.ImageRef = new ImageRef ("ship_icon", "atlas_stt_icons_info");
        } else {
            questIconImg.ImageRef = new ImageRef ("starfleet_icon", "atlas_stt_icons_info");
        }

        Dispute.History history = source.DisputeHistory;
        _placeDiscovered = !source.PlaceUnknown && display.questOverview != null;
        // A dispute id of -1 marks a main-story quest rather than a dispute.
        _isDispute = source.dispute != -1;

        questNameTxt.text = source.name;
        if (!_placeDiscovered) {
            gameObject.SetActive(false);
        } else if (!_isDispute) {
            _mainStoryMission = display.mission;
            if (display.mission.state == Mission.State.Unstarted) {
                _locked = true;
                _lockedText = LanguageManager.Get("DisputeUndiscovered");
                questEpisodeTxt.text = _lockedText;
            } else {
                questEpisodeTxt.text = display.mission.episode_title;
                questNameTxt.text = source.name;
                SetPlayOrShowMe(display, source);
            }
        } else {
            _sourceDispute = source.Dispute;
            _mainStoryMission = display.mission;

            // Unlike the main-story branch, a dispute quest may have no mission; that case counts
            // as not started.
            _missionStarted = display.mission != null && display.mission.state != Mission.State.Unstarted;

            if (!_missionStarted) {
                // A completed dispute whose mission never started is hidden. The row is still
                // marked locked below, so its state stays consistent if it is shown again.
                if (history != null && history.completed) {
                    gameObject.SetActive(false);
                }
                _locked = true;
                questEpisodeTxt.text = _lockedText = LanguageManager.Get("DisputeUndiscovered");
            } else {
                // Without dispute history, or when history has no episode (-1), the mission's own
                // episode title is used; otherwise a localized "episode N" label.
                if (history == null || history.episode == -1) {
                    questEpisodeTxt.text = display.mission.episode_title; 
                } else {
                    questEpisodeTxt.text = LanguageManager.Get("EpisodeN", history.episode);
                }

                SetPlayOrShowMe(display, source);
            }
        }
    }
    void Follow() {
        if (OnFollow != null) {
            OnFollow ();
        }
    }
    void GotoMission() {
        // Engage action: opens the quest popup at the source's mastery level instead of starting
        // the quest outright.
        ShowQuestPopup (_displayRec.questOverview, (_displayRec.source as ItemSource.QuestSource).mastery);
    }
    void ShowMission() {
        Follow ();
        ItemSource.QuestSource source = _displayRec.source as ItemSource.QuestSource;
        // The dispute is preferred over the main-story mission; if neither was recorded, only
        // Follow runs.
        if (_sourceDispute != null) {
            DisputePanel.Open(_sourceDispute, source.id, source.mastery);
        } else if (_mainStoryMission != null) {
            DisputePanel.Open(_mainStoryMission, source.id, source.mastery);
        }
    }
    void SetPlayOrShowMe(ItemSource.DisplayRec display, ItemSource.QuestSource source) {
        // Two lock levels exist. If the whole quest is locked or missing, the row is marked
        // locked. If only the requested mastery level is locked, the row offers "ShowMe" with a
        // locked message, but _locked stays false, so the reward icon is not the lock.
        if (display.questOverview != null && !display.questOverview.locked) {
            bool locked = display.questOverview.masteryLevels[(int)source.mastery].locked;
            if (locked) {
                _goText = LanguageManager.Get("ShowMe");
                _lockedText = LanguageManager.Get("QuestLocked");
                _gotoSource = ShowMission;
            } else {
                _goText = LanguageManager.Get("Engage");
                _gotoSource = GotoMission;
            }
        } else {
            _goText = LanguageManager.Get("ShowMe");
            _lockedText = LanguageManager.Get("UndiscoveredMission");
            _locked = true;
            _gotoSource = ShowMission;
        }
    }
    private void ShowQuestPopup(Timeline.ReplayableQuest quest, Quest.MasteryLevel mastery) {
        // Copied into a local so the warp-complete callback resumes the context captured when the
        // popup opened.
        QuestContext context = _context;
        var builder = QuestPopup.Build()
            .CurrentQuest(quest)
            .State(TimelineQuestItem.QuestState.complete)
            .MasteryLevel(mastery);

        // Choosing the quest closes the host and then travels if needed before replaying. A warp
        // closes the popup and host, and the context resumes only once the warp completes.
        builder.OnSelected(fullQuest =>
        {
            Follow();
            TravelToAndReplayQuest(fullQuest, mastery);
        });

        builder.OnWarp(() =>
        {
            UIMgr.Instance.ClosePanel<QuestPopup>();
            Follow ();
        });

        builder.OnWarpComplete(() =>
        {
            context.Resume();
        });
        
        builder.Show();
    }
    void TravelToAndReplayQuest(Quest fullQuest, Quest.MasteryLevel mastery) {
        // Replays immediately when the quest can be opened anywhere or the character is already at
        // its place. Otherwise the replay is queued to run after travel finishes, and navigation
        // failures go to the standard error handler.
        if (fullQuest.AllowOpenAnywhere() || Account.Instance.character.location.place == fullQuest.placeSymbol) {
            ReplayQuest (fullQuest, mastery);
        }
        else {
            MissionMessages.NavigateToPlace(fullQuest.placeSymbol, response =>
            {
                HUD.SetActionPendingTravel(() =>
                    {
                        ReplayQuest(fullQuest, mastery);
                });
            }, ErrorPanel.DoStandardError);
        }
    }
    void ReplayQuest(Quest fullQuest, Quest.MasteryLevel mastery) {
        // Only conflict and ship-battle quests open a UI; any other quest type does nothing here.
        switch (fullQuest.type) {
            case Quest.QuestType.ConflictQuest:
                ((Conflict.ConflictQuest) fullQuest).OpenUI(_context, mastery);
            break;

            case Quest.QuestType.ShipBattleQuest:
                ShipBattleStartPanel.OpenForQuest((Quest.ShipBattleQuest) fullQuest, _context, false, mastery);
            break;
        }
    }
    void ShowTokenSource() {
        ConfigFromServer cfg = ConfigFromServer.Instance;
        // Nothing happens if the server config has no token with this source id.
        Token token = cfg.GetTokenInfo(_displayRec.source.id);
        if(token != null) {
            Faction f = Account.Instance.character.FindFactionById(token.factionId);

            Faction locationFaction = Account.Instance.character.GetFactionForCurrentLocation();
            // If the character already stands in the token's faction location and it has a shop
            // layout, the faction storefront opens directly. Otherwise the player is asked to
            // travel to the faction's home place.
            if (locationFaction != null && locationFaction.id == f.id && locationFaction.shop_layout != null)
            {
                Follow();

                cfg.platform.commerce.ReplaceStorefront("faction", locationFaction.shop_layout);
                UIMgr.Instance.GotoPanel(typeof(FactionStorePanel));
            }
            else
            {
                string text = LanguageManager.Get("FactionCenterTravelWarning");
                TravelConfirmationPopup.Build()
                    .Text(text)
                    .Destination(f.FindHomePlace())
                    .OnComplete(success =>
                    {
                        // A declined travel leaves the row's host open. An accepted one closes it
                        // and queues a store-button highlight for when the travel completes.
                        if (success)
                        {
                            HUD.SetActionPendingTravel(() =>
                            {
                                // pop the storefront button
                                var hud = UIMgr.Instance.FindPanel<HUD>();
                                hud.factionStoreBtn.EnableFactionShopHighlight(true);
                            });
                            Follow();
                        }
                    })
                    .Show();
            }
        }
    }
    void RedeemToken() {
        // Redeems from the smallest stack of this token; with none in inventory the click does
        // nothing.
        Item item = Account.Instance.character.FindSmallestStack(_displayRec.source.id);
        
        if (item == null) {
            return;
        }
        // The UI stays locked for the server round trip. On success this callback clears the lock,
        // closes the host and shows the shuttle named in the response. The error path goes to
        // ErrorPanel.DoStandardErrorUnlockUI instead of this callback.
        UIMgr.Instance.IsUILocked = true;
        ShuttleMessages.RedeemToken(item.id,
            delegate (NetMsg.Response response) {
                UIMgr.Instance.IsUILocked = false;
                Follow();

                var r = new Shuttle.RedeemTokenResponse();
                response.DeserializeInto("shuttle", r);

                Shuttle s = NetMsg.GetInstanceById<Shuttle>(r.shuttle_id);

                ShuttlePanel.Show(s);

            }, ErrorPanel.DoStandardErrorUnlockUI);
    }
    public static void AddCheatOption(RectTransform root, EquipQuestListItem prefab, Action onClick) {
        // Only added when the character's item god mode is nonzero; otherwise no row is created.
        if (Account.Instance.character.itemGodMode != 0) {
            var newItem = GameObject.Instantiate(prefab);
            // Passing false keeps the prefab's local layout values under the new parent instead of
            // preserving its world position.
            newItem.transform.SetParent(root, false);

            newItem.questNameTxt.text = "Cheat It To Me";
            newItem.questDescriptionTxt.text = "Give item via a cheat";
            newItem.actionTxt.text = "Cheat!";
            newItem.actionBtn.onClick.AddListener(() => {
                onClick();
            });
        }
    }
}
