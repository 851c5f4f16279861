/*
 * Only holds references assigned in the editor to a button, a reputation image, a slider and
 * several objects; it has no logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalacticHubFactionInstance : MonoBehaviour {
    public Button btn;
    public WebSprite reputationSprite;

    public GameObject equippableItem;
    public GameObject buildableItem;
    public Slider currentRepSlider;
    public GameObject currentLocation;
    public GameObject gHubFactionMaxRep;

}
