/*
 * Passes a game event's phase goals to a progress poller and labels each goal's slot with its
 * faction's name and portrait. Goals and slots are paired by index.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FactionVotingListItem : MonoBehaviour
{
    [Serializable]
    public class FactionUI
    {
        public TextMeshProUGUI name;
        public WebSprite portrait;
    }
    
    public EventGoalProgressPoller poller;
    public FactionUI[] factions;

    /// <summary>
    /// Add some nice UI sugar on top of EventGoalProgressPoller.
    /// Sets all faction names and portraits.
    /// </summary>
    public void Init(GameEvent gameEvent)
    {
        Init(gameEvent, gameEvent.CurrentPhase().goals);
    }
    public void Init(GameEvent gameEvent, List<GameEvent.PhaseGoal> goals)
    {
        poller.Set(gameEvent, goals);

        for (int i = 0; i < goals.Count; i++)
        {
            // Goals beyond the serialized slots are ignored, and slots beyond the goals keep what
            // they showed before.
            if (i >= factions.Length) break;

            Faction faction = goals[i].faction;
            // A goal without a faction leaves its slot unchanged.
            if (faction == null)
                continue;

            factions[i].name.text = faction.name;
            factions[i].portrait.ImageRef = faction.representative_icon;
        }
    }
}
