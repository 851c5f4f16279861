/*
 * Shows an event's leaderboard in a virtual list, switching between solo and squadron rankings and
 * between the top entries and a view centred on the viewer. Open resets to solo/top and fetches.
 * Tab toggles and the your-rank button go through ChangeType, which refetches only when the mode
 * or the filter actually changes. Each fetch locks the UI, requests LEADERBOARD_ENTRY_COUNT
 * entries and unlocks on reply. It then finds the row to centre on, fades the background in and
 * hands the entries to the list. Failures go to the standard error handler that also unlocks the
 * UI.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventLeaderboardPage : MonoBehaviour
{
    /// <summary>
    /// Number of rows requested per fetch, in both modes.
    /// </summary>
    const int LEADERBOARD_ENTRY_COUNT = 50;
    /// <summary>
    /// Filter strings sent as the leaderboard type. CENTERED also makes the reply handlers scroll
    /// to the viewer's own row.
    /// </summary>
    const string TOP = "top";
    const string CENTERED = "centered";
    
    public GameObject rankingPage;
    public VirtualList.AbstractVirtualList leaderboardListRoot;
    public Toggle soloTab;
    public Toggle squadronTab;
    public Button yourRankButton;
    public CanvasGroup boardBg;

    /// <summary>
    /// Each FadeInBackground replaces this with a new sequence.
    /// </summary>
    DG.Tweening.Sequence tabChangeSequence;
    
    enum Mode
    {
        Solo, Squadron
    }
    
    GameEvent gameEvent;
    Mode _mode = Mode.Solo;
    string _filter = TOP;
    
    void Start()
    {
        soloTab.onValueChanged.AddListener(OnSoloTab);
        squadronTab.onValueChanged.AddListener(OnSquadronTab);
        
        if (yourRankButton != null) {
            yourRankButton.onClick.AddListener(OnYourRankClick);        
        }
    }
    
    public void Open(GameEvent gameEvent) {
        this.gameEvent = gameEvent;
        rankingPage.SetActive(true);
        
        // State is reset before setting soloTab.isOn. If that fires OnSoloTab, ChangeType sees no
        // change and does not fetch a second time.
        _mode = Mode.Solo;
        _filter = TOP;
        // The squadron tab exists only for events with squadrons.
        squadronTab.gameObject.SetActive(gameEvent.HasSquadrons);
        
        soloTab.isOn = true;
        
        RefreshLeaderboard(_filter);
    }
    public void Close() {
        leaderboardListRoot.SetSource(null);
        rankingPage.SetActive(false);
    }
    public void Cleanup() {
        this.gameEvent = null;
        if (leaderboardListRoot != null) {
            leaderboardListRoot.Clear();
        }
    }
    
    void FadeInBackground() {
        boardBg.alpha = 0.0f;
        tabChangeSequence = DG.Tweening.DOTween.Sequence();
        tabChangeSequence.Append(boardBg.DOFade(1.0f,0.5f));
    }
    
    void ChangeType(Mode mode, string filter) {
        // Example: pressing your-rank while on squadron/top switches to centred and refetches.
        // Pressing it again does nothing until a tab resets the filter to top.
        if (mode != _mode || _filter != filter) {
            _mode = mode;
            _filter = filter;
            // Empties the list before the request; it stays empty until the reply sets a new
            // source.
            leaderboardListRoot.SetSource(null);
            RefreshLeaderboard(_filter);
        }
    }
    void OnSoloTab(bool selected) {
        if (selected) {
            ChangeType(Mode.Solo, TOP);
        }
    }
    void OnSquadronTab(bool selected) {
        if (selected) {
            ChangeType(Mode.Squadron, TOP);
        }
    }
    /// <summary>
    /// Keeps the current mode and only changes the filter.
    /// </summary>
    void OnYourRankClick() {
        ChangeType(_mode, CENTERED);
    }
    
    void RefreshLeaderboard(string type) {
        switch (_mode) {
        case Mode.Solo:
            RefreshSoloLeaderboard(type);
            break;
        case Mode.Squadron:
            RefreshSquadronLeaderboard(type);
            break;
        }
    }
    
    void RefreshSoloLeaderboard(string type) {
        UIMgr.Instance.IsUILocked = true;
        EventMessages.Leaderboard(gameEvent.instance_id, LEADERBOARD_ENTRY_COUNT, type, (NetMsg.Response response) => {
            UIMgr.Instance.IsUILocked = false;
            
            var leaderboard = new Leaderboard.LeaderboardResponse();
            response.DeserializeInto(leaderboard);
            
            // Stays 0, the first row, for the top filter or when the viewer's dbid is not among
            // the returned entries.
            int centerIndex = 0;
            if (type == CENTERED) {
                for (int i = 0; i < leaderboard.entries.Count; i++) {
                    var leader = leaderboard.entries[i];
                    if (leader.dbid == Account.Instance.dbid) {
                        centerIndex = i;
                        break;
                    }
                }
            }

            FadeInBackground();
            leaderboardListRoot.SetSourceAndCenterOn(
                new VirtualList.SimpleSource<Leaderboard.LeaderboardEntry, EventRankListitem>(leaderboard.entries), centerIndex);

        }, ErrorPanel.DoStandardErrorUnlockUI);
    }
    
    void RefreshSquadronLeaderboard(string type) {
        UIMgr.Instance.IsUILocked = true;
        EventMessages.SquadronLeaderboard(gameEvent.instance_id, LEADERBOARD_ENTRY_COUNT, type, (NetMsg.Response response) => {
            UIMgr.Instance.IsUILocked = false;
            
            var leaderboard = new Leaderboard.SquadronLeaderboardResponse();
            response.DeserializeInto(leaderboard);
            
            int centerIndex = 0;
            if (type == CENTERED) {
                // Squadron rows are matched by squad id rather than by account id.
                var squadId = Account.Instance.GetSquadId();
                for (int i = 0; i < leaderboard.entries.Count; i++) {
                    var leader = leaderboard.entries[i];
                    if (leader.squad_id == squadId) {
                        centerIndex = i;
                        break;
                    }
                }
            }

            FadeInBackground();
            leaderboardListRoot.SetSourceAndCenterOn(
                new VirtualList.SimpleSource<Leaderboard.SquadronLeaderboardEntry, EventRankListitem>(leaderboard.entries), centerIndex);

        }, ErrorPanel.DoStandardErrorUnlockUI);
    }
}
