/*
 * Drives one challenge card on the conflict screen. Show fills the card from a challenge and its
 * conflict, then calls UpdateCardSlot with no crew. UpdateCardSlot is the central refresh: for a
 * candidate crew member, or null, it sets drop acceptance, clickability, lock overlays and the
 * relative-difficulty label. The lock queries all read the stored challenge, so Show must run
 * first. The two animation methods share one DOTween sequence and kill any previous one before
 * building their own.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConflictButton : MonoBehaviour
{
    /// <summary>
    /// The card rises to a local Y of 300 when selected, and moves 1200 units left both when
    /// dismissed and as the starting point of the enter slide. Each move lasts half a second.
    /// </summary>
    private const float SELECTED_Y_POSITION = 300f;
    private const float DISMISSED_X_OFFSET = 1200f;
    private const float ANIMATION_TIME = 0.5f;
    public Button button;
    public TextMeshProUGUI title;
    public WebSprite vignette;
    public Image skill;
    public DropTarget crewCardSlot;
    public CanvasGroup cardSlotGroup;
    public CanvasGroup crewCardHighlight;
    public CanvasGroup emptyGroup;
    public Color hardColor;
    public Color moderateColor;
    public Color easyColor;
    public Image difficultyImage;
    public TextMeshProUGUI difficultyLevelText;
    public ItemDisplay rewardItem;
    public Button showRewardsBtn;
    public CanvasGroup rewardsHolder;
    public CanvasGroup lockGroup;
    public CanvasGroup lockTraitGroup;
    public CanvasGroup lockFactionGroup;
    public CanvasGroup lockFactionDetalGroup;
    public WebSprite factionIcon;
    public TextMeshProUGUI repDescriptionTxt;
    public TextMeshProUGUI traitName;
    public Image lockIcon;
    public TextMeshProUGUI difficulty;
    public Color positiveDifficultyModifierColor;
    public Color negativeDifficultyModifierColor;
    public Color neutralDifficultyModifierColor;
    public Conflict.Challenge challenge;
    public CrewCard crewCard;
    /// <summary>
    /// The resting local position, captured in Awake. DoEnterAnimation always slides the card back
    /// to this point.
    /// </summary>
    private Vector3 startPosition;
    /// <summary>
    /// Cached once in Show and not recomputed when UpdateCardSlot receives a different crew member.
    /// </summary>
    private bool anyCrewCanDoIt;
    /// <summary>
    /// The only sequence in flight. Its OnComplete clears this field, so a non-null value means an
    /// animation is still playing.
    /// </summary>
    private Sequence runningAnimation;
    private Color defaultDifficultyColor;
    private int difficultyValue;

    private void Awake()
    {
        startPosition = base.transform.localPosition;
        defaultDifficultyColor = difficultyImage.color;
    }

    public void Show(Conflict.ConflictProgress conflict, Conflict.Challenge challenge)
    {
        this.challenge = challenge;
        emptyGroup.SetVisible(true);
        title.text = challenge.name;
        vignette.ImageRef = challenge.image;
        
        ConflictPanel conflictPanel = UIMgr.Instance.FindPanel<ConflictPanel>();
        skill.sprite = conflictPanel.FindSkillIcon(challenge.skill);

        // The total includes conflict modifiers. For example, a base of 5 and a total of 7 picks
        // the positive colour, a total of 3 picks the negative colour, and a total of 5 stays
        // neutral.
        difficultyValue = conflict.GetTotalDifficulty(challenge);
        if(difficultyValue != challenge.difficulty)
        {
            difficulty.color = difficultyValue > challenge.difficulty ? positiveDifficultyModifierColor : negativeDifficultyModifierColor;
        }
        else
        {
            difficulty.color = neutralDifficultyModifierColor;
        }
        difficulty.text = difficultyValue.ToString();

        rewardsHolder.SetVisible(challenge.HasRewards());
        if(challenge.HasRewards())
        {
            // The click goes to OnRewardsPreview instead of the item's default handler.
            rewardItem.Set(challenge.critical.GetIconicReward(), useDefaultClickHandler: false, OnRewardsPreview);
        }
        anyCrewCanDoIt = GetAnyCrewCanDoIt();
        // Hides the placed crew card, and UpdateCardSlot(null) resets the locks to the state where
        // no crew member is chosen.
        crewCard.GetComponent<CanvasGroup>().SetVisible(false);
        UpdateCardSlot(null, conflict.mastery_level);
    }

    public void UpdateCardSlot(Crew crew, Quest.MasteryLevel masteryLevel)
    {
        string lockDescription = null;
        if (challenge != null)
        {
            lockDescription = challenge.GetLockDescription(crew);
        }
        // A crew member matches when it is non-null and the challenge reports no lock for it. If
        // challenge is null, lockDescription stays null, so any non-null crew member counts as a
        // match.
        bool isCardMatch = lockDescription == null && crew != null;
        // This is true only when no crew member in the conflict is locked. It is used below only
        // in the no-crew branch.
        bool shouldShowCrewCard = GetAllCrewCanDoIt();
        crewCardSlot.acceptDrops = isCardMatch;
        button.interactable = isCardMatch;

        Color difficultyColor = defaultDifficultyColor;
        string difficultyTitle = string.Empty;

        if (crew != null)
        {
            lockGroup.SetVisible(!isCardMatch);
            // The slot stays visible for a non-matching crew member if some other crew member
            // could take the challenge.
            cardSlotGroup.SetVisible(isCardMatch || anyCrewCanDoIt);
            if(isCardMatch && challenge != null)
            {
                RelativeDifficulty relativeDifficulty = challenge.CalculateRelativeDifficulty(crew, masteryLevel);
                // A value outside these three cases leaves the default colour and an empty label.
                switch(relativeDifficulty)
                {
                    case RelativeDifficulty.Easy:
                        difficultyColor = easyColor;
                        difficultyTitle = LanguageManager.Get("DifficultyEasy");
                        break;
                    case RelativeDifficulty.Moderate:
                        difficultyColor = moderateColor;
                        difficultyTitle = LanguageManager.Get("DifficultyModerate");
                        break;
                    case RelativeDifficulty.Hard:
                        difficultyColor = hardColor;
                        difficultyTitle = LanguageManager.Get("DifficultyHard");
                        break;
                }
            }
        }
        else
        {
            // With no crew chosen, the lock overlay hides only when every crew member qualifies.
            // Drops are allowed if any crew member does, which overrides the false set above.
            lockGroup.SetVisible(!shouldShowCrewCard);
            cardSlotGroup.SetVisible(anyCrewCanDoIt);
            crewCardSlot.acceptDrops = anyCrewCanDoIt;
        }

        difficultyImage.color = difficultyColor;
        difficultyLevelText.text = difficultyTitle;

        // The lock flags are recomputed from the challenge on every refresh, independently of the
        // match logic above.
        bool isTraitLocked = IsTraitLocked(crew);
        bool isFactionLocked = IsFactionLocked();
        
        bool isFailureLocked = IsFailureLocked();
        bool noCrewHasTrait = NoCrewHasTrait();

        // The faction group appears for faction or failure locks, but its detail part appears only
        // for a faction lock.
        lockFactionGroup.SetVisible(isFactionLocked || isFailureLocked);
        lockFactionDetalGroup.SetVisible(isFactionLocked);
        factionIcon.ImageRef = GetFactionLockIcon();
        
        title.enabled = !isFactionLocked && !isFailureLocked;
        lockTraitGroup.SetVisible(isTraitLocked);
        traitName.text = GetTraitLockDescription(crew);

        // When both locks apply, the faction text wins over the failure text.
        if(isFactionLocked){
            repDescriptionTxt.text = GetFactionLockDescription();
        }
        else if(isFailureLocked){
            repDescriptionTxt.text = GetFailureLockDescription();
        }
        else{
            repDescriptionTxt.text = string.Empty;
        }

        // The button turns negative even when the current crew member matches, if no crew member
        // in the conflict passes the trait check.
        if(isFactionLocked || isFailureLocked || noCrewHasTrait)
        {
            ColorBlock cb = button.colors;
            cb.highlightedColor = negativeDifficultyModifierColor;
            cb.normalColor = negativeDifficultyModifierColor;
            button.colors = cb;
        }
        else
        {
            ColorBlock cb = button.colors;
            cb.highlightedColor = neutralDifficultyModifierColor;
            cb.normalColor = neutralDifficultyModifierColor;
            button.colors = cb;
        }

        crewCardHighlight.SetVisible(lockDescription == null && crew != null);
    }

    public bool IsTraitLocked(Crew crew)
    {
        if(challenge != null)
        {
            if(challenge.GetTraitLockDescription(crew) != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true only when every crew member has a trait lock. An empty crew array therefore
    /// returns true, and a null challenge returns false.
    /// </summary>
    public bool NoCrewHasTrait()
    {
        if(challenge == null){
            return false;
        }
        // The cast throws InvalidCastException if the challenge's container is not a
        // ConflictProgress.
        Conflict.ConflictProgress conflict = (Conflict.ConflictProgress)(challenge.container);
        for(int i = 0; i < conflict.crew.Length; i++)
        {
            Crew myCrew = conflict.crew[i];
            if(challenge.GetTraitLockDescription(myCrew) == null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns null when there is no faction lock. If there is a faction lock but no faction can be
    /// resolved, it falls back to a fixed bug icon.
    /// </summary>
    public ImageRef GetFactionLockIcon()
    {
        if(challenge != null)
        {
            if(challenge.GetFactionLockDescription() != null)
            {
                Faction faction = challenge.GetFactionLock();
                if (faction == null)
                {
                    return new ImageRef
                    {
                        file = "/icons/bug.png"
                    };
                }
                return faction.reputation_icon;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns an empty string instead of null so the result can go straight into a text field.
    /// </summary>
    public string GetTraitLockDescription(Crew crew)
    {
        if(challenge != null)
        {
            if(challenge.GetTraitLockDescription(crew) != null)
            {
                return challenge.GetTraitLockDescription(crew);
            }
        }
        return string.Empty; 
    }

    public string GetFactionLockDescription()
    {
        if(challenge != null)
        {
            if(challenge.GetFactionLockDescription() != null)
            {
                return challenge.GetFactionLockDescription();
            }
        }
        return string.Empty; 
    }

    public bool IsFactionLocked()
    {
        if(challenge != null)
        {
            if(challenge.GetFactionLockDescription() != null)
            {
                return true;
            }
        }
        return false;
    }

    public string GetFailureLockDescription()
    {
        if(challenge != null)
        {
            if(challenge.GetFailureLockDescription() != null)
            {
                return challenge.GetFailureLockDescription();
            }
        }
        return string.Empty; 
    }

    public bool IsFailureLocked()
    {
        if(challenge != null)
        {
            if(challenge.GetFailureLockDescription() != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// This has no null check on challenge, so it must only run after Show has set one. An empty
    /// crew array gives false, while GetAllCrewCanDoIt gives true for the same input.
    /// </summary>
    public bool GetAnyCrewCanDoIt()
    {
        Conflict.ConflictProgress conflict = (Conflict.ConflictProgress)(challenge.container);
        for(int i = 0; i < conflict.crew.Length; i++)
        {
            Crew myCrew = conflict.crew[i];
            if(challenge.GetLockDescription(myCrew) == null)
            {
                return true;
            }
        }
        return false;
    }

    public bool GetAllCrewCanDoIt()
    {
        if(challenge == null){
            return false;
        }
        Conflict.ConflictProgress conflict = (Conflict.ConflictProgress)(challenge.container);
        for(int i = 0; i < conflict.crew.Length; i++)
        {
            Crew myCrew = conflict.crew[i];
            if(challenge.GetLockDescription(myCrew) != null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Kill(true) first completes the previous sequence, so the card starts from that animation's
    /// end state. When selected, the card waits 0.5s, then rises and fades together, taking 1s in
    /// total. When dismissed, it slides 1200 units left of its current X and fades over 0.5s. The
    /// returned sequence lets callers wait on it.
    /// </summary>
    public Sequence DoSelectAnimation(bool isSelected)
    {
        if(runningAnimation != null)
        {
            runningAnimation.Kill(true);
            runningAnimation = null;
        }
        runningAnimation = DOTween.Sequence();
        if(isSelected)
        {
            runningAnimation.AppendInterval(ANIMATION_TIME);
            runningAnimation.Insert(ANIMATION_TIME, transform.DOLocalMoveY(SELECTED_Y_POSITION, ANIMATION_TIME));
            runningAnimation.Insert(ANIMATION_TIME, this.FindOrCreate<CanvasGroup>().DOFade(0f, ANIMATION_TIME));
        }
        else
        {
            runningAnimation.Insert(0f, transform.DOLocalMoveX(transform.localPosition.x - DISMISSED_X_OFFSET, ANIMATION_TIME));
            runningAnimation.Insert(0f, this.FindOrCreate<CanvasGroup>().DOFade(0f, ANIMATION_TIME));
        }
        runningAnimation.OnComplete(() => runningAnimation = null);
        return runningAnimation;
    }

    /// <summary>
    /// Unlike DoSelectAnimation, this kills without completing, so a previous tween stops where it
    /// is. The card then snaps 1200 units left of startPosition and slides back while fading in.
    /// </summary>
    public void DoEnterAnimation()
    {
        if(runningAnimation != null)
        {
            runningAnimation.Kill();
            runningAnimation = null;
        }

        transform.localPosition = startPosition - new Vector3(DISMISSED_X_OFFSET, 0f);

        runningAnimation = DOTween.Sequence();
        runningAnimation.Insert(0f, transform.DOLocalMoveX(startPosition.x, ANIMATION_TIME));
        runningAnimation.Insert(0f, this.FindOrCreate<CanvasGroup>().DOFade(1f, ANIMATION_TIME));
        runningAnimation.OnComplete(() => runningAnimation = null);
    }
    /// <summary>
    /// Shows the same iconic reward used by the reward item, together with the critical data it
    /// comes from.
    /// </summary>
    public void OnRewardsPreview()
    {
        if (this.challenge != null && this.challenge.HasRewards())
        {
            ItemInfoPopup.ShowReward(this.challenge.critical.GetIconicReward(), false, false, this.challenge.critical);
        }
    }
}
