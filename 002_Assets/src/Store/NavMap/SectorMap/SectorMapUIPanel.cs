/*
 * Runs the galaxy-map panel, which shows the call-to-action badge and the next point-of-interest
 * label, opens voyages and the crew store, and sets the ship icon. OnEnter subscribes both refresh
 * methods to account and call-to-action events, wires the voyage and shop buttons, syncs the
 * voyage button and switches the HUD to map mode. OnExit undoes this: it restores system mode,
 * clears the button listeners and unsubscribes through RemoveHandlers. OnDestroy unsubscribes as
 * well.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SectorMapUIPanel : UIPanel
{
	public Button closeBtn;
	
	public Button nextPOIBtn;
	
	public Button shopBtn;
	
	public TextMeshProUGUI nextPOILabel;

	public NotificationIcon nextCallToActionNotification;
    
    public Button shuttleBtn;

    public UIPulse shuttlePulse;
    
    public NotificationIcon shuttleNotification;
    
	public Button voyageBtn;

	public EventHUDBtn eventBtn;

	public GameObject eventObject;

	public CanvasGroup eventGroup;

	public WebSprite shipImg;
	
	public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.GalaxyMap; } }
	
	protected override void OnEnter()
	{
		base.OnEnter();
		// Each subscription here has a matching removal in RemoveHandlers, so adding an event here
		// means adding its removal there too. NotificationCountChanged drives both the badge and
		// the label.
		Account.Instance.character.NavMapCallsToActionChanged += RefreshCallToActionNotification;
		CallToActionManager.instance.NotificationCountChanged += RefreshCallToActionNotification;
		CallToActionManager.instance.CurrentIndexChanged += UpdateNextCallToActionLabel;
		CallToActionManager.instance.NotificationCountChanged += UpdateNextCallToActionLabel;

        if (voyageBtn != null) {
            var featureUnlockDisplay = voyageBtn.GetComponentInChildren<FeatureUnlockDisplay>();
            if (featureUnlockDisplay != null) {
                featureUnlockDisplay.SetFeatureUnlock("gf_voyages");
            }
            // The unlock level is read on each click, so a level-up while the panel is open takes
            // effect. Example: required level 10 and captain level 9 shows the error with 10
            // formatted into the template.
            voyageBtn.onClick.AddListener(() => {
                var levelRequired = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_voyages");
                if (Account.Instance.character.level >= levelRequired) {
                    OpenDetailsPanel();
                } else {
                    var title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
                    var errorMessageTemplate = LanguageManager.instance.GetValue("VoyageOpenErrorText");
                    var errorMessage = string.Format(errorMessageTemplate, levelRequired);
                    ErrorPanel.DoStandardError(title, errorMessage);
                }
            });
        }
	    voyageBtn.gameObject.SetActive(Account.Instance.npe_complete);
	    // With an active voyage the button is set only after the service refresh calls back; with
	    // none, it is set at once from local state.
	    var activeVoyage = VoyageService.Instance.FindActive();
	    if (activeVoyage != null)
	    {
	        VoyageService.Instance.RefreshState(activeVoyage.id, response => { SetVoyageButton(); });
	    }
	    else
	    {
	        SetVoyageButton();
	    }
	    
		// The handlers run only when an event fires, so both are called once here to show the
		// current count and position.
		RefreshCallToActionNotification();
		UpdateNextCallToActionLabel();
		
		var hudPanel = UIMgr.Instance.FindPanel<HUD>();
		if (hudPanel != null)
		{
			hudPanel.ShowMapMode();
		}

		if (Account.Instance.character.CurrentShip != null)
		{
			shipImg.ImageRef = Account.Instance.character.CurrentShip.icon;
		}
		else
		{
			// Fallback icon for when the character has no current ship.
			shipImg.ImageRef = new ImageRef("ship_icon", "atlas_stt_icons_info");
		}
		
		if (shopBtn != null)
		{
			// This listener is added on every entry and cleared in OnExit, so repeated visits do
			// not stack store openings.
			shopBtn.onClick.AddListener(() =>
			{
				StoreFront.OpenLayout("crew", null);
			});
		}
	}

	public void SetVoyageButton()
	{
	    voyageBtn.GetComponent<VoyageBtn>().SetState();
	}

	/// <summary>
	/// Sets the button from local state at once, then again after any active voyage's state comes
	/// back from the service.
	/// </summary>
	public void SetAndRefreshVoyageButton()
	{
	    SetVoyageButton();
	    var activeVoyage = VoyageService.Instance.FindActive();
        if (activeVoyage != null)
	    {
	        VoyageService.Instance.RefreshState(activeVoyage.id, response => { SetVoyageButton(); });
	    }
	}
	
	/// <summary>
	/// A completed voyage takes priority: failed goes to details, any other state to the summary.
	/// With no completed voyage, an active one opens details and none opens voyage selection.
	/// </summary>
	public void OpenDetailsPanel()
	{
	    var voyage = VoyageService.Instance.FindCompleted();
	    if (voyage != null)
	    {
	        if (voyage.state == Voyage.State.failed)
	        {
	            UIMgr.Instance.GotoPanel(typeof(VoyageDetailsPanel));
	        }
	        else
	        {
	            UIMgr.Instance.GotoPanel(typeof(VoyageSummaryPanel));
	        }
	    }
	    else
	    {
	        var activeVoyage =  VoyageService.Instance.FindActive();
	        if (activeVoyage != null)
	        {
	            UIMgr.Instance.GotoPanel(typeof(VoyageDetailsPanel));
	        }
	        else
	        {
	            UIMgr.Instance.GotoPanel(typeof(VoyageSelectPanel));    
	        }
	    }
	}
	
	protected override void OnExit()
	{
		base.OnExit();
		
		var hudPanel = UIMgr.Instance.FindPanel<HUD>();
		if (hudPanel != null)
		{
			hudPanel.ShowSystemMode();
		}

		// RemoveAllListeners drops every runtime listener on these buttons, not only the ones
		// added in OnEnter.
		shopBtn.onClick.RemoveAllListeners();
		voyageBtn.onClick.RemoveAllListeners();
		
		RemoveHandlers();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Also covers the panel being destroyed without OnExit running, so the singletons do not
		// keep references to this panel.
		RemoveHandlers();
		
    }

	private void RemoveHandlers()
	{
		Account.Instance.character.NavMapCallsToActionChanged -= RefreshCallToActionNotification;
		CallToActionManager.instance.NotificationCountChanged -= RefreshCallToActionNotification;
		CallToActionManager.instance.CurrentIndexChanged -= UpdateNextCallToActionLabel;
		CallToActionManager.instance.NotificationCountChanged -= UpdateNextCallToActionLabel;
	}

	public void RefreshCallToActionNotification()
	{
		if (nextCallToActionNotification != null)
		{
			// The badge shows the number of unvisited calls to action.
			var numUnvisited = CallToActionManager.instance.NumUnvisited();
			nextCallToActionNotification.SetCount(numUnvisited);
		}
	}
    
	private void UpdateNextCallToActionLabel()
	{
		if (nextPOILabel != null)
		{
			nextPOILabel.text = CallToActionManager.instance.PositionString();	
		}
	}
}
