/*
 * Places a story-mission marker on the sector map, styles it from the mission's state, and opens
 * the mission when tapped. Init stores the mission, registers the button with the tutorial system
 * as "mission:" plus the mission symbol, positions the billboard, and moves the particle renderer
 * under the map's cloud root. OnDestroy deregisters that same id. A click opens DisputePanel at
 * standard mastery and sends an analytics event keyed on the episode number or, for distress
 * calls, the symbol.
 */
using UnityEngine;
using UnityEngine.UI;
using DisruptorUnity3d;
using TMPro;

public class MainStoryMissionInfoPrefab : MonoBehaviour
{
    public SectorMapBillboard billboard;
    public Button button;
    public Color currentColor;
    public Material particleCurrentMaterial;
    public Color completedColor;
    public Material particleCompletedMaterial;

    public WebSprite portrait;
    public CanvasGroup completedIcon;
    public Renderer partSystemRenderer;

    public CanvasGroup tagGroup;
    public TextMeshProUGUI tagTxt;
    public TextMeshProUGUI titleTxt;
    public TextMeshProUGUI infoTxt;
    public CanvasGroup completionGroup;
    public TextMeshProUGUI completionTxt;
	
    Mission mission;
    string tutorialId;

	void Start()
    {
        button.onClick.AddListener(OpenMainStoryMission);
    }

    void OnDestroy()
    {
        // Deregisters only when Init has set an id and the tutorial manager still exists.
        if (!string.IsNullOrEmpty(tutorialId) && TutorialManager.exists)
        {
            TutorialManager.instance.DeregisterTutorialID(tutorialId);
        }
    }

    /// <summary>
    /// Must be called before the button is clicked, because OpenMainStoryMission reads the stored
    /// mission.
    /// </summary>
    public void Init(Mission mission, Camera cam, MapCameraInputController cameraInputController)
    {
        this.mission = mission;
        this.tutorialId = "mission:" + mission.symbol;
        TutorialManager.instance.RegisterTutorialID(tutorialId, button.gameObject);
        InitMarker(mission.marker, mission.marker_icon, cam, cameraInputController);

        // A negative episode marks a distress call. Episode 0 shows Prologue and a positive
        // episode shows EpisodeN, so episode 3 gives EpisodeN with 3 and -1 gives DistressCall.
        if (mission.episode >= 0)
        {
            titleTxt.gameObject.SetActive(true);
            titleTxt.text = mission.episode > 0 ? LanguageManager.Get("EpisodeN", mission.episode) : LanguageManager.Get("Prologue");
        }
        else
        {
            titleTxt.gameObject.SetActive(true);
            titleTxt.text = LanguageManager.Get("DistressCall");
        }
        infoTxt.text = mission.episode_title;
        // Reads "earned/total", for example "2/3". It is visible only for completed missions,
        // because only that case sets completionGroup's alpha to 1.
        completionTxt.text = string.Format("{0}/{1}", mission.stars_earned, mission.total_stars);

        // Unstarted shows the "new" tag; Started hides both tag and completion. Completed shows
        // the completion count and icon and uses the completed colour and particle material. Any
        // other state leaves these elements as they were.
        switch (mission.state)
        {
            case Mission.State.Unstarted:
                tagGroup.alpha = 1;
                completionGroup.alpha = 0;
                completedIcon.SetVisible(false);
                tagTxt.text = LanguageManager.Get("NewBang");
                button.image.color = currentColor;
                if (partSystemRenderer != null) partSystemRenderer.material = particleCurrentMaterial;
                break;

            case Mission.State.Started:
                tagGroup.alpha = 0;
                completionGroup.alpha = 0;
                completedIcon.SetVisible(false);
                button.image.color = currentColor;
                if (partSystemRenderer != null) partSystemRenderer.material = particleCurrentMaterial;
                break;

            case Mission.State.Completed:
                tagGroup.alpha = 0;
                completionGroup.alpha = 1;
                completedIcon.SetVisible(true);
                button.image.color = completedColor;
                if (partSystemRenderer != null) partSystemRenderer.material = particleCompletedMaterial;
                break;
        }
    }

    void InitMarker(Vector2 markerPos, ImageRef markerIcon, Camera cam, MapCameraInputController cameraInputController)
    {
        billboard.UpdatePosition(markerPos, cam, cameraInputController);

        portrait.gameObject.SetActive(true);
        portrait.ImageRef = markerIcon;

        if (partSystemRenderer != null)
        {
            // After reparenting, the particle object sits in the map's cloud space at the marker
            // coordinates and is no longer a child of this marker.
            partSystemRenderer.gameObject.transform.SetParent(SectorMapPanel.instance.disputeCloudRoot.transform);
            partSystemRenderer.gameObject.transform.localPosition = new Vector3(markerPos.x, markerPos.y, 0.0f);
        }
    }

    void OpenMainStoryMission()
    {
        DisputePanel.Open(mission, 0, Quest.MasteryLevel.Standard);

        // The same episode test as Init splits the analytics subcategory between story episodes
        // and distress calls.
        if (mission.episode >= 0)
        {
            new TalreRia.CustomEvent(
                    GameInit.instance,
                    mission.episode.ToString())
                    .Category("ui_event")
                    .Subcategory("episode_episode")
                    .Send();
        }
        else
        {
            // use symbol instead of distress name
            new TalreRia.CustomEvent(
                    GameInit.instance,
                    mission.symbol)
                    .Category("ui_event")
                    .Subcategory("episode_distress")
                    .Send();
        }
    }
}
