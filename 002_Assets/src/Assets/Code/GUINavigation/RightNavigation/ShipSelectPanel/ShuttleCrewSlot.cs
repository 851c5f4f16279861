using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TelveVia;
using System;
using TelveVia.ItemUtils;
using TMPro;

/// <summary>
/// Crew slot on a shuttle. The slot's skills, level and required trait drive the label, the crew
/// picker's filter and sort, and the bonus display.
/// </summary>
public class ShuttleCrewSlot : CrewSlot
{
    public TextMeshProUGUI minLevelText;
    public CanvasGroup requiredTraitGroup;
    public TextMeshProUGUI requiredTraitText;
    public Item currentConsumable;
    public IEnumerable<Crew> extraCrew;

    Shuttle.Slot _slot;


    public void Set(Shuttle.Slot s)
    {
        _slot = s;

        if (minLevelText != null)
        {
            // A level requirement is only shown above level 1.
            minLevelText.text = s.level > 1 ? LanguageManager.Get("RequiresLvl") + s.level : string.Empty;
        }

        if (requiredTraitGroup != null)
        {
            requiredTraitGroup.SetVisible(s.required_trait != null);
            if (requiredTraitText != null)
            {
                requiredTraitText.text = s.required_trait;
            }
        }


        Set(s.skills);


    }

    public override void SetCrew(Crew crew)
    {
        // Reset so the picker sorts by crew alone until a consumable is set again.
        currentConsumable = null;

        base.SetCrew(crew);
                
        if (crewCard.crew != null && crewCard.crew.activeLocation.status == CrewActiveStatus.Active)
        {
            // Override the active status which otherwise results in crew not being available
            crewCard.crew.activeLocation.status = CrewActiveStatus.PendingOnShuttle;           
        }

        // The select and unequip buttons only show while the crew is pending on this shuttle. Crew
        // in any other non-active state locks the slot.
        if (crewCard.crew != null && crewCard.crew.activeLocation.status != CrewActiveStatus.PendingOnShuttle)
        {
            btn.gameObject.SetActive(false); 
            unequipBtn.gameObject.SetActive(false);
        }
        else
        {
            btn.gameObject.SetActive(true);
            unequipBtn.gameObject.SetActive(true);
        }

        if (_slot!=null && crewCard.crew != null)
        {
            var bonus = _slot.GetBonusMultiplier(crewCard.crew);

            // A multiplier of exactly 1 means no bonus, so nothing is shown.
            if (bonus != 1f)
            {
                ShowBonus(bonus);
            }
            else
            {
                HideBonus();
            }
        }
        else
        {
            HideBonus();
        }
    }


    /// <summary>
    /// Adds the slot's ordering and the extra crew to the base picker, and filters by the slot's
    /// rules when a slot is set.
    /// </summary>
    protected override SelectCrewPanel.Builder SelectCrewBuilder()
    {
        var builder = base.SelectCrewBuilder();

        builder.CrewSorter(CrewSortingFunction);
        builder.ExtraCrew(extraCrew);
        
        if (_slot != null)
        {
            builder.CrewFilter(_slot.ValidateCrew);
        }

        return builder;
    }

    /* The shuttle crew list sorting used to be quite complex because different
     * crew have different values for skill based on whether they have specific
     * traits. The sorting would filter that shuttle slots skills, then look for 
     * a crew with that trait, then present those at the top. It would then repeat 
     * the process for skills to find crew that had those skills. This meant the list
     * could be assembled by consider each skill in turn.
     * 
     * This isn't going to work if ships slots have multiple skills, and we want
     * the crew to be best for whatever combination of skill skill/traits is present
     * in a shuttle. So the below approach is more straightforward. It ignore individual skills
     * and considers an hypothetical crew's "skills" as the total bonus they would provide 
     * to the shuttle in its current configuration.
     */
    public int CrewSortingFunction(Crew c1, Crew c2)
    {
        // To keep things straightforward, we're overloading the
        // absolute meaning of this float. Instead of representing a skill value
        // as used to calculate combat bonuses in battle, it represents the effective
        // multiplier that crew would provide for this specific shuttle.
        float cs1 = _slot.CalcSkillValue(c1, currentConsumable);
        float cs2 = _slot.CalcSkillValue(c2, currentConsumable);

        // Sorted descending by effective skill value, then max rarity, rarity and level. The last
        // tie is broken ascending by archetypeId so the order is stable between opens.
        var result = cs2.CompareTo(cs1);

        if (result != 0)
            return result;

        result = c2.maxRarity.CompareTo(c1.maxRarity);
        if (result != 0)
            return result;

        result = c2.rarity.CompareTo(c1.rarity);
        if (result != 0)
            return result;

        result = c2.level.CompareTo(c1.level);

        if (result != 0)
            return result;

        return c1.archetypeId.CompareTo(c2.archetypeId);
    }

    /// <summary>
    /// Requires assigned crew. Without a slot any crew counts, otherwise the slot's validation
    /// decides.
    /// </summary>
    public bool HasValidCrewForSendingShuttle()
    {
        if (crewCard.crew != null)
        {
            if (_slot != null)
            {
                return _slot.ValidateCrew(crewCard.crew);
            }
            else
            {
                return true;
            }
        }
        else
        {
                return false;
        }
    }

    /// <summary>
    /// Returns 0 when there is no slot or no crew.
    /// </summary>
    public float SkillValue(Item consumable)
    {
        if (_slot!=null && crewCard.crew!=null)
        {
            return _slot.CalcSkillValue(crewCard.crew, consumable);
        }
        else
        {
             return 0;
        }
    }
}
