/*
 * Lists an expedition event's phases as displays instantiated under listRoot: one per completed
 * phase, then a single active phase, then one per future phase. Sibling order therefore follows
 * the phase sequence. The module applies only to expedition content with more than one phase that
 * also reports itself as multi-phase.
 */
using UnityEngine;

public sealed class ExpeditionEventModule : EventModule
{
    public ExpeditionModule.CompletedPhaseDisplay completedPhasePrefab;
    public ExpeditionModule.ActivePhaseDisplay activePhasePrefab;
    public ExpeditionModule.FuturePhaseDisplay futurePhasePrefab;
    public Transform listRoot;

    public override bool ValidFor(GameEvent gameEvent)
    {
        var exped = gameEvent.content as GameEvent.ExpeditionContent;
        return exped != null && gameEvent.phases.Count > 1 && exped.IsMultiPhase;
    }

    public override void Show(GameEvent gameEvent)
    {
        // Destroys earlier displays first, so repeated Show calls do not stack duplicate rows.
        Cleanup();

        // The cast matches the type check in ValidFor, and SetUp calls Show only after that check
        // passes.
        var exped = (GameEvent.ExpeditionContent)gameEvent.content;
        var completedPhases = exped.completedPhases;
        if (completedPhases != null)
        {
            for (int i = 0; i < completedPhases.Length; ++i)
            {
                var display = Instantiate(completedPhasePrefab);
                // false keeps the prefab's local layout values instead of preserving its world
                // position.
                display.transform.SetParent(listRoot, false);
                display.Set(completedPhases[i]);
            }
        }

        {
            var display = Instantiate(activePhasePrefab);
            display.transform.SetParent(listRoot, false);
            display.Set(gameEvent, exped);
        }

        var upcomingPhases = exped.futurePhases;
        if (upcomingPhases != null)
        {
            for (int i = 0; i < upcomingPhases.Length; ++i)
            {
                var display = Instantiate(futurePhasePrefab);
                display.transform.SetParent(listRoot, false);
                display.Set(upcomingPhases[i]);
            }
        }
    }   
    
    public override void Cleanup() {
        listRoot.DestroyAllChildren();
    }
}
