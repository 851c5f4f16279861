/*
 * Virtual list row that displays one reward by passing it to its ItemDisplay.
 */
using UnityEngine;
using UnityEngine.UI;

public class OfferListItem : MonoBehaviour, VirtualList.IViewFor<Reward> {
    public ItemDisplay itemDisplay;

    public void Set(Reward r) { itemDisplay.Set(r); }
}
