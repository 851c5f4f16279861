/*
 * Shows an endless voyage feed while open. GenerateLineItem picks one of four message kinds, types
 * it out and brings in up to two random crew figures. OnLineItemComplete then shows either a
 * slide-up message or a mini dilemma and starts a countdown. Update drains that countdown into the
 * slider, and at zero NewLineItem moves the text to the "previous" line and generates the next
 * item. A mini dilemma changes secondDelay to dilemmaTime, and any of its option buttons skips
 * straight to the next item. TeardownMiniDilemma restores startSecondDelay and removes those
 * listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

/// <summary>
/// List representation of the content you&#39;ll see in a voyage.
/// </summary>
public class VoyagePanel : UIPanel {
    
    public CanvasGroup toggleGrp;
    public WebSprite crewSprite1;
    public GameObject crewObj1;
    public WebSprite crewSprite2;
    public GameObject crewObj2;
    public TMProTypewriter testTypeEffect;
    public TMPro.TextMeshProUGUI testPreviousItem;
    public AudioClip lineItemSound;
    public AudioClip crewEnterSound;
    public AudioClip voyageMusic;
    public AudioClip dilemmaSound;
    public VoyageSlideUpItem slidUpItem;
    public Button tempCloseBtn;
    public Button detailsBtn;
    public Button toggleBtn;
    public Slider countdownSlider;
    public GameObject dilemmaGrp;
    [HideInInspector]
    public Crew primarySelectedCrew;
    public Crew secondarySelectedCrew;

    public string currentLineItem;
    public string previousLineItem;

    public string[] zeroCrewMessages;
    public string[] oneCrewMessages;
    public string[] twoCrewMessages;
    public string[] dilemmaMessages;
    public Button[] optionBtns;
    public float startSecondDelay;
    public float dilemmaTime;
    /// <summary>
    /// Length of the current countdown; it is both the starting value of timeLeft and the divisor
    /// for the slider fraction.
    /// </summary>
    private float secondDelay;

    [HideInInspector]
    public bool countdownRunning;

    private bool isDilemma = false;
    private float timeLeft;

    public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Fullscreen;

    protected override void OnEnter() {
        base.OnEnter();
        GenerateLineItem();
        testPreviousItem.text = string.Empty;
        slidUpItem.gameObject.SetActive(false);
        toggleGrp.alpha = 1;
        toggleBtn.onClick.AddListener(HideToggleUI);
        detailsBtn.onClick.AddListener(OpenDetailsPanel);
        tempCloseBtn.onClick.AddListener(TempClose);
        secondDelay = startSecondDelay;
        // Clears option listeners and the dilemma group left over from a previous visit.
        TeardownMiniDilemma();
    }

    public void Update() {
        if (!countdownRunning)
            return;

        timeLeft -= Time.deltaTime;
        // With secondDelay 5 and 2 seconds elapsed, timeLeft is 3 and the slider reads 0.6.
        countdownSlider.value = timeLeft / secondDelay;
        if (timeLeft <= 0) {
            // NewLineItem turns countdownRunning off, so Update idles until OnLineItemComplete
            // restarts the timer.
            NewLineItem();
        }
    }

    public void GenerateLineItem() {
        UISoundMgr.PlayClip(lineItemSound);
        crewObj1.gameObject.SetActive(false);
        crewObj2.gameObject.SetActive(false);
        countdownSlider.gameObject.SetActive(false);
        isDilemma = false;
        // Two independent picks, so both may be the same crew member.
        primarySelectedCrew = Account.Instance.character.crew.SelectRandom();
        secondarySelectedCrew = Account.Instance.character.crew.SelectRandom();
        crewSprite1.ImageRef = primarySelectedCrew.full_body;
        crewSprite2.ImageRef = secondarySelectedCrew.full_body;
        // The integer upper bound is exclusive, so roll is 0–3, each with equal odds: 0 names no
        // crew, 1 prefixes the primary crew's name, 2 names both crew members, and 3 is a dilemma.
        int roll = Random.Range(0, 4);
        if(roll == 0) {
            currentLineItem = zeroCrewMessages.SelectRandom();
        } 
        else if (roll == 1) {
            currentLineItem = primarySelectedCrew.name + " " + oneCrewMessages.SelectRandom();
        }
        else if (roll == 2) {
            currentLineItem = primarySelectedCrew.name + " " + twoCrewMessages.SelectRandom() + " " + secondarySelectedCrew.name;
        }
        else {
            currentLineItem = dilemmaMessages.SelectRandom();
            isDilemma = true;
        }

        testTypeEffect.PlayText(currentLineItem);
        StartCoroutine(LineItemEnum(roll));
    }

    /// <summary>
    /// Staggers entrances: roll 1 shows one crew after 0.2 s; roll 2 shows the second 0.5 s after
    /// the first. Rolls 0 and 3 show no crew.
    /// </summary>
    IEnumerator LineItemEnum(int _roll) {
        if(_roll == 1) {
            yield return new WaitForSeconds(0.2f);
            CrewEnter(crewObj1.gameObject);
        }
        else if(_roll == 2) {
            yield return new WaitForSeconds(0.2f);
            CrewEnter(crewObj1.gameObject);
            yield return new WaitForSeconds(0.5f);
            CrewEnter(crewObj2.gameObject);
        }
    }

    public void CrewEnter(GameObject _crewObj) {
        UISoundMgr.PlayClip(crewEnterSound);
        _crewObj.SetActive(true);
    }

    public void OnLineItemComplete() {
        if (!isDilemma) {
            slidUpItem.SetMessage();
        }
        else {
            SetupMiniDilemma();
        }
        // Runs after SetupMiniDilemma, so a dilemma round counts down from dilemmaTime instead of
        // startSecondDelay.
        ResetCountdownTimer();
    }

    public void ResetCountdownTimer() {
        timeLeft = secondDelay;
        countdownRunning = true;
        countdownSlider.gameObject.SetActive(true);
    }

    public void NewLineItem() {
        TeardownMiniDilemma();
        countdownRunning = false;
        previousLineItem = currentLineItem;
        testPreviousItem.text = previousLineItem;
        // The previous line fades from invisible to fully visible over 0.5 s using DOTween.
        testPreviousItem.GetComponent<CanvasGroup>().alpha = 0;
        testPreviousItem.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
        slidUpItem.TurnOffMessage();
        GenerateLineItem();
    }

    public void SetupMiniDilemma() {
        for(int i=0; i < optionBtns.Length; i++) {
            // Listeners added here are removed by TeardownMiniDilemma, which NewLineItem calls
            // first, so they do not pile up across dilemmas.
            optionBtns[i].onClick.AddListener(NewLineItem);
        }
        dilemmaGrp.SetActive(true);
        secondDelay = dilemmaTime;
        UISoundMgr.PlayClip(dilemmaSound);
    }

    public void TeardownMiniDilemma() {
        for (int i=0; i < optionBtns.Length; i++) {
            optionBtns[i].onClick.RemoveAllListeners();
        }
        dilemmaGrp.SetActive(false);
        secondDelay = startSecondDelay;
    }

    public void TempClose() {
        UIMgr.Instance.GotoPanel(typeof(HUD));
        UIMgr.Instance.ClosePanel<VoyagePanel>();
    }

    public void OpenDetailsPanel() {
        UIMgr.Instance.GotoPanel(typeof(VoyageDetailsPanel));
        UIMgr.Instance.ClosePanel<VoyagePanel>();
    }

    /// <summary>
    /// The button swaps its own listener between hide and show; it dims to 0.3 alpha instead of
    /// vanishing so it can still be found.
    /// </summary>
    public void HideToggleUI() {
        toggleGrp.alpha = 0;
        toggleBtn.onClick.RemoveAllListeners();
        toggleBtn.onClick.AddListener(ShowToggleUI);
        toggleBtn.GetComponent<CanvasGroup>().alpha = 0.3f;
    }

    public void ShowToggleUI() {
        toggleGrp.alpha = 1;
        toggleBtn.onClick.RemoveAllListeners();
        toggleBtn.onClick.AddListener(HideToggleUI);
        toggleBtn.GetComponent<CanvasGroup>().alpha = 1;
    }

    /// <summary>
    /// Removes the button listeners added in OnEnter and stops the typewriter effect.
    /// </summary>
    protected override void OnExit() {
        base.OnExit();
        toggleBtn.onClick.RemoveAllListeners();
        tempCloseBtn.onClick.RemoveAllListeners();
        StopCoroutine(LineItemEnum(0));
        testTypeEffect.StopTypeText();
        detailsBtn.onClick.RemoveAllListeners();
    }
}
