/// <summary>
/// Event module shown when the current phase has goal rewards. Show points the progress poller at
/// the event and starts polling; Cleanup detaches it and stops polling.
/// </summary>
public sealed class CommunalRewardEventModule : EventModule
{
    public EventGoalProgressPoller progressPoller;

    public override bool ValidFor(GameEvent gameEvent)
    {
        var current = gameEvent.CurrentPhase();
        return current.HasGoalRewards;
    }

    public override void Show(GameEvent gameEvent)
    {
        progressPoller.Set(gameEvent);
        progressPoller.PollingEnabled = true;
    }
    
    public override void Cleanup() {
        progressPoller.Set(null);
        progressPoller.PollingEnabled = false;
    }
}
