/*
 * One row view in a virtual list of skirmish battles, showing the opponent ship's icon, hull,
 * shields and victory points. Set stores the opponent so the button, wired once in Start, opens
 * that ship's info popup. Before any Set, a click does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using SkirmishBattle = GameEvent.SkirmishEventContent.SkirmishBattleCollection.SkirmishBattle;
using TMPro;

public class SkirmishOpponentTimelineItem : MonoBehaviour, VirtualList.IViewFor<SkirmishBattle> {
    public Button btn;
    public WebSprite opponentPreview;
    public TextMeshProUGUI hullAmountText;
    public TextMeshProUGUI shieldAmountText;
    public TextMeshProUGUI victoryPointsText;

    private Ship Ship { get; set; }

	public void Set(SkirmishBattle battle)
    {
        Ship = battle.Opponent;

        opponentPreview.ImageRef = battle.Opponent.icon;
        hullAmountText.text = battle.Opponent.hull.ToString();
        shieldAmountText.text = battle.Opponent.shields.ToString();
        victoryPointsText.text = battle.Vp.ToString();
    }

    public void Start()
    {
        btn.onClick.AddListener(delegate
        {
            if(Ship == null)
            {
                return;
            }

            ItemInfoPopup.ShowOpponentShip(Ship);
        });
    }

    public void OnDestroy()
    {
        btn.onClick.RemoveAllListeners();
    }
}
