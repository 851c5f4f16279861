/*
 * Shows a popup-layer panel with a crew card, name, max and description texts and an animated
 * header. Start binds the two buttons: continue closes the panel, and the vault button only logs a
 * message.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ImmortalizePopup : UIPanel {
    [Header("Basic Group")]
    public CrewCard leftCrewCard;
    public TextMeshProUGUI crewNameText;
    public TextMeshProUGUI crewMaxText;
    public TextMeshProUGUI crewDescriptionText;
    public Animation headerAnimation;

    [Header("Action Group")]
    public Button viewVaultBtn;
    public Button continueBtn;

    public override UIMgr.LayerNames Layer { get { return UIMgr.LayerNames.Popup; } }
	
	void Start() {
	    if (viewVaultBtn != null) {
	        viewVaultBtn.onClick.AddListener(GoToCollectionVault);
	    }
	    if (continueBtn != null) {
	        continueBtn.onClick.AddListener(CloseDisplay);
	    }

	}

    protected override void OnEnter() {
        base.OnEnter();
    }

    protected override void OnExit() {
        // Listeners are cleared and the header animation is stopped before the base exit runs.
        viewVaultBtn.onClick.RemoveAllListeners();
        continueBtn.onClick.RemoveAllListeners();
        headerAnimation.Stop();
        base.OnExit();
    }

    void GoToCollectionVault() {
        Debug.Log("Going to Collection Vault");
    }

    void CloseDisplay() {
        Debug.Log("Should Close Display");
        Close();
    }
}
