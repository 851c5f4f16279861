/*
 * Drives one battle action button from the ActionState passed to Set. Set chooses between the crew
 * image and the action image and gives it the icon. Each frame, Update reads the state's Mode to
 * set the cooldown bar, whether the button can be pressed, the pulse and the overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewShipBattleActionButton : MonoBehaviour {
    public Image frameImg;
    public Button button;

    public BattleStat stat;

    public Image cooldownImage;

    public WebSprite actionImg;
    public WebSprite crewImg;

    public UIPulse activePulse;
    public CanvasGroup outlineGroup;
    public CanvasGroup overlayGroup;

    public Material normalMaterial;
    public Material highlightMaterial;
    public Material selectedMaterial;

    ShipBattle.ActionState _action;
    public ShipBattle.UnitAction Action { get { return _action.Action; } }
    /// <summary>
    /// Only one of the two WebSprites stays active, chosen by isCrew, and only that one receives
    /// the icon.
    /// </summary>
    public void Set(ShipBattle.ActionState action) {
        _action = action;
        actionImg.gameObject.SetActive(!action.Action.isCrew);
        crewImg.gameObject.SetActive(action.Action.isCrew);
        if (action.Action.isCrew) {
            crewImg.ImageRef = action.Action.icon;
        }
        else {
            actionImg.ImageRef = action.Action.icon;
        }
    }

    public void Update() {
        // No drawing happens until Set has supplied a state.
        if (_action == null) return;
        switch (_action.Mode) {
            case ShipBattle.ActionMode.Active:
            case ShipBattle.ActionMode.AbilityActive:
                // While the action runs, the bar's x scale equals the remaining fraction, so 0.25
                // left draws a quarter-width bar. While cooling down it grows as one minus that
                // fraction, and it is full when ready.
                cooldownImage.transform.localScale = new Vector3(_action.PercentTimeRemaining, 1);
                button.interactable = false;
                activePulse.StartPulse();
                activePulse.gameObject.SetActive(false);
                overlayGroup.SetVisible(true);
                break;
            case ShipBattle.ActionMode.Ready:
                cooldownImage.transform.localScale = new Vector3(1, 1);
                button.interactable = true;
                activePulse.StopPulse(true);
                activePulse.gameObject.SetActive(true);
                overlayGroup.SetVisible(false);
                break;
            case ShipBattle.ActionMode.CoolingDown:
                cooldownImage.transform.localScale = new Vector3(1f - _action.PercentTimeRemaining, 1);
                button.interactable = false;
                activePulse.StopPulse(true);
                activePulse.gameObject.SetActive(false);
                overlayGroup.SetVisible(true);
                break;
        }
    }
}
