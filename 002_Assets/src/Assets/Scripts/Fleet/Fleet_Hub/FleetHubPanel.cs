/*
 * Drives the full-screen fleet hub, which shows one of two states depending on whether the account
 * is in a fleet. The first is an intro area for finding, auto-joining or creating a fleet; the
 * second is an activity area with the fleet name, message of the day, members, settings and
 * leaderboard. OnEnter wires button listeners, configures the enrollment, icon and minimum-level
 * flippers, and then calls CheckFleetStatus, which the join, create, leave, disband and refresh
 * callbacks call again to rebuild the view. Server requests go through FleetMessages, and most of
 * them lock the UI until a callback unlocks it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;

public class FleetHubPanel : UIPanel
{
    /// <summary>
    /// Places this panel on the UI manager's full-screen layer.
    /// </summary>
    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    #region Inspector Variables
    public WebSprite bgSprite;

    [Header("Join/Create Fleet")]
    public GameObject fleetHubIntroContainer;
    public GameObject fleetPromoContainer;
    public GameObject createAndJoinContainer;
    public WebSprite promoSprite;
    public Button autoJoinBtn;
    public Button showFleetJoinStateBtn;
    public Button openPromoBtn;
    public Button closeIntroBtn;
    public Button filterAllBtn;
    public Button filterOpenBtn;
    public Button searchBtn;
    public FleetHubListBoxPrefab fleetListBoxPrefab;
    public Button createFleetBtn;
    public RectTransform fleetListRoot;
    public Text fleetSearchInput;
    public Text fleetSearchInputPlaceholder;
    public Text fleetCreateNameInput;
    public Text fleetCreateNameInputPlaceholder;
    public InputField fleetCreateNameInputComp;
    public TextMeshProUGUI fleetNameAvail;
    /// <summary>
    /// Minimum level for a new fleet. It is always a multiple of ten because ChangeMinLevel
    /// multiplies the level flipper index by ten; 0 corresponds to the "none" option.
    /// </summary>
    private int _minLevel = 0;
    /// <summary>
    /// Icon index picked on the icon flipper; it is sent as a string when a fleet is created.
    /// </summary>
    private int _icon = 0;
    /// <summary>
    /// Set while the management popup is open and cleared by CloseManageFleet; CloseInvite reads it
    /// to decide whether to reopen that popup.
    /// </summary>
    private bool cameFromManageFleet;
    /// <summary>
    /// Cached message of the day, filled by GetDetails and SubmitMotd and copied into the edit
    /// field by EditMotd.
    /// </summary>
    private string _motd;

    public FleetHubSearchableList fleetHubSearchableList;

    public GenericListLeftRightFlipper fleetEnrollmentFlipper;
    public GenericListLeftRightFlipper fleetLevelRestrictionFlipper;
    public GenericListLeftRightFlipper fleetIconFlipper;

    [Header("Fleet Activities")]
    public GameObject fleetHubActivityContainer;
    public GameObject fleetHubActivitySubContainer;

    [Header("Header")]
    public Button closeBtn;

    public Button leaveFleetBtn;
    public TextMeshProUGUI leaveFleetBtnText;
    public TopHudBar topHudBar;
    public TextMeshProUGUI inFleetHeaderTxt;
    public TextMeshProUGUI outOfFleetHeaderTxt;
    public WebSprite fleetFactionIcon;

    #region Pnl0
    [Header("Left Panel - Fixed")]
    public TextMeshProUGUI fleetName;

    public TextMeshProUGUI fleetRank;
    public Button writeMOTDBtn;
    public TextMeshProUGUI motdText;
    public Button fleetInfoBtn;
    public Button fleetMgmtBtn;
    public WebSprite fleetSplashImg;
    public CrewAvatarDisplay admiralAvatar;

    /// <summary>
    /// Enrollment type last confirmed by a successful SetFleetEnrollment request; GetFleetType
    /// returns this value.
    /// </summary>
    private Fleet.FleetType _actualFleetType = Fleet.FleetType.OPEN;
    /// <summary>
    /// Enrollment type currently chosen on the flippers, which can differ from _actualFleetType
    /// until a change request succeeds; CreateFleet also sends it.
    /// </summary>
    private Fleet.FleetType _fleetType = Fleet.FleetType.OPEN;
    #endregion Pnl0

    [Header("Modules")]
    public FleetActivitiesModule fleetActivitiesModule;

    public FleetMemberActivityModule fleetMemberActivityModule;
    public FleetSettingsModule fleetSettingsModule;
    public FleetLeaderboardModule fleetLeaderboardModule;

    [SerializeField] private Game.Fleet.FleetLeaderboardModuleV2 _fleetLeaderboardModuleV2 = null;

    [Header("Module: Find Squadron")]
    public Button squadModuleInfoBtn;

    [Header("Squadron Management Popups:")]
    public SquadronCreatePopup squadronCreatePopup;

    public SquadronSettingsPopup squadronSettingsPopup;

    [Header("MOTD Popup")]
    public CanvasGroup motdPopup;

    public Button closeMotdBtn;
    public Button submitMotdBtn;
    public InputField motdField;
    public Text motdFieldPlaceholder;
    public WebSprite squadronSplashImg;

    [Header("Fleet Info Popup")]
    public CanvasGroup fleetInfoPopup;

    public GameObject guestViewContainer;
    public Button guestJoinBtn;
    public TextMeshProUGUI guestJoinRequestTxt;
    public Button guestBackBtn;

    [Header("Invite Member Popup")]
    public CanvasGroup fleetInviteMemberPopup;

    public Text fleetInviteMemberInput;
    public Text fleetInviteMemberInputPlaceholder;
    public Button fleetInviteMemberInviteBtn;
    public Button fleetInviteMemberCloseBtn;
    public TextMeshProUGUI fleetInviteMemberNote;

    [Header("Fleet Management Popup")]
    public CanvasGroup fleetManagePopup;
    public Button mgmtInviteBtn;
    public GenericListLeftRightFlipper mgmtEnrollmentFlipper;
    public Button mgmtCloseBtn;
    public Button mgmtChangeBtn;
    public GameObject actionsLeader;
    public GameObject actionsAnyMember;

    [Header("Squadron AddMember Popup")]
    public CanvasGroup squadAddMemberPopup;
    public Button squadAddMemberCloseBtn;

    [Header("Starbase")]
    public Button starbaseBtn;
    public TextMeshProUGUI starbaseLevelTxt;
    public GameObject starbaseGroup;
    public GameObject starbase3DModel;
    #endregion Inspector Variables

    /// <summary>
    /// Finds the sibling modules, picks a leaderboard version, registers listeners and flipper
    /// data, then settles the in-fleet or out-of-fleet view through CheckFleetStatus. That call
    /// must come last because it uses fleetSettingsModule, which is found here.
    /// </summary>
    protected override void OnEnter()
    {
        base.OnEnter();

        // The settings and leaderboard modules are looked up under the same parent as the member
        // activity module, overwriting any inspector values. The leaderboard lookups pass true so
        // that inactive objects are found too.
        Transform commonActivityContainer = fleetMemberActivityModule.transform.parent;
        fleetSettingsModule = commonActivityContainer.GetComponentInChildren<FleetSettingsModule>();
        fleetLeaderboardModule = commonActivityContainer.GetComponentInChildren<FleetLeaderboardModule>(true);
        _fleetLeaderboardModuleV2 = commonActivityContainer.GetComponentInChildren<Game.Fleet.FleetLeaderboardModuleV2>(true);

        // Only one leaderboard version is shown and populated; the other is deactivated so both
        // never appear together.
        if (Account.Instance.environment.useV2FleetLeaderboardModule)
        {
            _fleetLeaderboardModuleV2.gameObject.SetActive(true);
            fleetLeaderboardModule.gameObject.SetActive(false);

            _fleetLeaderboardModuleV2.Populate();
        }
        else
        {
            _fleetLeaderboardModuleV2.gameObject.SetActive(false);
            fleetLeaderboardModule.gameObject.SetActive(true);

            fleetLeaderboardModule.Populate();
        }

        // OnExit removes each listener added below; without that, re-entering the panel would
        // stack duplicate handlers on the same buttons.
        topHudBar.Open(true);
        closeBtn.onClick.AddListener(Close);
        closeIntroBtn.onClick.AddListener(Close);
        writeMOTDBtn.onClick.AddListener(EditMotd);
        closeMotdBtn.onClick.AddListener(CloseMotd);
        submitMotdBtn.onClick.AddListener(SubmitMotd);
        autoJoinBtn.onClick.AddListener(ConfirmAutoJoin);

        fleetMgmtBtn.onClick.AddListener(ManageFleet);

        // When starbases are disabled, the starbase group and 3D model are hidden, but the button
        // listener is still registered below.
        if (!Account.Instance.environment.starbaseEnabled)
        {
            starbaseGroup.SetActive(false);
            starbase3DModel.SetActive(false);
        }
        starbaseBtn.onClick.AddListener(ToStarbase);
        createFleetBtn.onClick.AddListener(CreateFleet);
        createFleetBtn.interactable = true;
        openPromoBtn.gameObject.SetActive(false);
        // Any edit to the name clears the availability message left by a previous failed
        // CreateFleet.
        fleetCreateNameInputComp.onValueChanged.AddListener(InvalidateFleetName);
        fleetNameAvail.text = string.Empty;
        // The lambda reads the search text at click time, so the search uses whatever the field
        // holds when the button is pressed.
        searchBtn.onClick.AddListener(() => fleetHubSearchableList.DoSearch(fleetSearchInput.text));

        fleetCreateNameInputPlaceholder.text = LanguageManager.Get("EnterText");
        motdFieldPlaceholder.text = LanguageManager.Get("setmotd");

        // Set Images
        bgSprite.ImageRef = new ImageRef("fleet/fleet_hub/fleet_hub_bg_2");
        fleetSplashImg.ImageRef = new ImageRef("fleet/fleet_hub/fleet_hub_starbase");

        // Deal with disabling parts based on control
        if (Account.Instance.environment.fleetActivitiesEnabled)
        {
            fleetActivitiesModule.gameObject.SetActive(true);
        }
        else
        {
            fleetActivitiesModule.gameObject.SetActive(false);
        }

        // Set Fleet Info Flippers
        string[] optionNames =
        {
            LanguageManager.Get("fleetOptionsInfoRestricted"),
            LanguageManager.Get("fleetOptionsInfoOpen"),
            LanguageManager.Get("fleetOptionsInfoClosed")
        };
        string[] optionDescs =
        {
            LanguageManager.Get("fleetOptionsDescRestricted"),
            LanguageManager.Get("fleetOptionsDescOpen"),
            LanguageManager.Get("fleetOptionsDescClosed")
        };
        // The option arrays must follow the numeric order of Fleet.FleetType, because
        // SetFleetOptions casts the flipper index straight to that enum. Both enrollment flippers
        // share the same data and callback so they stay in step.
        fleetEnrollmentFlipper.SetData(optionNames, onValueChanged: SetFleetOptions, OptionDescriptions: optionDescs, allowLooping: false).Value = (int)_fleetType;
        mgmtEnrollmentFlipper.SetData(optionNames, onValueChanged: SetFleetOptions, OptionDescriptions: optionDescs, allowLooping: false).Value = (int)_fleetType;

        // The icon flipper starts at index 0, matching the initial _icon value of 0.
        fleetIconFlipper.SetData(null, IconOptions: Fleet.BasicFleetInfo.GetIconOptions(), onValueChanged: ChangeIconIndex).Value = 0;
        // Starts at _minLevel / 10, which is 0 on first entry and selects the "none" option.
        fleetLevelRestrictionFlipper.SetData(CreateLevelOptions(), onValueChanged: ChangeMinLevel).Value = (_minLevel / 10);

        CheckFleetStatus();
    }

    /// <summary>
    /// Asks for confirmation; DoAutoJoin sends the request only on confirm.
    /// </summary>
    private void ConfirmAutoJoin()
    {
        ConfirmationPopupPanel.Build()
               .TTitle("FleetAutoJoin").TMessage("FleetAutoJoinMsg")
                         .UseBigConfirm(false)
               .OnConfirm(
                         () =>
                         {
                             DoAutoJoin();
                         }
               )
               .Show();
    }

    private void DoAutoJoin()
    {
        // The UI stays locked until AutoJoinSuccess or the standard error handler unlocks it.
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.AutoJoin(AutoJoinSuccess, ErrorPanel.DoStandardErrorUnlockUI);
    }

    /// <summary>
    /// Unlocks the UI, rebuilds the hub for the new membership and records the fleet-joined
    /// tracking event.
    /// </summary>
    private void AutoJoinSuccess(NetMsg.Response r)
    {
        UIMgr.Instance.IsUILocked = false;
        CheckFleetStatus();
        AppsFlyerDelegate.TrackFleetJoined();
    }

    /// <summary>
    /// Converts a flipper index to a level. For example, index 3 gives 30, and index 0 ("none")
    /// gives 0.
    /// </summary>
    private void ChangeMinLevel(int val)
    {
        _minLevel = val * 10;
    }

    private void ChangeIconIndex(int newIcon)
    {
        _icon = newIcon;
    }

    /// <summary>
    /// Returns the fleet minimum level restriction options possible based on the player's level.
    /// </summary>
    /// <returns>The list of restriction options</returns>
    public static string[] CreateLevelOptions()
    {
        // Index 0 is always "none", so each list index lines up with the val * 10 conversion in
        // ChangeMinLevel.
        List<string> list = new List<string>() { "none" };
        int curLevel = Account.Instance.character.level;
        // Integer division gives the number of whole tens reached. For example, level 37 gives 3,
        // so the list becomes "none", "10", "20", "30"; a level below 10 yields only "none".
        curLevel = curLevel / 10;
        for (int i = 0; i < curLevel; i++)
        {
            list.Add(((i + 1) * 10).ToString());
        }

        return list.ToArray();
    }

    private void ToStarbase()
    {
        UIMgr.Instance.GotoPanel(typeof(StarbaseMainPanel));
    }

    /// <summary>
    /// Undoes the registrations from OnEnter and also clears the promo and join-state listeners
    /// that CheckFleetStatus adds. It then tears down the activities module and the search list
    /// before the base exit runs.
    /// </summary>
    protected override void OnExit()
    {
        topHudBar.Close();
        closeBtn.onClick.RemoveAllListeners();
        closeIntroBtn.onClick.RemoveAllListeners();
        writeMOTDBtn.onClick.RemoveAllListeners();
        closeMotdBtn.onClick.RemoveAllListeners();
        submitMotdBtn.onClick.RemoveAllListeners();
        autoJoinBtn.onClick.RemoveAllListeners();
        createFleetBtn.onClick.RemoveAllListeners();
        fleetCreateNameInputComp.onValueChanged.RemoveAllListeners();
        fleetMgmtBtn.onClick.RemoveAllListeners();
        searchBtn.onClick.RemoveAllListeners();
        showFleetJoinStateBtn.onClick.RemoveAllListeners();
        openPromoBtn.onClick.RemoveAllListeners();
        starbaseBtn.onClick.RemoveAllListeners();
        fleetActivitiesModule.TearDown();
        fleetHubSearchableList.Cleanup();

        base.OnExit();
    }

    #region
    /// <summary>
    /// Check whether the player is already in a fleet or not,
    /// and show the appropriate panel.
    /// </summary>
    public void CheckFleetStatus()
    {
        // Listeners are cleared first because this method runs again after each membership change;
        // otherwise the leave, promo and join-state buttons would collect duplicate handlers.
        leaveFleetBtn.onClick.RemoveAllListeners();
        openPromoBtn.onClick.RemoveAllListeners();
        showFleetJoinStateBtn.onClick.RemoveAllListeners();
        fleetHubSearchableList.Cleanup();

        // In-fleet branch: hides the intro, shows the activity area and fills it from
        // Account.Instance.fleetInfo.
        if (Account.Instance.InFleet())
        {
            fleetSearchInputPlaceholder.text = LanguageManager.Get("FleetSearchPlayerName");
            Fleet.FleetInfo f = Account.Instance.fleetInfo;
            starbaseLevelTxt.text = LanguageManager.Get("FleetStarbaseLevel", f.starbaseLevel.ToString());
            fleetFactionIcon.ImageRef = f.GetIconRef();
            fleetHubIntroContainer.SetActive(false);
            fleetHubActivityContainer.SetActive(true);
            fleetHubActivitySubContainer.SetActive(true);
            fleetSettingsModule.Set();

            fleetName.text = f.fleetName.ToString();
            leaveFleetBtn.gameObject.SetActive(true);
            // Leaders get the message-of-the-day button, the leader actions and a Disband action
            // on the leave button. Other members get a Leave action instead, with the leader
            // actions hidden.
            if (Account.Instance.IsFleetLeader())
            {
                writeMOTDBtn.gameObject.SetActive(true);
                leaveFleetBtnText.text = LanguageManager.Get("FleetV2Disband");
                leaveFleetBtn.onClick.AddListener(ConfirmDisbandFleet);

                actionsLeader.gameObject.SetActive(true);
            }
            else
            {
                writeMOTDBtn.gameObject.SetActive(false);
                leaveFleetBtnText.text = LanguageManager.Get("FleetV2Leave");
                leaveFleetBtn.onClick.AddListener(ConfirmLeaveFleet);

                actionsLeader.gameObject.SetActive(false);
            }

            // Members and details are requested asynchronously; GetDetails fills the settings
            // module and message of the day when its response arrives.
            fleetMemberActivityModule.GetMembers();
            GetDetails();

            if (Account.Instance.environment.fleetActivitiesEnabled)
            {
                fleetActivitiesModule.SetupActivities();
            }
        }
        else
        {
            // Out-of-fleet branch: clears the activities, prepares the promo and join list, and
            // then chooses whether to show the promo or the list.
            fleetSearchInputPlaceholder.text = LanguageManager.Get("FleetSearchFleetName");

            // Set Up Fleet Activities
            fleetActivitiesModule.TearDown();
            promoSprite.ImageRef = new ImageRef("crew_full_body/cm_picard_formal_full");
            openPromoBtn.onClick.AddListener(OpenPromo);

            // Puts the list into join mode before either the invite list or the fleet list is
            // shown.
            fleetHubSearchableList.SetJoinState();
            showFleetJoinStateBtn.onClick.AddListener(showFleetJoinState);

            leaveFleetBtn.gameObject.SetActive(false);
            fleetHubIntroContainer.SetActive(true);
            fleetHubActivityContainer.SetActive(false);

            // Invite Status Check
            if (Account.Instance.fleetInviteCounts.received > 0)
            {
                // Pending invites skip the promo and open the list directly on the fleets that
                // invited the player.
                fleetPromoContainer.SetActive(false);
                createAndJoinContainer.SetActive(true);
                openPromoBtn.gameObject.SetActive(true);

                fleetHubSearchableList.ViewFleetsThatInvitedMe();
                // Returns early so the promo container settings below don't override the invite
                // view.
                return;
            }

            // With no invites, the promo is shown, and showFleetJoinStateBtn leads to the fleet
            // list.
            fleetPromoContainer.SetActive(true);
            createAndJoinContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Switches from the promo to the fleet list, passing an empty search string to ListFleets, and
    /// reveals the button that returns to the promo.
    /// </summary>
    private void showFleetJoinState()
    {
        fleetHubSearchableList.SetJoinState();
        fleetHubSearchableList.ListFleets(string.Empty);

        fleetPromoContainer.SetActive(false);
        createAndJoinContainer.SetActive(true);
        openPromoBtn.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reverse of showFleetJoinState: shows the promo again and hides the button that opens it.
    /// </summary>
    private void OpenPromo()
    {
        fleetPromoContainer.SetActive(true);
        createAndJoinContainer.SetActive(false);
        openPromoBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Re-pull the fleet info from the server.
    /// </summary>
    public void ResetFleetData()
    {
        // The UI stays locked until the refresh callback rebuilds the hub; only a success callback
        // is passed here.
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.RefreshFleet(
            (r) =>
            {
                CheckFleetStatus();
                UIMgr.Instance.IsUILocked = false;
            }
        );
    }

    private void GetDetails()
    {
        long id = Account.Instance.GetFleetId();
        // Clears the message of the day first so that text from an earlier fleet isn't shown while
        // the request is pending or after it fails.
        motdText.text = _motd = string.Empty;
        // An id of 0 or less sends no request and leaves the fields empty.
        if (id > 0)
        {
            FleetMessages.GetFleetDetails(
                id,
                (response) =>
                {
                    Fleet.GetFleetAndSquadResponse message = new Fleet.GetFleetAndSquadResponse();
                    response.DeserializeInto(message);
                    if (message.fleetInfo != null)
                    {
                        fleetSettingsModule.SetDetails(message.fleetInfo);
                        // A null motd leaves the empty text set above in place.
                        if (message.fleetInfo.motd != null)
                        {
                            motdText.text = _motd = message.fleetInfo.motd;
                        }
                    }
                },
                ErrorPanel.DoStandardErrorUnlockUI
            );
        }
    }

    private void CloseMotd()
    {
        this.motdPopup.gameObject.SetActive(false);
    }

    private void EditMotd()
    {
        // Pre-fills the editor with the cached message so the leader edits the current text.
        this.motdField.text = _motd;
        this.motdPopup.gameObject.SetActive(true);
    }

    private void SubmitMotd()
    {
        // The cache is updated before the request, so the success callback displays exactly the
        // text that was sent.
        _motd = this.motdField.text;

        UIMgr.Instance.IsUILocked = true;
        FleetMessages.SetMotd(
            Account.Instance.fleetInfo.fleetID,
            _motd,
            (a) =>
            {
                UIMgr.Instance.IsUILocked = false;

                this.motdText.text = _motd;
                this.motdPopup.gameObject.SetActive(false);
            },
            ErrorPanel.DoStandardErrorUnlockUI
        );
    }

    #endregion  Server Callbacks

    /// <summary>
    /// Asks for confirmation; LeaveFleet runs only on confirm.
    /// </summary>
    public void ConfirmLeaveFleet()
    {
        ConfirmationPopupPanel.Build()
               .TTitle("FleetLeaveTitle").TMessage("FleetLeaveMsg")
                         .UseBigConfirm(false)
               .OnConfirm(
                         () =>
                         {
                             LeaveFleet();
                         }
               )
               .Show();
    }

    private void LeaveFleet()
    {
        // Closes the management popup first, which also removes its listeners and clears
        // cameFromManageFleet.
        CloseManageFleet();

        // Leaving is sent as a KickOrLeave of the player's own dbid from their fleet; on success
        // the hub is rebuilt through CheckFleetStatus.
        FleetMessages.KickOrLeave(
            Account.Instance.fleetInfo.fleetID,
            Account.Instance.dbid,
            (a) =>
            {
                CheckFleetStatus();
            },
            ErrorPanel.DoStandardErrorUnlockUI
        );
    }

    /// <summary>
    /// Disbanding needs two confirmations: this one, and a second one with an extra message in
    /// ConfirmDisbandFleetSquad.
    /// </summary>
    public void ConfirmDisbandFleet()
    {
        ConfirmationPopupPanel.Build()
               .TTitle("FleetDisbandTitle").TMessage("FleetDisbandMsg")
                         .UseBigConfirm(false)
               .OnConfirm(
                         () =>
                         {
                             ConfirmDisbandFleetSquad();
                         }
               )
               .Show();
    }

    private void ConfirmDisbandFleetSquad()
    {
        ConfirmationPopupPanel.Build()
               .TTitle("FleetDisbandTitle").TMessage("FleetDisbandMsgExtra")
                         .UseBigConfirm(false)
               .OnConfirm(
                         () =>
                         {
                             DisbandFleet();
                         }
               )
               .Show();
    }

    private void DisbandFleet()
    {
        // Same order as LeaveFleet: the management popup closes before the request is sent.
        CloseManageFleet();
        FleetMessages.DisbandFleet(
            Account.Instance.fleetInfo.fleetID,
            (a) =>
            {
                CheckFleetStatus();
            },
            ErrorPanel.DoStandardErrorUnlockUI
        );
    }

    /// <summary>
    /// Returns the server-confirmed type, not the value currently shown on the flippers.
    /// </summary>
    public Fleet.FleetType GetFleetType()
    {
        return _actualFleetType;
    }

    /// <summary>
    /// Shared callback for both enrollment flippers.
    /// </summary>
    private void SetFleetOptions(int value)
    {
        this._fleetType = (Fleet.FleetType)value;
        // Both flippers are set to the same index so the create view and the management popup show
        // the same choice.
        this.fleetEnrollmentFlipper.Value = value;
        this.mgmtEnrollmentFlipper.Value = value;

        // Set interactability of the change flipper button
        if (_fleetType == _actualFleetType)
        {
            // The change button is offered only when the chosen type differs from the confirmed
            // one; picking the current type again disables it.
            mgmtChangeBtn.interactable = false;
        }
        else
        {
            mgmtChangeBtn.interactable = true;
        }
    }

    /// <summary>
    /// The parameter is unused; it exists only to match the input field's string callback.
    /// </summary>
    private void InvalidateFleetName(string ignore)
    {
        fleetNameAvail.text = string.Empty;
    }

    /// <summary>
    /// Creation takes two steps: CheckName must succeed before CreateFleet is sent, and the UI
    /// stays locked across both requests.
    /// </summary>
    private void CreateFleet()
    {
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.CheckName(
            fleetCreateNameInput.text,
            (a) =>
            {
                // Sends the name, an empty string, and the chosen icon, enrollment type and
                // minimum level, all as strings. FleetType goes by its enum name, and a _minLevel
                // of 30 goes as "30".
                FleetMessages.CreateFleet(
                    fleetCreateNameInput.text,
                    string.Empty,
                    _icon.ToString(),
                    _fleetType.ToString(),
                    _minLevel.ToString(),
                    (response) =>
                    {
                        UIMgr.Instance.IsUILocked = false;
                        CheckFleetStatus();
                        AppsFlyerDelegate.TrackFleetJoined();
                    },
                    ErrorPanel.DoStandardErrorUnlockUI
                );
            },
            (a) =>
            {
                // If the name check fails, the UI unlocks and the not-available message appears in
                // red; InvalidateFleetName clears it on the next edit.
                UIMgr.Instance.IsUILocked = false;
                fleetNameAvail.text = LanguageManager.Get("FleetNameNotAvailable");
                fleetNameAvail.color = Color.red;
            }
        );
    }

    /// <summary>
    /// Syncs the flippers to the confirmed type first, so the popup opens showing the current
    /// setting with the change button disabled.
    /// </summary>
    private void ManageFleet()
    {
        SetFleetOptions((int)_actualFleetType);
        // CloseManageFleet removes these listeners, so each opening adds exactly one set.
        mgmtCloseBtn.onClick.AddListener(CloseManageFleet);
        mgmtInviteBtn.onClick.AddListener(InviteMember);
        mgmtChangeBtn.onClick.AddListener(SetFleetEnrollment);

        cameFromManageFleet = true;
        fleetManagePopup.gameObject.SetActive(true);
    }

    private void CloseManageFleet()
    {
        mgmtCloseBtn.onClick.RemoveAllListeners();
        mgmtInviteBtn.onClick.RemoveAllListeners();
        mgmtChangeBtn.onClick.RemoveAllListeners();
        cameFromManageFleet = false;
        fleetManagePopup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sends the enrollment flipper value in its string form. On success, the pending choice
    /// becomes the confirmed type and the change button is disabled again.
    /// </summary>
    private void SetFleetEnrollment()
    {
        UIMgr.Instance.IsUILocked = true;
        FleetMessages.ChangeEnrollmentState(Account.Instance.GetFleetId(), Fleet.BasicFleetInfo.EntrollmentIntToString(fleetEnrollmentFlipper.Value),
            (a) =>
            {
                UIMgr.Instance.IsUILocked = false;
                mgmtChangeBtn.interactable = false;
                _actualFleetType = _fleetType;
            },
            ErrorPanel.DoStandardErrorUnlockUI
            );
    }

    #region Pnl4 Invite Member Subpopup

    /// <summary>
    /// Closes the management popup before showing the invite popup, and clears any earlier result
    /// note.
    /// </summary>
    public void InviteMember()
    {
        CloseManageFleet();
        fleetInviteMemberNote.text = string.Empty;
        // CloseInvite removes these listeners, so repeated openings don't stack handlers.
        fleetInviteMemberInviteBtn.onClick.AddListener(ConfirmInviteMember);
        fleetInviteMemberCloseBtn.onClick.AddListener(CloseInvite);
        fleetInviteMemberPopup.gameObject.SetActive(true);
    }

    private void CloseInvite()
    {
        fleetInviteMemberInviteBtn.onClick.RemoveAllListeners();
        fleetInviteMemberCloseBtn.onClick.RemoveAllListeners();
        this.fleetInviteMemberPopup.gameObject.SetActive(false);

        // Reopens the management popup only when the flag is still set at this point.
        if (cameFromManageFleet)
        {
            ManageFleet();
        }
    }

    /// <summary>
    /// An empty field does nothing. Input containing "@" is sent as an email invite; anything else
    /// must parse as a numeric dbid.
    /// </summary>
    private void ConfirmInviteMember()
    {
        if (fleetInviteMemberInput.text != string.Empty)
        {
            // if the passed string is an email
            if (fleetInviteMemberInput.text.Contains("@"))
            {
                // Both invite paths report the outcome in the note text: green on success, and red
                // with a code-specific message on failure.
                FleetMessages.InviteByEmail(
                    Account.Instance.fleetInfo.fleetID,
                    fleetInviteMemberInput.text,
                    (a) =>
                    {
                        this.fleetInviteMemberNote.text = LanguageManager.Get("FleetPlayerInvited");
                        this.fleetInviteMemberNote.color = Color.green;
                    },
                    (error) =>
                    {
                        Fleet.FleetError err = new Fleet.FleetError();
                        // The error body is read as JSON into a FleetError so its numeric code can
                        // select the message; any code other than 210 or 205 shows the not-found
                        // message.
                        IDictionary<string, object> raw = MiniJSON.Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
                        JsonSerializable.Deserialize(err, raw, JsonSerializable.ListMode.kMerge);
                        if (err.code == 210)//210 player already in fleet
                        {
                            this.fleetInviteMemberNote.text = LanguageManager.Get("FleetPlayerInFleet");
                            this.fleetInviteMemberNote.color = Color.red;
                        }
                        else if (err.code == 205)// 205 not eligible to join fleet
                        {
                            this.fleetInviteMemberNote.text = LanguageManager.Get("FleetPlayerNotEligible");
                            this.fleetInviteMemberNote.color = Color.red;
                        }
                        else
                        {
                            this.fleetInviteMemberNote.text = LanguageManager.Get("FleetPlayerNotFound");
                            this.fleetInviteMemberNote.color = Color.red;
                        }
                    }
                    );
            }
            else
            {
                try
                {
                    // Non-numeric or out-of-range input throws here and lands in the catch. For
                    // example, "12345" becomes dbid 12345, while "abc" or a value too large for a
                    // long shows the invalid-search message.
                    long input = long.Parse(fleetInviteMemberInput.text);
                    FleetMessages.InviteByDbid(
                        Account.Instance.fleetInfo.fleetID,
                        input,
                        (a) =>
                        {
                            this.fleetInviteMemberNote.text = LanguageManager.Get("FleetPlayerInvited");
                            this.fleetInviteMemberNote.color = Color.green;
                        },
                        (error) =>
                        {
                            Fleet.FleetError err = new Fleet.FleetError();
                            IDictionary<string, object> raw = MiniJSON.Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
                            JsonSerializable.Deserialize(err, raw, JsonSerializable.ListMode.kMerge);
                            if (err.code == 210)//210 player already in fleet
                            {
                                this.fleetInviteMemberNote.text = LanguageManager.Get("FleetPlayerInFleet");
                                this.fleetInviteMemberNote.color = Color.red;
                            }
                            else if (err.code == 205)// 205 not eligible to join fleet
                            {
                                this.fleetInviteMemberNote.text = LanguageManager.Get("FleetPlayerNotEligible");
                                this.fleetInviteMemberNote.color = Color.red;
                            }
                            else
                            {
                                this.fleetInviteMemberNote.text = LanguageManager.Get("FleetPlayerNotFound");
                                this.fleetInviteMemberNote.color = Color.red;
                            }
                        }
                    );
                }
                catch
                {
                    // The catch takes any exception raised inside the try, including one thrown
                    // synchronously by InviteByDbid, and shows the same invalid-search note in
                    // red.
                    this.fleetInviteMemberNote.text = LanguageManager.Get("FleetInvalidSearch");
                    this.fleetInviteMemberNote.color = Color.red;
                }
            }
        }
    }

    #endregion Pnl4 Invite Member Subpopup
}
