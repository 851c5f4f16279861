/*
 * Draws one battle stat as a row of point images plus an icon chosen by stat type and weapon. Set
 * lights the first value points, then lights up to bonus more points after them in highlight
 * orange, capped at the array length. SetColor tints every point and the icon.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TelveVia;
using TMPro;

public class ShipStatPrefab : MonoBehaviour
{
    [Serializable]
    public class StatIconSprites
    {
        public Sprite attackProjectile;
        public Sprite attackEnergy;
        public Sprite attackHybrid;
        public Sprite defense;
        public Sprite movement;
    }

    public enum BattleStatType
    {
        ATTACK,
        DEFENSE,
        MOVEMENT
    }

    public Image statIcon;
    public StatIconSprites statSprites;

    /// <summary>
    /// The array defaults to five points, but the inspector can change its length, and Set works
    /// from whatever length is present.
    /// </summary>
    public Image[] statPoints = new Image[5];

    public int statValue
    {
        get;
        private set;
    }

    public int statBonus
    {
        get;
        private set;
    }
    public void Set(BattleStatType type, int value, 
                    int bonus = 0, 
                    BattleWeaponType weapon = BattleWeaponType.Both)
    {
        statValue = value;
        statBonus = bonus;

        for (int i = 0; i < statPoints.Length; i++)
        {
            statPoints[i].gameObject.SetActive(i < statValue);
        }
        // len is the bonus clipped to the free points. With 5 points, value 2 and bonus 2, len is
        // 2 and points 3 and 2 turn orange. With value 4 and bonus 3, len is 1 and only point 4
        // lights. A value above the length makes len negative, so the loop is skipped.
        int len;
        if (statPoints.Length - value <= bonus)
        {
            len = statPoints.Length - value;
        }
        else
        {
            len = bonus;
        }
        while(len > 0)
        {
            int pos = statValue - 1 + len;
            statPoints[pos].gameObject.SetActive(true);
            statPoints[pos].color = UIConfig.UIColor.HighlightOrange;
            len--;
        }
        

        // Phaser gives the energy icon, Torpedo the projectile icon, and Both or any other weapon
        // the hybrid icon.
        if(type == BattleStatType.ATTACK)
        {
            if(weapon == BattleWeaponType.Phaser)
                statIcon.sprite = statSprites.attackEnergy;
            else if (weapon == BattleWeaponType.Torpedo)
                statIcon.sprite = statSprites.attackProjectile;
            else
                statIcon.sprite = statSprites.attackHybrid;
        }
        else if(type == BattleStatType.DEFENSE)
        {
            statIcon.sprite = statSprites.defense;
        }
        else if(type == BattleStatType.MOVEMENT)
        {
            statIcon.sprite = statSprites.movement;
        }
    }
    public void SetColor(Color c)
    {
        for (int i = 0; i < statPoints.Length; i++)
        {
            statPoints[i].color = c;
        }
        statIcon.color = c;
    }
}
