/*
 * Drives the fleet creation form: name availability checks, a cycling choice of fleet type, and
 * the confirmed create request. Show wires the form only when the account owns the "guild_create"
 * entitlement. It checks the name at once and again whenever the input field finishes editing, and
 * the next button becomes usable only after a successful check. Confirming the popup calls
 * CreateFleet, which on success switches the parent panel to the view state; Hide removes every
 * listener Show added.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class FleetCreatePanel : MonoBehaviour 
{
    public FleetPanel fleetParentPanel;
    public CanvasGroup createCanvas;
    public Button fleetCreateButton;

    public Button leftOptionArrow;
    public Button rightOptionArrow;
    public Text fleetNameTxt;
    public LocalizedText optionsTxt;
    public LocalizedText optionsDescTxt;
    private FleetType _fleetType = FleetType.OPEN;
    public InputField fleetInputName;
    public TMPro.TextMeshProUGUI fleetAvailableFeedback;
    public Button nextButton;
    public TMPro.TextMeshProUGUI nextButtonText;
    public CanvasGroup nextButtonCanvas;

    /// <summary>
    /// The declaration order RESTRICTED, OPEN, CLOSED (0, 1, 2) is what the option arrows step
    /// through, and ToString supplies the type string sent on creation.
    /// </summary>
    public enum FleetType {
      RESTRICTED,
      OPEN,
      CLOSED
    }
    
    private void CheckFleetName() {
        // Any success response enables the next button and any error disables it, so the server's
        // reply alone decides availability.
        FleetMessages.CheckName(fleetNameTxt.text,(response) => {
            nextButton.interactable = true;
            fleetAvailableFeedback.text = LanguageManager.Get("FleetNameAvailable");
            fleetAvailableFeedback.color = Color.green;
        },(error) => {
            nextButton.interactable = false;
            fleetAvailableFeedback.text = LanguageManager.Get("FleetNameNotAvailable");
            fleetAvailableFeedback.color = Color.red;
        });
    }
    
    private void CreateFleet() {
        UIMgr.Instance.IsUILocked = true;

        // The name is sent upper-cased and the fleet type as its enum name, for example "OPEN";
        // the UI stays locked until the create request answers.
        FleetMessages.CreateFleet(fleetInputName.text.ToUpper(), string.Empty,"badge1",_fleetType.ToString(), "0",(response)=> {
            fleetParentPanel.SetFleetState(FleetPanel.FleetState.VIEW);
            UIMgr.Instance.IsUILocked = false;
        },ErrorPanel.DoStandardErrorUnlockUI);  
    }

    private void SetFleetOptions() {
        switch(_fleetType) {
          case FleetType.RESTRICTED:
            optionsTxt.SetKey("fleetOptionsInfoRestricted");
            optionsDescTxt.SetKey("fleetOptionsDescRestricted");
            break;
          case FleetType.CLOSED:
            optionsTxt.SetKey("fleetOptionsInfoClosed");
            optionsDescTxt.SetKey("fleetOptionsDescClosed");
            break;
          case FleetType.OPEN:
            optionsTxt.SetKey("fleetOptionsInfoOpen");
            optionsDescTxt.SetKey("fleetOptionsDescOpen");
            break;
        }
    }

    private void FleetOptionsLeft() {
        // Steps backwards with wrap-around: OPEN goes to RESTRICTED, and RESTRICTED wraps to
        // CLOSED.
        if (_fleetType == FleetType.RESTRICTED) {
            _fleetType = FleetType.CLOSED;
        } else {
            _fleetType -= 1;
        }
        SetFleetOptions();
    }

    private void FleetOptionsRight() {
        // Steps forwards with wrap-around: RESTRICTED goes to OPEN, OPEN goes to CLOSED, and
        // CLOSED wraps back to RESTRICTED.
        if (_fleetType == FleetType.CLOSED) {
            _fleetType = FleetType.RESTRICTED;
        } else {
            _fleetType += 1;
        }
        SetFleetOptions();
    }
    
    public void Show() {
      
        if (Account.Instance.environment.squadronsEnabled) {
          fleetParentPanel.fleetPanelTitleTxt.text = LanguageManager.Get("FleetsAndSquadrons");   
        } else {
          fleetParentPanel.fleetPanelTitleTxt.text = LanguageManager.Get("Fleets");   
        } 
        fleetParentPanel.fleetSidebarTxt.text = LanguageManager.Get("Fleet");      
        // Without the entitlement, the canvas is not made visible and no listeners are added.
        if(Account.Instance.entitlements.GetOwned().Contains("guild_create")) {
            createCanvas.SetVisible(true);

            CheckFleetName();
            fleetInputName.onEndEdit.AddListener((a)=>CheckFleetName());
            nextButton.onClick.AddListener(()=>
            {
                ConfirmationPopupPanel.Build().ConfirmText(LanguageManager.Get("fleetCreateButton")).OnConfirm(()=>CreateFleet()).UseBigConfirm(true).TTitle("FleetCreation").Message(LanguageManager.Get("FleetNameMessage")+": "+fleetNameTxt.text+"\n"+LanguageManager.Get("AreYouSure")).Show();
            });
            leftOptionArrow.onClick.AddListener(()=>FleetOptionsLeft());
            rightOptionArrow.onClick.AddListener(()=>FleetOptionsRight()); 
        }
    }

    public void Hide() {
        createCanvas.SetVisible(false);

        // These removals undo every listener Show adds, so a Show followed by Hide leaves each
        // control with none.
        leftOptionArrow.onClick.RemoveAllListeners();
        rightOptionArrow.onClick.RemoveAllListeners();
        nextButton.onClick.RemoveAllListeners();
        fleetInputName.onEndEdit.RemoveAllListeners();
    }

    void Start() {
    }
}
