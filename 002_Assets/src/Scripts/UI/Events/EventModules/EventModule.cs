/*
 * Base for event panel sections. SetUp activates the module's object only when ValidFor accepts
 * the event, and calls Show only in that case.
 */
using UnityEngine;

public abstract class EventModule : MonoBehaviour
{    
    public abstract bool ValidFor(GameEvent gameEvent);
    public abstract void Show(GameEvent gameEvent);
    public abstract void Cleanup();
    
    public void SetUp(GameEvent gameEvent)
    {
        var doesShow = ValidFor(gameEvent);
        gameObject.SetActive(doesShow);

        if (doesShow) {
            Show(gameEvent);
        }
    }
}
