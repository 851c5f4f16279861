/*
 * Fills a container with one ItemDisplay per reward or fuel component, after clearing previous
 * children. Set flattens and sorts the rewards and skips dispute rewards. Entrances are staggered
 * by 0.33s per shown item, and currency and event amounts count up.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TalreRia;

public class RewardScrollView : MonoBehaviour
{
    public RectTransform rewardRoot;
    public ItemDisplay rewardItemPrefab;

    /// <summary>
    /// Clears Items
    /// </summary>
    public void Reset()
    {
        rewardRoot.ClearChildren();
    }

    public void Set(Reward[] rewards, bool doAni = true, bool preview = true)
    {
        Reset();
        if (rewards == null)
        {
            return;
        }
        // FlattenAndSort fills this map with override quantities; rewards missing from it fall
        // back to their own quantity.
        Dictionary<Reward, int> tooltipHash = new Dictionary<Reward, int>();
        rewards = Reward.FlattenAndSort(rewards, ref tooltipHash);
        // index counts only displayed items, so skipped dispute rewards leave no gap in the
        // stagger.
        int index = 0;
        for (int i = 0; i < rewards.Length; ++i)
        {
            if(rewards[i].type == Reward.Type.dispute)
                continue;
            
            ItemDisplay display = Instantiate(rewardItemPrefab);
            display.transform.SetParent(rewardRoot, false);
            display.Set(rewards[i], true);
            int tooltipOverrideVal = 0;
            if (!tooltipHash.TryGetValue(rewards[i], out tooltipOverrideVal))
            {
                tooltipOverrideVal = rewards[i].quantity;
            }
            // Claimed jackpot rewards get no badge.
            if (!(rewards[i].jackpot && rewards[i].claimed))
            {
                display.EnableBadge(rewards[i], preview);
            }
            if (rewards[i].type != Reward.Type.dispute)
            {
                // In preview the amount starts at 0; currency and event amounts are then set or
                // animated below.
                display.amount = preview ? 0 : tooltipOverrideVal;
            }
            if (rewards[i].type == Reward.Type.currency || rewards[i].type == Reward.Type.Event)
            {
                if (doAni)
                {
                    // The count starts 0.5s after the item's own fade-in. For example, the third
                    // shown item (index 2) fades in at 0.66s and counts from 1.16s.
                    display.AnimateAmount(tooltipOverrideVal, 0.33f * index + 0.5f);
                }
                else
                {
                    display.amount = tooltipOverrideVal;
                }
            }
            if (doAni)
            {
                display.AnimateIn(0.33f * index, 0.33f);
            }

            ++index;
        }
    }

    /// <summary>
    /// Fuel components are shown with their tank quantity in white, without filtering or animation.
    /// </summary>
    public void SetForFuelTank(FuelComponentDisplay[] fuelComponents, bool preview = true)
    {
        Reset();

        if (fuelComponents == null)
        {
            return;
        }

        int index = 0;

        for (int i = 0; i < fuelComponents.Length; ++i)
        {
            FuelComponentDisplay component = fuelComponents[i];
            ItemDisplay display = Instantiate(rewardItemPrefab);
            display.transform.SetParent(rewardRoot, false); 
            display.Set(component.Item, component.FuelTankQuantity, UIConfig.UIColor.White, null, true);

            ++index;
        }
    }
}
