/*
 * Shows a point of interest on the sector map: its name or an undiscovered label, a count of its
 * quests with a pulse when any exist, and ring and line materials for discovered or undiscovered
 * places. Setup fills everything from a NavMap.Place and stores it for Click. Click closes the map
 * if the player is already at that place, or otherwise asks to confirm travel there.
 */
using System;
using UnityEngine;
using TMPro;
public class MapPlaces : MonoBehaviour 
{
    public TextMeshPro poiTxtName;
    public TextMeshPro missionText;
    public GameObject missionCounter;
    public UIPulse pulse;

    public NavMap.Place place;
    public GameObject ring;
    public GameObject line;

    private void Start()
    {
        // On low-memory devices the count text is destroyed and the field nulled, which is why
        // Setup checks for null before using it.
        if (PerformanceManager.IsLowMemory)
        {
            Destroy(missionText.gameObject);
            missionText = null;
        }
    }

    public void Setup( NavMap.Place place )
    {
        gameObject.SetActive(true);

        // A null or empty displayName counts as undiscovered and shows the localized label instead
        // of the name.
        bool undiscovered = string.IsNullOrEmpty(place.displayName);
        string value = LanguageManager.instance.GetValue("undiscoveredPOILabel");

        poiTxtName.text = undiscovered ? value : place.displayName.ToUpper();

        int missionCount = Account.Instance.character.GetQuestsForPOI(place.symbol, true).Count;
        missionCounter.gameObject.SetActive(missionCount != 0);

        if (missionText != null)
        {
            missionText.gameObject.SetActive(missionCount != 0);
            missionText.text = missionCount.ToString();
        }

        this.place = place;

        // Any quest at this place starts the pulse; none stops it.
        if (missionCount > 0)
        {
            pulse.StartPulse();
        }
        else
        {
            pulse.StopPulse(true);
        }

        if (ring != null && line != null)
        {
            Material discoveredColor;

            if (undiscovered)
            {
                discoveredColor = SectorMapPanel.instance.disabledPOIMaterial;
            }
            else
            {
                discoveredColor = SectorMapPanel.instance.enabledPOIMaterial;
            }

            Renderer ringRend = ring.GetComponent<Renderer>();
            // sharedMaterial points both renderers at the map panel's material assets instead of
            // giving each its own copy.
            ringRend.sharedMaterial = discoveredColor;

            Renderer lineRend = line.GetComponent<Renderer>();
            lineRend.sharedMaterial = discoveredColor;
        }
    }

    public void Click()
    {
        // Relies on Setup having stored place. Comparing symbols decides between closing the map
        // and building the travel popup.
        if (place.symbol == Account.Instance.character.location.place)
        {
            SectorMapPanel.instance.open = false;
        }
        else
        {
            TravelConfirmationPopup.Build()
                .Destination(place)
                .Show();
        }
    }
}
