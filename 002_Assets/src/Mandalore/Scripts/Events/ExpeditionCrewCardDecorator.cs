/*
 * Decorates a crew card with expedition effects. Init binds an expedition and a card and
 * subscribes to the card's crew-set event. ApplyStatic then recomputes the bonus marker, the tired
 * flag, the debuff badge and a skill-modifier callback, which the card uses through
 * GetModifiedSkill to scale each skill. UpdateDebuffs starts a delayed coroutine that animates
 * skill values down and pulses the debuff badge. KillTransitions runs before each start, so at
 * most one such coroutine and tween sequence is alive at a time.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExpeditionCrewCardDecorator : MonoBehaviour
{
    public CanvasGroup debuffGroup;
    public TextMeshProUGUI debuffCounterText;
    public CanvasGroup bonusCrewGroup;

    /// <summary>
    /// Tween that pulses the debuff group; KillTransitions kills and clears it before a new one is
    /// built.
    /// </summary>
    private Sequence _debuffSequence = null;

    private GameEvent.ExpeditionContent _expedition;
    private CrewCard _crewCard;
    /// <summary>
    /// Handle of the pending UpdateDebuffsDelayed run, kept so a repeated UpdateDebuffs call can
    /// stop it.
    /// </summary>
    private Coroutine _delayedDebuffUpdate;

    public void Init(GameEvent.ExpeditionContent expedition, CrewCard card)
    {
        _expedition = expedition;

        // Unsubscribe from the previous card first, so re-initialising on another card does not
        // leave ApplyStatic attached to both.
        if (_crewCard != null)
        {
            _crewCard.OnCrewSet -= ApplyStatic;
        }

        _crewCard = card;
        _crewCard.OnCrewSet += ApplyStatic;

        ApplyStatic();
    }

    private void ApplyStatic()
    {
        // With no expedition the card is reset to neutral: both badges hidden, the skill modifier
        // removed and the tired flag cleared.
        if (_expedition == null)
        {
            if (debuffGroup != null)
                UIExtensions.SetVisible(debuffGroup, false);

            if (bonusCrewGroup != null)
                UIExtensions.SetVisible(bonusCrewGroup, false);

            _crewCard.SetSkillModifier(null);

            if (_crewCard.crew != null)
            {
                _crewCard.crew.Tired = false;
            }
        }
        else
        {
            if (bonusCrewGroup != null)
            {
                UIExtensions.SetVisible(bonusCrewGroup, _expedition.IsSpecial(_crewCard.crew));
            }

            int debuffs = _expedition.GetCrewDebuffs(_crewCard.crew);

            if (_crewCard.crew != null)
            {
                // Any debuff count above zero marks the crew as tired.
                _crewCard.crew.Tired = (debuffs > 0);
            }

            if (debuffGroup != null)
            {
                UIExtensions.SetVisible(debuffGroup, debuffs > 0);
                UpdateDebuffCounter(_crewCard, debuffs);
            }

            // The scaling callback is set before UpdateMutableCrewUI runs.
            _crewCard.SetSkillModifier(GetModifiedSkill);
            _crewCard.UpdateMutableCrewUI();
        }
    }

    public void UpdateDebuffs(float seconds)
    {
        if (debuffGroup == null)
            return;

        KillTransitions();

        // The handle is stored so KillTransitions can cancel this run if UpdateDebuffs is called
        // again before it finishes.
        _delayedDebuffUpdate = StartCoroutine(UpdateDebuffsDelayed(seconds));
    }

    private IEnumerator UpdateDebuffsDelayed(float seconds)
    {
        yield return Yielders.Seconds(seconds);

        float modifier = _expedition.GetCrewSkillModifier(_crewCard.crew);

        // A modifier below 1 means reduced skills. For example, 0.75 on a skill of 200 animates to
        // 150, and 0.7 on 55 gives 38.5, truncated to 38.
        if (modifier < 1)
        {
            _crewCard.crew.SetTiredQuiet(true);

            SkillEntry[] skills = _crewCard.crew.GetSkillEntries();
            for (int i = 0; i < _crewCard.skillDisplays.Length; ++i)
            {
                SkillDisplay display = _crewCard.skillDisplays[i];
                // Skips empty display slots and any display beyond the crew's skill list, so the
                // two arrays may differ in length.
                if (display == null || i >= skills.Length)
                    continue;

                display.AnimateValueTo((int)(skills[i].value * modifier), 0.5f);
                if (display.valueTxt != null)
                {
                    display.valueTxt.color = UIConfig.UIColor.TiredPink;
                }
            }

            // Fades the badge to 0.2 over 0.2s, back to full over 0.6s, then punches the counter's
            // scale for 1s.
            _debuffSequence = DOTween.Sequence();
            _debuffSequence.Join(debuffGroup.DOFade(0.2f, 0.2f));
            _debuffSequence.Append(debuffGroup.DOFade(1f, 0.6f));
            _debuffSequence.Append(debuffCounterText.transform.DOPunchScale(Vector3.zero, 1f, 10, 0.3f));

            UpdateDebuffCounter(_crewCard, _expedition.GetCrewDebuffs(_crewCard.crew));
        }
        else if (debuffGroup != null)
        {
            UIExtensions.SetVisible(debuffGroup, false);
        }
    }

    void KillTransitions()
    {
        if (_debuffSequence != null)
        {
            _debuffSequence.Kill();
            _debuffSequence = null;
        }

        if (_delayedDebuffUpdate != null)
        {
            StopCoroutine(_delayedDebuffUpdate);
            _delayedDebuffUpdate = null;
        }
    }

    /// <summary>
    /// Skill callback for the card. It returns 0 when there is no crew; otherwise it returns the
    /// raw skill times the expedition modifier (1 with no expedition), truncated. For example, 0.5
    /// on a skill of 7 gives 3.
    /// </summary>
    private int GetModifiedSkill(Crew crew, Skill skill)
    {
        if (crew == null)
        {
            return 0;
        }

        float modifier = _expedition != null ? _expedition.GetCrewSkillModifier(crew) : 1;

        return (int)(modifier * crew.GetSkillValue(skill));
    }

    /// <summary>
    /// The number is shown only for two or more debuffs. Zero or one leaves the text transparent,
    /// and in ApplyStatic the visible group alone marks a single debuff.
    /// </summary>
    private void UpdateDebuffCounter(CrewCard card, int debuffs)
    {
        if (debuffs <= 0)
        {
            debuffCounterText.alpha = 0;
        }
        else if (debuffs == 1)
        {
            debuffCounterText.alpha = 0;
        }
        else
        {
            debuffCounterText.alpha = 1;
            debuffCounterText.text = debuffs.ToString();
        }
    }
}
