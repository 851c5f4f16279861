/*
 * Panel section for faction events with squadrons, showing either a join prompt or the squadron's
 * shared crew. Leaders see the crew they share themselves and can pick a replacement through the
 * crew selector. They also track the event's bonus victory points through a change event
 * subscribed in Show and removed in Cleanup. Members see the first crew the server reports as
 * borrowable, with text that depends on whether one exists. Sharing and the borrowable request are
 * asynchronous, and their success handlers redraw the crew card.
 */
using TalreRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class SquadronFactionEventModule : EventModule
{
    [Header("Sections")]
    public GameObject noSquadSection;
    public GameObject inSquadSection;

    [Header("No Squadron")]
    public Button joinButton;

    [Header("In Squadron")]
    public Button changeCrewButton;
    public CrewCard crewCard;
    public GameObject memberRoot;
    public GameObject leaderRoot;
    public CanvasGroup addIndicator;
    public TextMeshProUGUI bonusPointsText;
    public SelectCrewPanel crewSelector;

    [Header("In Squadron - Member")]
    public TextMeshProUGUI memberTitleText;
    public TextMeshProUGUI memberDescriptionText;

    GameEvent _event;
    /// <summary>
    /// Set in Show before the first SetCrew, which reads it to decide whether the add indicator
    /// appears.
    /// </summary>
    bool _isLeader;

    void Start() {
        if (joinButton != null) {
            joinButton.onClick.AddListener(OnJoinSquadronClick);
        }
        
        changeCrewButton.onClick.AddListener(OpenCrewSelect);
    }
    
    public override bool ValidFor(GameEvent gameEvent) {
        return (gameEvent.ContentType == GameEvent.ContentTypes.Faction && gameEvent.HasSquadrons);
    }

    public override void Show(GameEvent gameEvent) {
        _event = gameEvent;

        var acct = Account.Instance;

        bool inSquadron = acct.InSquadron();
        noSquadSection.SetActive(!inSquadron);
        inSquadSection.SetActive(inSquadron);

        if (!inSquadron) {
            // Players outside a squadron see only the join section; no crew or leader state is
            // touched.
            return;
        }

        _isLeader = acct.IsSquadLeader();

        leaderRoot.SetActive(_isLeader);
        memberRoot.SetActive(!_isLeader);
        changeCrewButton.interactable = _isLeader;
        
        if (_isLeader) {
            SetCrew(FindCrewSharedBySelf());
            // Subscribed only for leaders. Cleanup removes it whenever _event is set, and removing
            // a handler that was never added does nothing.
            _event.OnBonusVictoryPointsChanged += UpdateBonusVictoryPoints;
            UpdateBonusVictoryPoints();
        } else { // Member
            SetCrew(null);
            // Shows the shared-crew text until the borrowable reply says otherwise.
            UpdateMemberText(true);
            RequestBorrowableCrew();
        }
    }

   
    public override void Cleanup() {
        gameObject.SetActive(false);
        crewCard.crew = null;
        crewSelector.Cleanup(false);

        if (_event != null) {
            _event.OnBonusVictoryPointsChanged -= UpdateBonusVictoryPoints;
        }
        _event = null;
   }

    Crew FindCrewSharedBySelf() {
        var me = Account.Instance.character;
        var shares = me.crewShares;
        // No shares means no crew; otherwise only the first share is used.
        if (shares == null || shares.Count == 0)
            return null;

        int crewId = shares[0].id;
        return me.FindCrew(crewId);
    }

    static void OnJoinSquadronClick() {
        UIMgr.Instance.ClosePanel<EventsPanel>();
        UIMgr.Instance.GotoPanel(typeof(FleetHubPanel));
    }

    void SetCrew(Crew crew) {
        crewCard.crew = crew;
        crewCard.gameObject.SetActive(crew != null);
        // The add indicator appears only for a leader with no crew shared.
        UIExtensions.SetVisible(addIndicator, crew == null && _isLeader);
    }

    void OpenCrewSelect() {
        SelectCrewPanel.Build(crewSelector).
            CurrentCrew(FindCrewSharedBySelf()).
            CrewSorter(Crew.CompareByRarity).
            OnSelected(ShareCrew).
            ShowCloseButton().
            Show();
    }
    
    void ShareCrew(Crew crewToShare) {
        UIMgr.Instance.IsUILocked = true;

        crewSelector.Entered = false;
        
        // Unshare any previously-shared crews (just the one for now)
        var crewShare = FindCrewSharedBySelf();
        // Example: sharing crew 42 while crew 7 is shared sends (42, 7); with nothing shared it
        // sends (42, 0).
        var shareId = (crewShare != null) ? crewShare.id : 0;
        CrewMessages.Share(crewToShare.id, shareId, OnShareSuccess, ErrorPanel.DoStandardErrorUnlockUI);
    }
    void OnShareSuccess(NetMsg.Response response) {
        UIMgr.Instance.IsUILocked = false;
        // The card is redrawn from the character's share list, not from the picked crew.
        SetCrew(FindCrewSharedBySelf());
    }

    void RequestBorrowableCrew() {
        // Uses DoStandardError rather than the unlock variant, since this request never locked the
        // UI.
        CrewMessages.BorrowableCrew(OnBorrowableCrewSuccess, ErrorPanel.DoStandardError);
    }
    void OnBorrowableCrewSuccess(NetMsg.Response response) {
        // Guards against the reply arriving after Cleanup has deactivated the module.
        if (!gameObject.activeSelf) { // This object has since become inactive?
            return;
        }

        var result = new BorrowableCrewResponse();
        response.DeserializeInto(result);
        // Only the first borrowable crew is shown. A null or empty list hides the card and
        // switches to the no-share text.
        var crew = (result.borrowableCrew != null && result.borrowableCrew.Length > 0) ? result.borrowableCrew[0] : null;
        SetCrew(crew);
        UpdateMemberText(crew != null);
    }

    void UpdateBonusVictoryPoints()
    {
        // The n0 format adds group separators and no decimals, e.g. 12345 becomes 12,345 in an
        // English culture.
        bonusPointsText.text = string.Format("{0:n0}", _event.bonus_victory_points);
    }

    void UpdateMemberText(bool hasCrew) {
        memberTitleText.text = LanguageManager.Get(hasCrew ? "EventHubSquadronSharedCrew" : "EventHubSquadronNoShare");
        memberDescriptionText.text = LanguageManager.Get(hasCrew ? "EventHubSquadronFactionMemberUseShared" : "EventHubSquadronNoShareInfo");
    }
}
