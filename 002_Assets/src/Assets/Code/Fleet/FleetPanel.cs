/*
 * Hosts the fleet screen and switches between its join, create and view sub-panels depending on
 * whether the account belongs to a fleet. Entering wires the close button and calls
 * CheckFleetStatus, which opens the view state for fleet members and the join tab otherwise. The
 * join and create tabs swap states through ToggleTabs, which tracks the active tab in
 * _isJoinActive. Exiting clears the close listener and hides every sub-panel, including squadron
 * creation.
 */
using Code.Fleet;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fleet panel. Allows the user to view and create fleets.
/// </summary>
public class FleetPanel: UIPanel 
{
	public enum FleetState
    {
        JOIN,
        CREATE,
        VIEW
    }

    public FleetCreatePanel fleetCreateState;
    public FleetViewPanel fleetViewState;
    public FleetJoinPanel fleetJoinState;
    public SquadronCreatePanel squadronCreateState;

    public TMPro.TextMeshProUGUI fleetPanelTitleTxt;
    public TMPro.TextMeshProUGUI fleetSidebarTxt;
    public Button fleetJoinTab;
    public Button fleetCreateTab;
    public TMPro.TextMeshProUGUI fleetJoinText;
    public TMPro.TextMeshProUGUI fleetCreateText;
    public CanvasGroup fleettabGroup;
    public Button closeButton;

    private bool _isJoinActive = true;

    
  public override UIMgr.LayerNames Layer
  {
    get { return UIMgr.LayerNames.Fullscreen; }
  }

    private void SetTabsActive(bool setActive) {
        fleetCreateTab.gameObject.SetActive(setActive);
        fleetJoinTab.gameObject.SetActive(setActive);
    }

    /// <summary>
    /// Each state shows exactly one of the three sub-panels; the join and create tabs stay visible
    /// for JOIN and CREATE and are hidden in VIEW.
    /// </summary>
    public void SetFleetState(FleetState currFleetState) {
        switch(currFleetState) {
            case FleetState.JOIN:
                fleetCreateState.Hide();
                fleetViewState.Hide();
                fleetJoinState.Show();
                SetTabsActive(true);
                break;
            case FleetState.CREATE:
                fleetCreateState.Show();
                fleetViewState.Hide();
                fleetJoinState.Hide();
                SetTabsActive(true);
                break;
            case FleetState.VIEW:
                fleetCreateState.Hide();
                fleetViewState.Show();
                fleetJoinState.Hide();
                SetTabsActive(false);
                break;
            
        }
    }

    public void SearchFleet(string searchTerm) {

        // An empty term leaves the current state untouched; any other value, null included, opens
        // the join state with that term.
        if(searchTerm!=string.Empty) {
            fleetCreateState.Hide();
            fleetViewState.Hide();
            fleetJoinState.Show(searchTerm);
           SetTabsActive(true);
        }
    }

    private void ToggleTabs(string tab) {
        // Acts only when the requested tab differs from the active one, so clicking the already
        // highlighted tab does not call SetFleetState again.
        if(_isJoinActive && tab == "create") {
            fleetCreateTab.image.color = UIConfig.UIColor.BlueHighlight;
            fleetJoinTab.image.color = UIConfig.UIColor.BlueDeep;

            SetFleetState(FleetState.CREATE);
            _isJoinActive = false;

        } else if (!_isJoinActive && tab == "join") {
            fleetCreateTab.image.color = UIConfig.UIColor.BlueDeep;
            fleetJoinTab.image.color = UIConfig.UIColor.BlueHighlight;

            SetFleetState(FleetState.JOIN);
            _isJoinActive = true;
        }
    }

    private void OnFleetChanged() {
        CheckFleetStatus();
    }

    private void CheckFleetStatus() {
        // A fleetID of 0 counts as no fleet. _isJoinActive is forced to false first because
        // ToggleTabs("join") only acts when join is not already marked active, and otherwise a
        // repeat entry would not show the join state.
        if (Account.Instance.fleetInfo.fleetID == 0) {
            _isJoinActive = false;
            ToggleTabs("join");
        } else {
            SetFleetState(FleetState.VIEW);
        }         
    }

    protected override void OnEnter()
    {
        base.OnEnter();

        // Added on each entry and removed in OnExit, so the close button holds one listener while
        // the panel is open.
        closeButton.onClick.AddListener(Close);
        CheckFleetStatus();
    }
     
    protected override void OnExit()
    {
        closeButton.onClick.RemoveAllListeners();
        fleetViewState.Hide();
        fleetJoinState.Hide();
        fleetCreateState.Hide();
        squadronCreateState.Hide();
        fleetViewState.Hide();
        fleetJoinState.Hide();
        fleetCreateState.Hide();
        base.OnExit();
    }

	void Start ()
    {
        // Tab listeners are added once in Start rather than in OnEnter, so they persist across
        // openings.
        fleetJoinTab.onClick.AddListener(() => ToggleTabs("join"));
        fleetCreateTab.onClick.AddListener(() => ToggleTabs("create"));
	}
}
