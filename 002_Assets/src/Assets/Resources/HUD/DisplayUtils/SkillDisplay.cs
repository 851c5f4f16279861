/*
 * Shows one skill on a HUD card: its icon, localized name, value and an optional proficiency
 * range, and animates changes with DOTween. The Set overloads and SetProficiency write through the
 * Value, MaxProficiency and MinProficiency properties. Those setters refresh their labels only
 * when the number actually changes. AnimateValueTo tweens the same properties through getter and
 * setter delegates, so the labels count up or down frame by frame. Icons are looked up in the
 * inspector-filled skillKeys and skillSprites arrays.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using DG.Tweening.Core;

public class SkillDisplay : MonoBehaviour {

    public Image skillImg;
    public TextMeshProUGUI valueTxt;
    public TextMeshProUGUI typeTxt;

    public TextMeshProUGUI maxProfTxt;
    public TextMeshProUGUI minProfTxt;

    /// <summary>
    /// Parallel to skillSprites: skillKeys[i] maps to skillSprites[i], so both arrays must keep the
    /// same order, and skillSprites needs an entry at every index a key can match.
    /// </summary>
    public Skill[] skillKeys;
    public Sprite[] skillSprites;

    public Image upIcon;
    public Image downIcon;
    public Image plusIcon;

    public Skill skill;

    public ParticleSystem setParticle;

    [HideInInspector]
    public bool useFullSkillString = false;

    /// <summary>
    /// Starts at -1 so the first assignment of any other number counts as a change and writes the
    /// label; assigning -1 first leaves the label untouched.
    /// </summary>
    private int _value = -1;
    public int Value
    {
        get { return _value; }
        set
        {
            if (_value != value)
            {
                _value = value;

                if (valueTxt != null)
                {
                    valueTxt.text = value.ToString();
                }
            }
        }
    }

    private int _maxProf = -1;
    public int MaxProficiency 
    {
        get { return _maxProf; }
        set 
        {
            if (_maxProf != value)
            {
                _maxProf = value;

                if (maxProfTxt != null)
                {
                    maxProfTxt.text = _maxProf.ToString();
                }
            }        
        }
    }

    private int _minProf = -1;
    public int MinProficiency 
    {
        get { return _minProf; }
        set 
        {
            if (_minProf != value)
            {
                _minProf = value;

                if (minProfTxt != null)
                {
                    minProfTxt.text = _minProf.ToString();
                }
            }
        }
    }

    void SetParticlePlay()
    {
        if(setParticle != null)
        {
            setParticle.Play();
        }
    }

    public void Set(SkillEntry skill)
    {
        this.skill = skill.skill;
        Value = (int)skill.value;

        if (typeTxt != null)
        {
            typeTxt.text = SkillUtil.ToLocalizedName(skill.skill, useFullSkillString);
        }
        SetSkillIcon(skill.skill);
    }

    public void SetAsCoreAndProfAvg(SkillValue skillVal, SkillEntry skillEntry)
    {
        // Core plus the midpoint of the range, using integer division: core 100 with a range of 15
        // to 30 gives 100 + 45 / 2 = 100 + 22 = 122.
        Value = skillVal.core + (skillVal.range_max + skillVal.range_min) / 2;

        if (typeTxt != null)
        {
            typeTxt.text = SkillUtil.ToLocalizedName(skillEntry.skill, useFullSkillString);
        }
        SetSkillIcon(skillEntry.skill);
    }

    public void Set(Skill skill)
    {
        this.skill = skill;
        SetSkillIcon(skill);
    }

    //check to see if this skill display has prof in it
    public bool HasProficiencyDisplay()
    {
        return (this.maxProfTxt != null) || (this.minProfTxt != null);
    }

    public void SetProficiency(Skill skill, SkillValue value)
    {
        if (value != null)
        {
            this.Value = value.core;
            this.MaxProficiency = value.range_max;
            this.MinProficiency = value.range_min;
        }
    }

    public void Set(Skill skill, int value)
    {
        this.skill = skill;
        this.Value = value;

        if (typeTxt != null)
        {
            typeTxt.text = SkillUtil.ToLocalizedName(skill, useFullSkillString);
        }

         SetSkillIcon(skill);
    }

    public void Set(Skill skill, SkillValue value)
    {
        this.skill = skill;

        if (value != null)
        {
            this.Value = value.core;
            this.MaxProficiency = value.range_max;
            this.MinProficiency = value.range_min;
        }

        // After the block above, a null SkillValue shows 0 while the proficiency fields keep their
        // previous numbers.
        this.Value = value != null ? value.core : 0;

        if (typeTxt != null)
        {
            typeTxt.text = SkillUtil.ToLocalizedName(skill, useFullSkillString);
        }

        SetSkillIcon(skill);
    }

	void SetSkillIcon(Skill skill)
    {
        if (skillImg != null)
        {
            // An unmatched skill yields null, and the current sprite is then kept rather than
            // cleared.
            Sprite sprite = SpriteForSkill(skill);
            if (sprite != null)
            {
                skillImg.sprite = sprite;
            }
        }
    }

    /// <summary>
    /// Builds one step. The tween first moves the property from its current value to the target
    /// over time. The value label then flashes orange and back in two 0.3 s yoyo loops. Join
    /// attaches the label's scale-up-and-back to that flash, the last appended tween, so both run
    /// together. A null label skips only the scale part, and the particle plays when the step
    /// starts.
    /// </summary>
    Sequence AnimateValue(DOGetter<int> get, DOSetter<int> set, TextMeshProUGUI label, int value, float time = 0.5f)
    {
        Sequence seq = DOTween.Sequence();

        seq.Append(DOTween.To(get, set, value, time));
        seq.Append(valueTxt.DOColor(UIConfig.UIColor.Orange, 0.3f).SetLoops(2, LoopType.Yoyo));

        if (label != null)
        {
            seq.Join(label.transform.DOScale(2, 0.3f).SetLoops(2, LoopType.Yoyo));
        }
        seq.OnStart(() =>
        {
            SetParticlePlay();
        });

        return seq;
    }

    public Sequence AnimateValueTo(SkillValue endValue, float time = 0.5f)
    {
        return AnimateValueTo(endValue.core, endValue.range_max, endValue.range_min, time);
    }

    public Sequence AnimateValueTo(int core, float time = 0.5f)
    {
        // Passing the current range values makes both range comparisons below match, so only the
        // core is animated.
        return AnimateValueTo(core, _maxProf, _minProf, time);
    }

    public Sequence AnimateValueTo(int core, int range_max, int range_min, float time = 0.5f)
    {
        Sequence seq = DOTween.Sequence();
        // Each changed field starts 0.3 s after the previous changed one, and unchanged fields add
        // neither a step nor a delay. Example: if core and min change but max does not, core
        // starts at 0 s and min at 0.3 s. With nothing changed the sequence is empty.
        float curTime = 0;

        if (core != this._value)
        {
            seq.Insert(curTime, AnimateValue(() => { return Value; }, (v) =>
            {
                Value = v;
            }, valueTxt, core, time));
            curTime += 0.3f;
        }
        if (range_max != this._maxProf)
        {
            seq.Insert(curTime, AnimateValue(() => { return MaxProficiency; }, (v) =>
            {
                MaxProficiency = v;
            }, maxProfTxt, range_max, time));
            curTime += 0.3f;
        }
        if (range_min != this._minProf)
        {
            seq.Insert(curTime, AnimateValue(() => { return MinProficiency; }, (v) =>
            {
                MinProficiency = v;
            }, minProfTxt, range_min, time));
            curTime += 0.3f;
        }

        return seq;
    }

    Sprite SpriteForSkill(Skill skill)
    {
        // Linear search; the first matching key wins, and null is returned when none matches.
        for (int i = 0; i < skillKeys.Length; i++)
        {
            if (skillKeys[i] == skill)
            {
                return skillSprites[i];
            }
        }

        return null;
    }
}
