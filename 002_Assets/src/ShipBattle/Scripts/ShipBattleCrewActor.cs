using TMPro;
using UnityEngine;

/// <summary>
/// MONOBEHAVIOR: Plays animation and displays dialogue textbox, if any is provided.
/// </summary>
public class ShipBattleCrewActor : MonoBehaviour {
	public WebSprite            crewSprite;
	public Animation            crewAnimation;
	public TextMeshProUGUI      dialogueTxt;

	/// <summary>
	/// Each component is optional. Rewind restarts the clip, and the default dialogue is used when
	/// none is passed.
	/// </summary>
	public void PlayCrewAction(ImageRef crewImg, string dialogue = "Firing escape pods!") {
		if(crewSprite != null) {
			crewSprite.ImageRef = crewImg;
		}
		if(crewAnimation != null) {
			crewAnimation.Rewind();
			crewAnimation.Play();
		}
        if(dialogueTxt !=null) {
            dialogueTxt.text = dialogue;
        }

	}
}
