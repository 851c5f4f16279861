/*
 * Runs the fleet join state: searching for fleets, listing those with room, and sending a join
 * request after confirmation. Show sets the titles, wires the search button and loads the list.
 * Each listed fleet's join button opens a confirmation popup whose confirm calls OnConfirmJoined.
 * A successful join switches the parent panel to the view state, while an error with code 206
 * brings up a request-submitted popup instead.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Service;
using System.Collections.Generic;

public class FleetJoinPanel : MonoBehaviour 
{
    public FleetPanel fleetParentPanel;
    public CanvasGroup joinStateCanvas;

    public CanvasGroup fleetSearchEmptyGroup;
    public RectTransform fleetListRoot;
    public FleetListBoxPrefab fleetListPrefab;
    public Button searchButton;
    public Text searchResultTxt;
    
    /// <summary>
    /// Called when the user confirms the joining dialog
    /// </summary>
    private void OnConfirmJoined(long fleetID)
    {
      UIMgr.Instance.IsUILocked = true;
      FleetMessages.JoinFleet(fleetID, (response) => {
          fleetParentPanel.SetFleetState(FleetPanel.FleetState.VIEW);
          UIMgr.Instance.IsUILocked = false;
      },(error) => {
          // Hide view and show application submitted message
          Fleet.FleetError fleetError = new Fleet.FleetError();
          IDictionary<string, object> dict = MiniJSON.Json.Deserialize(error.rawRequest.text) as IDictionary<string, object>;
          JsonSerializable.Deserialize(fleetError, dict, JsonSerializable.ListMode.kMerge);
          // Only code 206 produces a popup; every other error just unlocks the UI.
          if (fleetError.code == 206) {
            ConfirmationPopupPanel.Build().UseBigConfirm(true).TTitle("FleetRequest").TMessage("FleetRequestSubmitted").ConfirmText(LanguageManager.Get("Understood")).Show();
          }
          UIMgr.Instance.IsUILocked = false;
      });
    }

    private void ListFleets(string fleetSearchTerm = "")
    {
        // Clear our list if any
        fleetListRoot.ClearChildren();
        
        // Old rows are cleared before the request so repeated searches do not pile up entries, and
        // only OPEN and RESTRICTED fleets are requested, so closed fleets never appear.
        FleetMessages.SearchFleet(0, 40,fleetSearchTerm,"OPEN,RESTRICTED",(response) => {

            Fleet.SearchFleetResponse fleets = new Fleet.SearchFleetResponse();
            response.DeserializeInto(fleets);

            // The empty state depends on the server's count before filtering, so a result made up
            // only of full fleets shows neither rows nor the empty message.
            if (fleets.fleets.Count == 0)
            {
                fleetSearchEmptyGroup.SetVisible(true);
            }
            else
            {
                fleetSearchEmptyGroup.SetVisible(false);
                // List fleets
                for (int kI = 0; kI < fleets.fleets.Count; kI++)
                {
                    // fleet is declared inside the loop body, so each join listener captures its
                    // own fleet rather than the last one; fleets whose size equals maxSize get no
                    // row.
                    Fleet.FleetDetails fleet = fleets.fleets[kI];
                    // Check to see if the current count is less than the max member count
                    if (fleet.size != fleet.maxSize)
                    {
                        FleetListBoxPrefab listFleet = Instantiate(fleetListPrefab);
                        listFleet.Set(fleet);
                        listFleet.transform.SetParent(fleetListRoot);
                        listFleet.transform.Reset();
                        listFleet.fleetJoinButton.onClick.AddListener(() => JoinFleet(fleet.fleetName, fleet.fleetID));
                    }
                }
            }
        },ErrorPanel.DoStandardErrorUnlockUI);
    }

    private void JoinFleet(string fleetName,long fleetID)
    {
        // Prompt the confirmation for fleet joining
        var message = LanguageManager.instance.GetValue("FleetJoinMsg");
        // The fleet name fills the {0} placeholder of the FleetJoinMsg template.
        var encodedMsg = string.Format(message, fleetName);
        ConfirmationPopupPanel.Build()
            .TTitle("FleetJoinTitle")
            .Message(encodedMsg)
            .UseBigConfirm(false)
            .OnConfirm(() => OnConfirmJoined(fleetID)).Show();
    }
    
    public void Show(string searchTerm="") {
        if (Account.Instance.environment.squadronsEnabled) {
          fleetParentPanel.fleetPanelTitleTxt.text = LanguageManager.Get("FleetsAndSquadrons");
        } else {
          fleetParentPanel.fleetPanelTitleTxt.text = LanguageManager.Get("Fleets");   
        }   
        fleetParentPanel.fleetSidebarTxt.text = LanguageManager.Get("Fleet"); 
        joinStateCanvas.SetVisible(true);

        // The listener is replaced on each Show and reads the search field when clicked, so the
        // button searches for whatever is typed at that moment.
        searchButton.onClick.RemoveAllListeners();
        searchButton.onClick.AddListener(() => ListFleets(searchResultTxt.text));
        // A passed-in term is copied into the search field so later button searches repeat it;
        // with no term, the field keeps its previous text while the list loads with an empty term.
        if(searchTerm != string.Empty) {
            searchResultTxt.text = searchTerm;
        }
        ListFleets(searchTerm);
    }
    
    public void Hide() {
        joinStateCanvas.SetVisible(false);
        searchButton.onClick.RemoveAllListeners();
    }
}
