/*
 * Runs the active voyage's dilemma as a fullscreen panel. OnEnter reads the dilemma from the
 * active voyage, fills the header, synopsis and vignette art, starts the intro animation and wires
 * the option, empty-option and OK buttons. SetupOptions then fills one option slot per resolution,
 * drawing a different crew member for each through GetCrewForResolution. Picking an option asks
 * VoyageService to resolve it, and only a successful reply plays the resolution animation. That
 * animation ends in ShowRewards, which feeds the loot to the reward popup one item per completed
 * popup animation. OnExit strips the listeners OnEnter added, so the next entry does not stack
 * duplicate handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

public class VoyageDilemmaPanel : UIPanel {
    public WebSprite background;
    public WebSprite character1Sprite;
    public WebSprite character2Sprite;
    public WebSprite narrativeVignette1;
    public WebSprite narrativeVignette2;
    public WebSprite option1crew;
    public WebSprite option2crew;
    public WebSprite option3crew;
    public GameObject alertPanel;
    public GameObject dilemmaPanel;
    public GameObject notifyPanel;
    public GameObject resolutionPanel;
    public TMPro.TextMeshProUGUI dilemmaHeaderTxt;
    public TMPro.TextMeshProUGUI dilemmaSynopsisTxt;
    public TMPro.TextMeshProUGUI option1txt;
    public TMPro.TextMeshProUGUI option2txt;
    public TMPro.TextMeshProUGUI option3txt;
    public Button optionEmpty1;
    public Button optionEmpty2;
    public Button optionEmpty3;
    public GameObject option1Button;
    public GameObject option2Button;
    public GameObject option3Button;
    public GameObject character1;
    public GameObject character2;
    public TMPro.TextMeshProUGUI resolutionHeaderTxt;
    public TMPro.TextMeshProUGUI resolutionSynopsisTxt;

    //Panel info
    Dilemma dilemma;
    private DilemmaPanelAnimation panelAnimation;
    public Button okButton;
    public Button notifyCloseButton;
    public Button closeButton;

    /// <summary>
    /// Crew already assigned to an option during this visit. GetCrewForResolution skips anyone in
    /// it so two options never show the same crew member, and it is cleared on both enter and exit.
    /// </summary>
    List<Crew> resolutionCrew = new List<Crew>();
    /// <summary>
    /// Stored so the exact delegate subscribed in ShowRewards can be unsubscribed once the reward
    /// list runs out.
    /// </summary>
    private Action rewardHandler;

    public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Fullscreen;

    protected override void OnEnter() {
        Voyage activeVoyage = VoyageService.Instance.FindActive();
        // Cached because every later step indexes dilemma.resolutions by the option index (0 to
        // 2).
        dilemma = activeVoyage.dilemma;
        resolutionCrew.Clear();

        //setup narrative vignette panel
        character1Sprite.gameObject.SetActive(false);
        character2Sprite.gameObject.SetActive(true);
        dilemmaPanel.SetActive(false);
        narrativeVignette1.ImageRef = new ImageRef("narrative_vignettes/" + dilemma.icon);
        narrativeVignette2.ImageRef = new ImageRef("narrative_vignettes/" + dilemma.icon);

        // Fetched before the coroutine below is started, since every animation step goes through
        // this component.
        this.panelAnimation = gameObject.transform.GetComponent<DilemmaPanelAnimation>();

        base.OnEnter();
        background.ImageRef = new ImageRef("voyages/voyage_bg");

        character1.SetActive(false);

        character2.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
        ImageRef crewRef;
        // Falls back to the first crew slot's full-body art when the player has no avatar or the
        // avatar has no full-body image.
        if (Account.Instance.character.crewAvatar == null || Account.Instance.character.crewAvatar.fullBody == null) {
            crewRef = activeVoyage.crewSlots[0].crew.full_body; //use first crew
        }
        else {
            crewRef = Account.Instance.character.crewAvatar.fullBody;
        }

        character2Sprite.ImageRef = crewRef;
        
        closeButton.gameObject.SetActive(false);
        
        resolutionHeaderTxt.text = string.Empty;

        // dilemmaPanel and character1 were hidden above; they are handed to the intro coroutine
        // together with alertPanel.
        StartCoroutine(panelAnimation.DilemmaAnimTimming(alertPanel, dilemmaPanel, character1));

        // Each lambda captures a fixed index that matches the resolution's position in
        // dilemma.resolutions and is later sent to the server.
        option1Button.GetComponent<Button>().onClick.AddListener(() => { OptionClicked(0); });
        option2Button.GetComponent<Button>().onClick.AddListener(() => { OptionClicked(1); });
        option3Button.GetComponent<Button>().onClick.AddListener(() => { OptionClicked(2); });
        optionEmpty1.onClick.AddListener(EmptyOptionClicked);
        optionEmpty2.onClick.AddListener(EmptyOptionClicked);
        optionEmpty3.onClick.AddListener(EmptyOptionClicked);
        okButton.onClick.AddListener(ReturnToLog);

        dilemmaHeaderTxt.text = string.Format("Dilemma: {0}", dilemma.title);
        dilemmaSynopsisTxt.text = dilemma.intro;

        resolutionPanel.SetActive(false);
        notifyPanel.SetActive(false);

        SetupOptions();
    }

    private void SetupOptions() {
        GameObject[] buttons = { option1Button, option2Button, option3Button };
        TMPro.TextMeshProUGUI[] texts = { option1txt, option2txt, option3txt };
        WebSprite[] crewSprites = { option1crew, option2crew, option3crew };
        Button[] emptyButtons = { optionEmpty1, optionEmpty2, optionEmpty3 };
        
        // Starts from a blank state: every option button, its parent and its empty placeholder are
        // hidden before any are turned back on.
        for (int i = 0; i < buttons.Length; i++) {
            buttons[i].SetActive(false);
            emptyButtons[i].gameObject.SetActive(false);
            buttons[i].transform.parent.gameObject.SetActive(false);
        }

        for (int i = 0; i < dilemma.resolutions.Count; i++) {
            DilemmaResolution resolution = dilemma.resolutions[i];
            GameObject button = buttons[i];
            // A locked resolution shows the empty placeholder, which opens the notify popup. A
            // crew member is still drawn so that it is reserved in resolutionCrew, but its
            // portrait is not shown.
            if (resolution.locked) {
                button.SetActive(false);
                emptyButtons[i].gameObject.SetActive(true);
                GetCrewForResolution(i, crewSprites);
            } else {
                TMPro.TextMeshProUGUI text = texts[i];
                text.text = resolution.option;
                Crew crew = GetCrewForResolution(i, crewSprites);
                crewSprites[i].ImageRef = crew.portrait;
                button.SetActive(true);
                
            }
        }
    }

    /// <summary>
    /// Gets a random crew from the voyage who can resolve the given resolution option.
    /// </summary>
    private Crew GetCrewForResolution(int index, WebSprite[] optionCrewSprites) {
        Voyage activeVoyage = VoyageService.Instance.FindActive();
        DilemmaResolution resolution = dilemma.resolutions[index];
        // Valid slots are those whose skill, converted to a string, equals resolution.skill and
        // whose crew is not already reserved.
        List<VoyageCrewSlot> validSlots = activeVoyage.crewSlots.Where(slot => {
            return (SkillUtil.ToString(slot.skill) == resolution.skill) && !resolutionCrew.Exists((Crew crew) => crew.id == slot.crew.id);
        }).ToList();
        System.Random rng = new System.Random();
        // Next's upper bound is exclusive, so with 3 valid slots rand is 0, 1 or 2.
        int rand = rng.Next(0, validSlots.Count);

        Crew crewForResolution = validSlots[rand].crew;
        resolutionCrew.Add(crewForResolution);
        return crewForResolution;
    }

    private void OptionClicked(int index) {
        Voyage voyage = VoyageService.Instance.FindActive();
        // On failure the callback does nothing, so the options stay on screen.
        VoyageService.Instance.ResolveDilemma(voyage.id, dilemma.id, index, (bool success) => {
            if (success) {
                TransitionToResolution(index);
            }
        });
    }

    /// <summary>
    /// Begins the transition from the dilemma resolution animations to the post-dilemma animations. This includes
    /// the next vignette (outro), the dilemma synopsis (outro) and the rewards reveal.
    /// </summary>
    private void TransitionToResolution(int resIndex) {
        dilemmaPanel.SetActive(false);
        string[] outroCrew = dilemma.resolutions[resIndex].outroCrew;
        // Only the first outro crew symbol is used. If it matches a crew member on the voyage,
        // character2 switches to that crew's full body; otherwise character1 is hidden.
        if (outroCrew.Length > 0) {
            string outroCrewSymbol = outroCrew[0];
            VoyageCrewSlot foundCrew = VoyageService.Instance.FindActive().crewSlots.Find(slot => slot.crew.symbol == outroCrewSymbol);
            if (foundCrew != null) {
                character2Sprite.ImageRef = foundCrew.crew.full_body;
            }
            else {
                character1.SetActive(false);
            }
        }
        else {
            character1.SetActive(false);
        }

        DilemmaResolution resolution = dilemma.resolutions[resIndex];
        resolutionSynopsisTxt.text = resolution.outro;

        // ShowRewards is passed as the coroutine's completion callback, so rewards appear only
        // after the resolution animation.
        StartCoroutine(panelAnimation.ResolutionAnimTimming(resolutionPanel, character2, ShowRewards));
    }

    private void ShowRewards() {
        // This is the dilemma's own loot list, not a copy; ShowReward removes entries from it as
        // they are shown.
        List<Reward> rewards = this.dilemma.rewards.loot;
        SpecialRewardPopup rewPopup = SpecialRewardPopup.Get();
        rewardHandler = () => ShowReward(rewards);
        // Each time the popup finishes animating, the next reward is shown; the direct call below
        // shows the first one.
        rewPopup.PopupAnimationsComplete += rewardHandler;
        ShowReward(rewards);
    }

    private void ShowReward(List<Reward> rewards) {
        SpecialRewardPopup rewPopup = SpecialRewardPopup.Get();
        // Shows the head of the list and removes it. Rarity 3 or higher gets a sticky tooltip. An
        // item with zero or negative quantity never opens a popup, so no completion event would
        // follow; it recurses at once instead. For example, with [qty 0, qty 2] the first is
        // dropped and the second is shown in the same call.
        if (rewards.Count > 0) {
            Reward r = rewards[0];
            if (r.quantity > 0) {                
                bool tooltipSticky = r.rarity >= 3;
                rewPopup.ShowReward(r, new Vector3(0.5f,0.5f,0.5f),this.transform.position,1f,"JackpotReward", tooltipSticky);
            }
            rewards.RemoveAt(0);
            if (r.quantity <= 0) {
                ShowReward(rewards);
            }
        }
        else {
            //if no more rewards, cleanup
            rewPopup.PopupAnimationsComplete -= rewardHandler;
        }
    }

    /// <summary>
    /// Shows the notice for a locked option and plays its animation.
    /// </summary>
    private void EmptyOptionClicked() {
        notifyCloseButton.onClick.AddListener(CloseNotify);
        notifyPanel.SetActive(true);

        StartCoroutine(panelAnimation.NotifyAnimTimming(notifyPanel));
    }

    private void CloseNotify() {
        notifyPanel.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
        notifyPanel.SetActive(false);
    }

    private void ReturnToLog() {
        UIMgr.Instance.GotoPanel(typeof(VoyageDetailsPanel));
    }

    /// <summary>
    /// Undoes the listener wiring from OnEnter and cancels any running panel animation.
    /// </summary>
    protected override void OnExit() {
        //Cleanup
        option1Button.GetComponent<Button>().onClick.RemoveAllListeners();
        option2Button.GetComponent<Button>().onClick.RemoveAllListeners();
        option3Button.GetComponent<Button>().onClick.RemoveAllListeners();
        optionEmpty1.onClick.RemoveAllListeners();
        optionEmpty2.onClick.RemoveAllListeners();
        optionEmpty3.onClick.RemoveAllListeners();
        okButton.onClick.RemoveAllListeners();
        resolutionCrew.Clear();
        panelAnimation.CancelAnimation();

        base.OnExit();
    }

    /// <summary>
    /// Runs the OnExit cleanup before the panel is closed.
    /// </summary>
    public void PanelClose() {
        OnExit();
        Close();
    }
}
