/// <summary>
/// Keeps the event instance id and gather pool id of a gather quest, and finds the matching objects
/// again on every read. It scans the current character's events, then that event's gather pools. It
/// returns null when the pool id is zero, the event is missing or has no gather content, or no pool
/// matches. Resume and OnCancel both reopen the gather quest panel with this same context.
/// </summary>
public sealed class GatherPanelContext : QuestContext
{
    public int eventInstanceId;
    public int poolId;

    public GameEvent GameEvent
    {
        get
        {
            for (int i = 0; i < Account.Instance.character.events.Count; ++i)
            {
                GameEvent candidate = Account.Instance.character.events[i];
                if (candidate.instance_id == eventInstanceId)
                {
                    return candidate;
                }
            }

            return null;
        }
    }

    public GameEvent.AdventurePool AdventurePool
    {
        get
        {
            if (poolId != 0)
            {
                GameEvent gameEvent = GameEvent;
                GameEvent.GatherEventContent content = gameEvent != null ? gameEvent.content as GameEvent.GatherEventContent : null;
                if (content != null)
                {
                    for (int i = 0; i < content.gather_pools.Count; ++i)
                    {
                        GameEvent.AdventurePool candidate = content.gather_pools[i];
                        if (candidate.id == poolId)
                        {
                            return candidate;
                        }
                    }
                }
            }

            return null;
        }
    }

    public void Resume()
    {
        GatherQuestPanel.Open(this);
    }

    public void OnCancel()
    {
        Resume();
    }
}
