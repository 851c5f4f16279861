/*
 * Runs the crew fusion screen. A target crew on the left is combined with another crew picked on
 * the right. When the honor feature is on, it can instead be combined with a stack of honorable
 * citation items, shown in an extra slot past the end of the crew list. Show fills the candidate
 * list and both cards, the arrow buttons step indices through that list, and every change
 * recomputes the predicted level, the predicted rarity and the fuse button state. Confirming sends
 * the fuse request with the UI locked. On success the panel plays an animation, reports the fused
 * crew, closes and returns to the crew details panel for the resulting crew.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DoozyUI;
using TMPro;
using UnityEngine.UI;

public class FusionPanel : UIPanel {

    public override UIMgr.LayerNames Layer
    {
        get { return UIMgr.LayerNames.Fullscreen; }
    }

    public Button closeBtn;

    public BuyButton fusionBtn;

    public Button honorBtn;

    public FusionCrew first;
    public FusionCrew second;

    public ItemDisplay itemDisplay;
    public GameObject levelDisplay;
    public TextMeshProUGUI resultLevelText;

    public TextMeshProUGUI crewNameText;
    public RarityDisplay resultRarityDisplay;
    public RarityDisplay rightRarityDisplay;

    public Animation rightGrpAnim;

    public AudioClip fuseSound;
    public AudioClip fuseCompleteSound;

    /// <summary>
    /// Candidate list shared by both sides, with the target crew always at index 0. It is rebuilt
    /// on each setup Open and set to null in OnExit.
    /// </summary>
    List<Crew> _eligibleCrew;

    /// <summary>
    /// Target crew given to Show. OnFuseComplete replaces it with the crew looked up on the
    /// character after the fuse, and OnClose passes it to the crew details panel.
    /// </summary>
    Crew _contextCrew;

    public ParticleSystem fusionParticle;
    public ParticleSystem sparkleParticle;

    public GameObject sparkleAnimation;


    public CanvasGroup[] groupsToFade;
    public RectTransform resultsBox;
    /// <summary>
    /// Captured once in Start so each Open can undo the move and scale that AnimateFusion applies
    /// to the results box.
    /// </summary>
    Vector3 resultsBoxStartPos;

    public List<Crew> EligibleCrew
    {
        get { return _eligibleCrew; }
    }

    public TextMeshProUGUI honor_instruction;

    bool ShowingFuseItem
    {
        // SetSecondListIndex marks the citation slot by clearing the right card's crew, so an
        // empty right card means an item fuse rather than a crew fuse.
        get { return second.card.crew == null; }
    }

    void Start()
    {
        resultsBoxStartPos = resultsBox.localPosition;
    }

    public static void Show(Crew targetCrew, List<Crew> sourceCrew)
    {
        // The setup overload runs before the panel's own Open, so the list and both cards are
        // filled by the time the panel is shown.
        UIMgr.Instance.EnsurePanel<FusionPanel>(delegate(FusionPanel panel)
        {
            panel.Open(targetCrew, sourceCrew);
            panel.Open();
        });

    }

    void Open(Crew targetCrew, List<Crew> sourceCrew)
    {
        _contextCrew = targetCrew;

        crewNameText.text = _contextCrew.name;

        // Get a copy of the crew list.
        if (sourceCrew == null)
        {
            _eligibleCrew = new List<Crew>();
        }
        else
        {
            _eligibleCrew = new List<Crew>(sourceCrew);
        }

        // Note that the context crew is always first.
        _eligibleCrew.Insert(0, _contextCrew);

        // The left side starts on the target crew and the right side on the first source crew.
        // With an empty source list, index 1 equals the list count, so the right side opens
        // straight on the citation slot.
        first.listIndex = 0;
        first.card.crew = _contextCrew;

        // Get the crew that can be used to fuse the first half.
        SetSecondListIndex(1);

        // Fade in the groups.
        for (int i = 0; i < groupsToFade.Length; i++)
        {
            groupsToFade[i].SetVisible(true);
        }

        resultsBox.localPosition = resultsBoxStartPos;
        resultsBox.localScale = Vector3.one;
    }

    void SetSecondListIndex(int index)
    {
        second.listIndex = index;
        // An index at or past the end of the list selects the citation slot, and only when honor
        // is enabled. Example: the target plus two source crew give a count of 3, so index 3 is
        // the citation slot.
        if (second.listIndex >= _eligibleCrew.Count && Account.Instance.environment.honorEnabled)
        {
            Item honorableCitation = _contextCrew.FindCompatibleFuseItem();
            if (honorableCitation == null)
            {
                // No compatible citation is owned, so a placeholder is shown with a red 0/cost
                // count. Its image suffix is maxRarity minus 2, so a max rarity of 5 picks suffix
                // 3.
                itemDisplay.Set(
                    "Honorable Citation",
                    new ImageRef("items/consumables/honorable_citation_item_" + (_contextCrew.maxRarity - 2)),
                    _contextCrew.maxRarity,
                    _contextCrew.maxRarity,
                    0, //ownedQuantity
                    string.Format("0/{0}", first.card.crew.FuseItemCost)
                    ); //displayText
                itemDisplay.txtAmount.color = UIConfig.UIColor.RedIncomplete;
            }
            else
            {
                // The count turns red while the owned quantity is below the left crew's
                // FuseItemCost. For example, 2 owned against a cost of 5 shows 2/5 in red.
                if (honorableCitation.Quantity < first.card.crew.FuseItemCost)
                {
                    itemDisplay.txtAmount.color = UIConfig.UIColor.RedIncomplete;
                }
                else
                {
                    itemDisplay.txtAmount.color = UIConfig.UIColor.White;
                }
                itemDisplay.Set(honorableCitation, true);
                itemDisplay.SetQuantity(string.Format("{0}/{1}", honorableCitation.Quantity, first.card.crew.FuseItemCost));
            }

            itemDisplay.gameObject.SetActive(true);
            second.statusText.gameObject.SetActive(false);

            levelDisplay.SetActive(false);

            // Clearing the card's crew is what makes ShowingFuseItem true for the level, rarity,
            // button and fuse logic.
            second.card.crew = null;
            second.card.gameObject.SetActive(false);
            honorBtn.gameObject.SetActive(true);
            rightRarityDisplay.SetRarity(1, _contextCrew.maxRarity);
        }
        else
        {
            levelDisplay.SetActive(true);
            second.statusText.gameObject.SetActive(true);

            second.card.gameObject.SetActive(true);
            // Any other index shows that crew's card and status text, and hides the item display
            // and the honor store button.
            second.card.crew = _eligibleCrew[index];
            itemDisplay.gameObject.SetActive(false);
            honorBtn.gameObject.SetActive(false);
        }
    }

    protected override void OnEnter()
    {
        base.OnEnter();

        // Rebuilds the right slot from its current index before the arrows and the fuse button are
        // configured.
        UpdateItemUI();

        sparkleAnimation.SetActive(true);
        sparkleParticle.Play();

        closeBtn.onClick.AddListener(OnClose);
        fusionBtn.button.onClick.AddListener(FuseCrew);

        UpdateFuseButton();

        // The left side can only move when there is a crew other than the target and the one on
        // the right, so it needs more than two entries. The right side needs at least one entry
        // besides the left.
        first.leftBtn.interactable = _eligibleCrew.Count > 2;
        first.rightBtn.interactable = _eligibleCrew.Count > 2;
        second.leftBtn.interactable = _eligibleCrew.Count > 1;
        second.rightBtn.interactable = _eligibleCrew.Count > 1;

        // Listeners are added on every enter and all removed in OnExit, so reopening the panel
        // does not stack handlers.
        first.leftBtn.onClick.AddListener(delegate() { OnCrewChange(first, second, -1); });
        first.rightBtn.onClick.AddListener(delegate() { OnCrewChange(first, second, 1); });
        first.actionBtn.onClick.AddListener(delegate() { OnCrewAction(first); });

        second.leftBtn.onClick.AddListener(delegate() { OnCrewChange(second, first, -1); });
        second.rightBtn.onClick.AddListener(delegate() { OnCrewChange(second, first, 1); });
        second.actionBtn.onClick.AddListener(delegate() { OnCrewAction(second); });

        // Direction 0 keeps both indices. It still refreshes each side's status text and action
        // button, and the result preview.
        OnCrewChange(first, second, 0);
        OnCrewChange(second, first, 0);       

        if (Account.Instance.environment.honorEnabled)
        {
            honorBtn.onClick.AddListener(delegate() { GoToHonorStore();});
        }
        else
        {
            // Without honor, the store button and its instruction text stay hidden.
            honorBtn.gameObject.SetActive(false);
            honor_instruction.gameObject.SetActive(false);
        }
    }

    protected override void OnExit()
    {
        base.OnExit();

        closeBtn.onClick.RemoveAllListeners();
        fusionBtn.button.onClick.RemoveAllListeners();
        sparkleAnimation.SetActive(false);

        first.leftBtn.onClick.RemoveAllListeners();
        first.rightBtn.onClick.RemoveAllListeners();
        first.actionBtn.onClick.RemoveAllListeners();
        // Both cards and the list are emptied here and refilled only by the next setup Open.
        first.card.crew = null;

        second.leftBtn.onClick.RemoveAllListeners();
        second.rightBtn.onClick.RemoveAllListeners();
        second.actionBtn.onClick.RemoveAllListeners();
        second.card.crew = null;

        itemDisplay.gameObject.SetActive(false);

        _eligibleCrew = null;

        fusionParticle.Stop();
        sparkleParticle.Stop();
        
        honorBtn.onClick.RemoveAllListeners();
    }

    void OnClose()
    {
        // The crew is copied to a local before the field is cleared, and that local is used to
        // reopen the details panel.
        Close();

        Crew resultCrew = _contextCrew;
        _contextCrew = null;

        // Go back to the crew details panel we originally came from.
        CrewDetailsPanel.Open(resultCrew, resultCrew.IsImmortal(), false, false);
    }

    void GoToHonorStore()
    {
        UIMgr.Instance.GotoPanel(typeof(HonorStorePanel));
        UIMgr.Instance.ClosePanel<FusionPanel>();
    }

    void UpdateItemUI ()
    {
        // Reapplies the right side's current index so the citation count and its colour show the
        // latest item quantity.
        SetSecondListIndex(second.listIndex); 
    }

    // Prompt the user if they want to fuse.
    void FuseCrew()
    {
        // Chooses among three prompts. A same-archetype fuse uses a message that depends on
        // whether the right crew's rarity is below 3. Different archetypes get the cross fuse
        // message. The citation slot gets the item message with its cost.
        if (!ShowingFuseItem)
        {
            // Normal fusing
            if (first.card.crew.archetypeId == second.card.crew.archetypeId)
            {     
                string message;
                if (second.card.crew.rarity < 3)
                {
                    message = "FuseCrewStandardMessage";
                }
                else
                {
                    message = "FuseCrewHighRarityMessage";
                }
                ConfirmationPopupPanel.Build()
                    .TMessage(message, second.card.crew.name, ExpectedRarity(), second.card.crew.maxRarity, ExpectedLevel())
                                      .TTitle("FuseCrewTitle")
                                      .ConfirmText(LanguageManager.Get("FuseAction"))
                                      .UseBigConfirm()
                                      .OnConfirm(OnFuseConfirm)
                                      .Show();
            }
            else
            {
                ConfirmationPopupPanel.Build()
                      .TMessage("CrossFuseCrewMessage", first.card.crew.name, second.card.crew.name)
                                      .TTitle("FuseCrewTitle")
                                      .ConfirmText(LanguageManager.Get("FuseAction"))
                                      .UseBigConfirm()
                                      .OnConfirm(OnFuseConfirm)
                                      .Show();
                
            }
        }
        else
        {
            ConfirmationPopupPanel.Build()
                .TMessage("FuseCrewWithItemMessage", first.card.crew.name, ExpectedRarity(), first.card.crew.maxRarity, ExpectedLevel(), "Honorable Citation", first.card.crew.FuseItemCost)
                .TTitle("FuseCrewTitle")
                .ConfirmText(LanguageManager.Get("FuseAction"))
                .UseBigConfirm()
                .OnConfirm(OnFuseConfirm)
                .Show();
        }
    }

    void OnFuseConfirm()
    {
        // Locks the UI and disables the button while the request is pending. OnFuseComplete
        // unlocks the UI on success, and failures go to the standard error handler.
        UIMgr.Instance.IsUILocked = true;
        fusionBtn.button.interactable = false;


        if (!ShowingFuseItem)
        {
            // Crew ids are read from the cards when the request is sent. OnFuseComplete reads the
            // same cards again, and they stay set until OnClose runs after the animation.
            CrewMessages.Fuse(first.card.crew.id, second.card.crew.id, OnFuseComplete, ErrorPanel.DoStandardErrorUnlockUI);
        }
        else
        {
            CrewMessages.FuseWithHonorableCitations(first.card.crew.id, OnFuseComplete, ErrorPanel.DoStandardErrorUnlockUI);
        }
    }

    void OnFuseComplete(NetMsg.Response response)
    {
        UIMgr.Instance.IsUILocked = false;

        if (!ShowingFuseItem)
        {
            // A cross fuse creates a crew whose id comes back in the response under
            // cross_fuse_result.
            bool crossFuse = first.card.crew.archetypeId != second.card.crew.archetypeId;
            if (crossFuse)
            {
                EphemeralCrossFuseResponse output = new EphemeralCrossFuseResponse();
                response.DeserializeInto("cross_fuse_result", output);
                _contextCrew = Account.Instance.character.FindCrew(output.crew_id);
            }
            else
            {
                // If we did a regular fuse, the id of our context mate should still be valid so go ahead and use it.
                _contextCrew = Account.Instance.character.FindCrew(first.card.crew.id);
                // After a same-archetype fuse, if the left crew is no longer found on the
                // character, this falls back to the right crew's id.
                _contextCrew = _contextCrew != null ?  _contextCrew : Account.Instance.character.FindCrew(second.card.crew.id);
            }
        }
        else
        {
            // If we consumed an item, the id of our context mate should still be valid.
            _contextCrew = Account.Instance.character.FindCrew(first.card.crew.id);
        }

        // The panel stays open during the animation and is closed at its end.
        StartCoroutine(AnimateFusion(_contextCrew));
    }

    IEnumerator AnimateFusion (Crew crew)
    {
        fusionParticle.Play();

        UISoundMgr.PlayClip(fuseSound);

        for (int i = 0; i < groupsToFade.Length; i++)
        {
            // Fades the groups and moves the results box to (0, 25) at double scale over 1.5
            // seconds. The full wait is 3 seconds before the fused crew is reported and the panel
            // closes.
            groupsToFade[i].DOVisible(false, 1.5f);
        }

        resultsBox.DOAnchorPos(new Vector2(0, 25), 1.5f).SetEase (Ease.OutExpo);
        resultsBox.DOScale(2, 1.5f).SetEase(Ease.OutExpo);

        yield return new WaitForSeconds(3);

        Account.Instance.character.DispatchCrewFused(crew);
        OnClose();

        // Plays after OnClose has closed this panel and opened the crew details panel.
        UISoundMgr.PlayClip(fuseCompleteSound);
    }

    // Moves to the next crew in the sequence. Direction can be -1 for previous crew or +1 for next crew.
    void OnCrewChange (FusionCrew crew, FusionCrew otherCrew, int direction)
    {
        // The step is applied first, then wrapped into range and moved past the other side's
        // index.
        int changedIndex = crew.listIndex + direction;

        int rawCrewSequenceCount = _eligibleCrew.Count;
        int validHonorableCitationCrewSequenceCount;
        // Only the right side gets the extra citation slot. When the right side is stepped, this
        // compares its index with itself. The left index is kept apart from the right index by the
        // step below.
        if(crew.listIndex == second.listIndex && Account.Instance.environment.honorEnabled)
        {
            validHonorableCitationCrewSequenceCount = 1;
        }
        else
        {
            validHonorableCitationCrewSequenceCount = 0;
        }
        // The double modulo keeps negative steps in range. With 3 crew plus the citation slot (a
        // total of 4), stepping left from 0 gives (-1 % 4 + 4) % 4 = 3, and stepping right from 3
        // gives 0.
        int totalCrewSequenceCount = rawCrewSequenceCount + validHonorableCitationCrewSequenceCount;

        // Wrap the index value with proper MOD logic.
        crew.listIndex = ((changedIndex % totalCrewSequenceCount) + totalCrewSequenceCount) % totalCrewSequenceCount;

        // If we wrapped to make the two crew equal, we should make the change recursively.
        if (crew.listIndex == otherCrew.listIndex)
        {
            // Landing on the other side's index steps once more in the same direction, so the two
            // sides never show the same crew. For example, the right side moving from 3 to 0 while
            // the left is on 0 carries on to 1.
            OnCrewChange(crew, otherCrew, direction);
            return;
        }

        // If we're changing crew on the item/fuser side, we need a special case for the item.
        if (crew.listIndex == second.listIndex)
        {
            // This is true only for the right side, because the left index was just made different
            // from the right one. It switches the right slot between a crew card and the citation
            // item.
            UpdateItemUI();
        }

        if (direction == 1)
        {
            // The right group's transition plays in the direction of travel for either side.
            rightGrpAnim.Play("fadeIn_left");
        }
        else
        {
            rightGrpAnim.Play("fadeIn_right");
        }

        // The citation slot has no crew, so its action button is hidden.
        if (crew.listIndex < _eligibleCrew.Count)
        {
            Crew changedCrew = _eligibleCrew[crew.listIndex];
            crew.card.crew = changedCrew;

            bool showAction = false;
            // Only crew on a shuttle get an action button, which leads to the shuttle screens.
            // Voyage and battle station duty only change the status text.
            if (changedCrew.ActiveStatus == CrewActiveStatus.OnShuttle)
            {
                showAction = true;
                crew.statusText.text = LanguageManager.Get("FusionPanel_StatusShuttle");
            }
            else if (changedCrew.ActiveStatus == CrewActiveStatus.OnVoyage)
            {
                crew.statusText.text = LanguageManager.Get("FusionPanel_StatusVoyage");
            }
            else if (changedCrew.PassiveStatus == CrewPassiveStatus.InBattleStation)
            {
                crew.statusText.text = LanguageManager.Get("FusionPanel_StatusBattleStation");
            }
            else
            {
                crew.statusText.text = LanguageManager.Get("FusionPanel_StatusAvailable");
            }
            crew.actionBtn.gameObject.SetActive(showAction);
        }
        else
        {
            crew.actionBtn.gameObject.SetActive(false);
        }

        AfterCrewChange();
    }

    void OnCrewAction(FusionCrew crew)
    {
        // Closes the fusion panel first. It then opens the shuttle itself while it is in process,
        // or the shuttle bay once it has completed. In any other shuttle state the panel only
        // closes.
        if (crew.card.crew.ActiveStatus == CrewActiveStatus.OnShuttle)
        {
            Shuttle shuttle = Account.Instance.character.FindShuttleAdventureOccupyingCrew(crew.card.crew);
            if (shuttle != null)
            {
                OnClose();
                if (shuttle.state == Shuttle.State.InProcess)
                {
                    ShuttlePanel.Show(shuttle);
                }
                else if (shuttle.state == Shuttle.State.Completed)
                {
                    UIMgr.Instance.TogglePanel(typeof(ShuttleBayPanel));
                }
            }
        }
    }

    int ExpectedLevel()
    {
        if (!ShowingFuseItem)
        {
            // Fusing two crew keeps the higher level, so levels 20 and 35 give 35. A citation fuse
            // keeps the left crew's level.
            return System.Math.Max(first.card.crew.level, second.card.crew.level);
        }

        return first.card.crew.level;
    }

    int ExpectedRarity()
    {
        if (!ShowingFuseItem)
        {
            // Rarities add up to the cap. With a max of 5, rarities 2 and 2 give 4, and 3 and 3
            // give 5. A citation raises the left crew's rarity by one, with the same cap.
            return System.Math.Min(first.card.crew.rarity + second.card.crew.rarity, first.card.crew.maxRarity);
        }

        return System.Math.Min(first.card.crew.rarity + 1, first.card.crew.maxRarity);
    }

    int ExpectedRarityCross()
    {
        // A cross fuse predicts one above the higher rarity, with no cap. AfterCrewChange shows it
        // against a maximum of the left crew's maxRarity plus 1.
        return System.Math.Max(first.card.crew.rarity, second.card.crew.rarity) + 1;
    }

    bool IsCrewFusable(Crew crew)
    {
        // A crew counts as fusable only while ActiveIdle is true. Any busy crew on either side
        // disables the fuse button.
        return crew.ActiveIdle;
    }

    void UpdateFuseButton()
    {
        if (!ShowingFuseItem)
        {
            fusionBtn.Set(LanguageManager.Get("FuseAction"));
            fusionBtn.button.interactable = IsCrewFusable(first.card.crew) && IsCrewFusable(second.card.crew);
        }
        else
        {
            fusionBtn.Set(LanguageManager.Get("FuseAction"));
            Item honorableCitation = first.card.crew.FindCompatibleFuseItem();
            // A missing citation counts as 0 owned, so the button stays disabled whenever the cost
            // is above zero.
            int currentQuantity = honorableCitation == null ? 0 : honorableCitation.Quantity;
            fusionBtn.button.interactable = IsCrewFusable(first.card.crew) && (currentQuantity >= first.card.crew.FuseItemCost);
        }
    }

    void AfterCrewChange()
    {
        // The level, rarity and button are recomputed after every index change on either side.
        resultLevelText.text = LanguageManager.Get("FusionPanel_ResultLevel", ExpectedLevel().ToString());
        if (!ShowingFuseItem)
        {
            if (first.card.crew.archetypeId == second.card.crew.archetypeId)
            {
                resultRarityDisplay.SetRarity(ExpectedRarity(), first.card.crew.maxRarity);
            }
            else
            {
                resultRarityDisplay.SetRarity(ExpectedRarityCross(), first.card.crew.maxRarity + 1);
            }
        }
        else
        {
            // In citation mode the item count is refreshed before the left crew's rarity plus one
            // is shown.
            UpdateItemUI();
            resultRarityDisplay.SetRarity(ExpectedRarity(), _contextCrew.maxRarity);
        }
        UpdateFuseButton();
    }

    /// <summary>
    /// Serializable so each side's card, arrows, status text and action button can be assigned in
    /// the inspector. listIndex is runtime state that indexes the candidate list, where a value
    /// equal to the list count means the citation slot.
    /// </summary>
    [System.Serializable]
    public class FusionCrew
    {
        public CrewCard card;
        public Button leftBtn;
        public Button rightBtn;
        public TextMeshProUGUI statusText;
        public Button actionBtn;

        [HideInInspector]
        public int listIndex;
    }
}
