/*
 * Shows a full-body gallery view of one crew, with buttons to step through candidates. NextCrew
 * and PrevCrew move the selection on the details panel's select-crew panel, call the panel's
 * OpenGallery, and then play a slide animation. Button listeners exist only while the gallery is
 * open.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Text = UnityEngine.UI.Text;

public class CrewDetailsGallery : MonoBehaviour {
    public CrewDetailsPanel crewDetailsPanel;
    public GameObject galleryObj;
    public RarityDisplay rarityDisplay;
    public WebSprite crewSprite;
    public TextMeshProUGUI crewName;
    public AnimationClip leftAnim;
    public AnimationClip rightAnim;
    public Animation crewAnim;
    public Button leftBtn;
    public Button rightBtn;
    public Button backBtn;

    public void OpenGallery(Crew crew) {
        // Listeners are attached only when the gallery goes from inactive to active. Opening it
        // again while it is visible just refreshes the rarity, sprite and name, without adding
        // duplicate handlers.
        if (!galleryObj.activeInHierarchy) {
            galleryObj.SetActive(true);
            rightBtn.onClick.AddListener(NextCrew);
            leftBtn.onClick.AddListener(PrevCrew);
            backBtn.onClick.AddListener(CloseGallery);
        }
        rarityDisplay.SetRarity(crew.rarity, crew.maxRarity);
        crewSprite.ImageRef = crew.full_body;
        crewName.text = crew.name;
    }

    public void NextCrew() {
        crewDetailsPanel.selectCrewPanel.SelectNextCandidate();
        crewDetailsPanel.OpenGallery();
        crewAnim.Play(leftAnim.name);
    }

    public void PrevCrew() {
        crewDetailsPanel.selectCrewPanel.SelectPrevCandidate();
        crewDetailsPanel.OpenGallery();
        crewAnim.Play(rightAnim.name);
    }

    public void CloseGallery() {
        this.galleryObj.SetActive(false);
        // Removing every runtime listener here lets the next opening from the hidden state attach
        // a fresh single set.
        backBtn.onClick.RemoveAllListeners();
        leftBtn.onClick.RemoveAllListeners();
        rightBtn.onClick.RemoveAllListeners();
    }
}
