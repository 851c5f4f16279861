/*
 * Opens a store layout inside the event panel. The event_ships layout applies only during skirmish
 * phases, while any other layout always applies. Cleanup closes the layout.
 */
using UnityEngine;

public sealed class StoreEventModule : EventModule
{
    const string eventLayout = "event";
    const string eventShipsLayout = "event_ships";

    public LayoutInsert storeLayout;
    public Vector2 gridSize;
    public int gutterSize;
    public string layout = eventLayout;

    public override bool ValidFor(GameEvent gameEvent)
    {
        if (layout.Equals(eventShipsLayout))
            return gameEvent.IsSkirmishPhase;
        else
            return true;
    }
    public override void Show(GameEvent gameEvent)
    {
        storeLayout.Set(layout, gridSize, gutterSize, null, null);
        storeLayout.Open();
    }
    
    public override void Cleanup() {
        storeLayout.Close();
    }
}
