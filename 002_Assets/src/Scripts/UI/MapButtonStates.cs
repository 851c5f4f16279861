/*
 * Sets the overlays on the map button from the state of the voyage. SetState picks a MapBtnState
 * from the active voyage, falling back to whether a completed one exists. TransitionMapBtnState
 * turns all three overlays off and then turns on the one for that state, so at most one overlay
 * shows at a time.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapButtonStates : MonoBehaviour {
	public GameObject dilemmaOverlay;
	public GameObject medOverlay;
	public GameObject completedOverlay;

	MapButtonStates _state = null;
	Voyage _voyage = null;

	/// <summary>
	/// With no active voyage, a completed voyage gives Complete and anything else gives NoVoyage.
	/// </summary>
	public void SetState() {
		Voyage voyage = VoyageService.Instance.FindActive();

		if (voyage == null) {
			if (VoyageService.Instance.FindCompleted() != null) {
				TransitionMapBtnState(MapBtnState.Complete);
			}
			else {
				TransitionMapBtnState(MapBtnState.NoVoyage);
			}
			// no last voyage (haven't gone on one yet)
			return;
		}

		// unstarted & recalled don't get tested by the switch statement below
		// so they need to be handled here
		if (voyage.state == Voyage.State.unstarted || voyage.state == Voyage.State.recalled) {
			// A recall counts as finished once its time left reaches zero. Example: recalled with
			// 30 left shows NoVoyage; with 0 left it shows Complete.
			if (voyage.recallTimeLeft <= 0f) {
				TransitionMapBtnState(MapBtnState.Complete);
			} else {
				TransitionMapBtnState(MapBtnState.NoVoyage);
			}
			return;
		}
		
		// use the switch to trigger state changes
		switch (voyage.state) {

			case Voyage.State.completed:
				TransitionMapBtnState(MapBtnState.Complete);
				break;

			case Voyage.State.failed:
				TransitionMapBtnState(MapBtnState.Death);
				break;

			case Voyage.State.started:
				// An unresolved dilemma wins over low hp: a started voyage with both shows
				// Dilemma, not Dying.
				if (voyage.dilemma != null && voyage.dilemma.state == Dilemma.State.unresolved) {
					TransitionMapBtnState(MapBtnState.Dilemma);
				}
				else if (voyage.hp < ConfigFromServer.Instance.voyages_dying_indicator) {
					TransitionMapBtnState(MapBtnState.Dying);
				} 
				else {
					TransitionMapBtnState(MapBtnState.NoVoyage);
				}
				break;

			default:
				TransitionMapBtnState(MapBtnState.NoVoyage);
				break;
		}
	}

	public void TransitionMapBtnState(MapBtnState newState) {
		// Resetting first keeps an earlier state's overlay from lingering.
		dilemmaOverlay.gameObject.SetActive(false);
		medOverlay.gameObject.SetActive(false);
		completedOverlay.gameObject.SetActive(false);

		switch(newState) {
			case MapBtnState.NoVoyage:
				dilemmaOverlay.gameObject.SetActive(false);
				medOverlay.gameObject.SetActive(false);
				completedOverlay.gameObject.SetActive(false);
				break;

			case MapBtnState.Dilemma:
				dilemmaOverlay.gameObject.SetActive(true);
				break;

			case MapBtnState.Death:
				medOverlay.gameObject.SetActive(true);
				break;

			case MapBtnState.Dying:				
				medOverlay.gameObject.SetActive(true);
				// Dying reuses medOverlay and tints it orange; the Death case shows the same
				// overlay without setting its colour.
				medOverlay.GetComponent<Image>().color = UIConfig.UIColor.Orange;
				break;

			case MapBtnState.Complete:
				completedOverlay.gameObject.SetActive(true);
				break;
		}
	}
}
