/*
 * Fullscreen help panel about voyages. On entry it scrolls to the top, types a localized
 * explanation, and fills the example reward slots from the voyage description. Its back button
 * routes to the details panel if a voyage is active, otherwise to voyage selection.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown when the player hits the ? button, contains information about what a voyage is
/// </summary>
public class VoyageInfoPanel : UIPanel {
	public WebSprite bgSprite;
	public TMProTypewriter typewriterText;
	public ItemDisplay[] exampleRewards;
	public Button backBtn;
	public ScrollRect scrollRect;
	public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Fullscreen;

	protected override void OnEnter() {
		// A value of 1 is the top of a ScrollRect's vertical range.
		scrollRect.verticalNormalizedPosition = 1f;
		bgSprite.ImageRef = new ImageRef("voyages/voyage_bg");
		TypeInfoText();
		initializeExampleRewards();
		backBtn.onClick.AddListener(OnExit);
	}

    private void initializeExampleRewards(){
        VoyageDescription desc = VoyageService.Instance.GetVoyageDescription();
        for (int i = 0; i < exampleRewards.Length; i++) {  
            // Slots beyond the description's reward count are left as they are; with 4 slots and 2
            // rewards, slots 2 and 3 are not touched.
            if(desc.potentialRewards.Count > i){       
                exampleRewards[i].Set(desc.potentialRewards[i], true, null, false, null);
            }
        }
    }

	private void TypeInfoText() {
		typewriterText.PlayText(LanguageManager.Get("VoyageInfo1"));
	}
	
	/// <summary>
	/// Also serves as the back-button handler. The listener is removed last, so the next OnEnter
	/// adds a single one.
	/// </summary>
	protected override void OnExit() {
		if (VoyageService.Instance.FindActive() != null) {
			UIMgr.Instance.GotoPanel(typeof(VoyageDetailsPanel));
		}
		else {
			UIMgr.Instance.GotoPanel(typeof(VoyageSelectPanel));
		}
		StopAllCoroutines();
		Close();
		base.OnExit();
		backBtn.onClick.RemoveAllListeners();
	}
}
