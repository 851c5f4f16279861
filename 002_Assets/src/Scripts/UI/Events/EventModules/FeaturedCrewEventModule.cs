/*
 * Shows the featured crew chosen by crewIndex, with body image, name and rarity. It is valid only
 * when the event lists more than crewIndex featured crew.
 */
using UnityEngine;

public sealed class FeaturedCrewEventModule : EventModule
{
    public WebSprite fullBody;
    public TMPro.TextMeshProUGUI nameText;
    public RarityDisplay rarityDisplay;
    public int crewIndex = 0;    

    public override bool ValidFor(GameEvent gameEvent)
    {
        // Example: crewIndex 1 needs at least two featured crew to pass.
        return gameEvent.featured_crew.Length > crewIndex;
    }

    public override void Show(GameEvent gameEvent)
    {
        var reward = gameEvent.featured_crew[crewIndex];
        if (fullBody != null)
            fullBody.ImageRef = reward.fullBody;
        nameText.text = reward.fullName;
        rarityDisplay.SetRarity(reward.rarity, reward.rarity);
    }
    
    public override void Cleanup() {
        if (fullBody != null)
            fullBody.ImageRef = null;
    }
}
