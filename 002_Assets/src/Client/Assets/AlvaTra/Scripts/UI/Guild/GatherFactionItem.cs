/*
 * Displays one faction goal of a game event phase. Set stores the goal and fills in the faction
 * name, flavor text, images and victory points. The quest list button opens the goal pool for the
 * stored goal. Optional text and images are skipped when they are not assigned, but the title and
 * victory-point texts must be assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GatherFactionItem : MonoBehaviour {
    public TextMeshProUGUI factionTitleText;
    public TextMeshProUGUI questDescriptionText;
    public WebSprite factionIconImage;
    public WebSprite factionHeadImage;
    public WebSprite factionPortraitImage;
    public Button openQuestListButton;
    public TextMeshProUGUI factionVPText;

    public GameEvent gameEvent;
    /// <summary>
    /// Stored by Set for OpenGoalPool and unset until Set runs.
    /// </summary>
    private GameEvent.PhaseGoal _goal;

    void Start()
    {
        if (openQuestListButton != null)
        {
            // The listener is added once in Start, so repeated Set calls do not stack click
            // handlers.
            openQuestListButton.onClick.AddListener(OpenGoalPool);
        }
    }

    public void Set(GameEvent.PhaseGoal goal)
    {
        _goal = goal;

        Faction faction = goal.faction;
        factionTitleText.text = faction.name;

        if (questDescriptionText != null)
        {
                questDescriptionText.text = goal.flavor; 
        }
        
        if(factionIconImage != null)
        {
            factionIconImage.ImageRef = faction.icon;
        }

        if(factionHeadImage != null)
        {
            factionHeadImage.ImageRef = faction.representative_full_body;
        }

        if(factionPortraitImage != null)
        {
            factionPortraitImage.ImageRef = faction.representative_icon;
        }

        factionVPText.text = goal.victory_points.ToString();
    }

    private void OpenGoalPool()
    {
        GatherQuestPanel.OpenGoalPool(_goal);
    }
}
