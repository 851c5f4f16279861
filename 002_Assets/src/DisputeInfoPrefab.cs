/*
 * Map marker for either a live dispute or a finished dispute's history. The dispute Init positions
 * the billboard, registers a tutorial ID and moves the particle renderer under the sector map's
 * cloud root. It then styles the marker by CurrentSpriteType. The history Init shows the
 * stars-earned completion view with the faction icon. Both buttons call OpenDispute, which opens
 * the matching panel and sends a UI event with the episode number; OnDestroy deregisters the
 * tutorial ID.
 */
using UnityEngine;
using UnityEngine.UI;
using TalreRia;

public class DisputeInfoPrefab : MonoBehaviour
{
    public SectorMapBillboard billboard;
    public Button button;
    public Button replayButton;
    public Color currentColor;
    public Material particleCurrentMaterial;
    public Color completedColor;
    public Material particleCompletedMaterial;
    public WebSprite portrait;
    public WebSprite factionIcon;
    public Renderer partSystemRenderer;

    public CanvasGroup tagGroup;
    public TMPro.TextMeshProUGUI tagTxt;

    public TMPro.TextMeshProUGUI titleTxt;
    public TMPro.TextMeshProUGUI infoTxt;

    public TMPro.TextMeshProUGUI episodeNumberTxt;
    public CanvasGroup activeGroup;

    public CanvasGroup completionGroup;
    public TMPro.TextMeshProUGUI completionTxt;

    /// <summary>
    /// CurrentSpriteType yields only the first three values; the history Init builds the completed
    /// look directly.
    /// </summary>
    public enum SpriteType
    {
        unstarted,
        in_progress,
        resolvable,
        completed
    }

    Dispute dispute;
    Dispute.History history;
    
    string tutorialId;

    /// <summary>
    /// Static, so it is shared by every marker; while it is set, OpenDispute returns without
    /// acting.
    /// </summary>
    public static bool isLockedForTutorial;
    void Start()
    {
        button.onClick.AddListener(OpenDispute);
		replayButton.onClick.AddListener(OpenDispute); 

    }

    void OnDestroy()
    {
        // Deregisters only when an ID was registered and the tutorial manager still exists.
        if (!string.IsNullOrEmpty(tutorialId) && TutorialManager.exists)
        {
            TutorialManager.instance.DeregisterTutorialID(tutorialId);
        }
    }

    public void Init(Dispute dispute, Camera cam, MapCameraInputController cameraInputController)
    {
        // Only the first call takes effect; once a dispute is stored, later calls are ignored.
        if (this.dispute == null)
        {
            this.dispute = dispute;

            // Episodes above zero show the numbered episode title; zero or below shows the
            // prologue title.
            titleTxt.text = dispute.episode > 0 ? LanguageManager.Get("EpisodeN", dispute.episode) : LanguageManager.Get("Prologue");
            infoTxt.text = dispute.name;

            // The ID built from the dispute symbol lets the tutorial system target this marker's
            // button.
            tutorialId = "dispute:" + dispute.symbol;
            TutorialManager.instance.RegisterTutorialID(tutorialId, button.gameObject);

            billboard.UpdatePosition(new Vector2(dispute.marker.x, dispute.marker.y), cam, cameraInputController);

            if (partSystemRenderer != null)
            {
                // The particle renderer moves under the shared cloud root at the marker
                // coordinates, so it then lives outside this object's hierarchy.
                partSystemRenderer.gameObject.transform.SetParent(SectorMapPanel.instance.disputeCloudRoot.transform);
                partSystemRenderer.gameObject.transform.localPosition = new Vector3(dispute.marker.x, dispute.marker.y, 0);
            }

            SpriteType type = CurrentSpriteType();

            switch (type)
            {
                case SpriteType.unstarted:
                    tagGroup.alpha = 1;
                    completionGroup.SetVisible(false);
                    tagTxt.text = LanguageManager.Get("NewBang");
                    button.image.color = currentColor;
                    if (partSystemRenderer != null) partSystemRenderer.material = particleCurrentMaterial;
                    portrait.gameObject.SetActive(true);
                    portrait.ImageRef = dispute.marker_icon;
                    factionIcon.gameObject.SetActive(false);
                    break;

                case SpriteType.in_progress:
                    tagGroup.alpha = 1;
                    completionGroup.SetVisible(false);
                    button.image.color = currentColor;
                    if (partSystemRenderer != null) partSystemRenderer.material = particleCurrentMaterial;
                    portrait.gameObject.SetActive(true);
                    portrait.ImageRef = dispute.marker_icon;

                    // The progress tag is filled in a callback once the first mission is
                    // available, and the callback checks tagTxt before writing.
                    dispute.FirstMission(firstMission => {
                                            Mission resolutionMission = dispute.GetResolutionMission();
                                            if (tagTxt != null)
                                            {
                                                tagTxt.text = GetDisputeCompletionString(firstMission, resolutionMission);
                                            }
                                        });
                    factionIcon.gameObject.SetActive(false);
                    break;

                case SpriteType.resolvable:
                    tagGroup.alpha = 1;
                    completionGroup.SetVisible(false);
                    tagTxt.text = LanguageManager.Get("DisputeVictoryAvailable");
                    button.image.color = currentColor;
                    portrait.gameObject.SetActive(true);
                    portrait.ImageRef = dispute.marker_icon;
                    if (partSystemRenderer != null) partSystemRenderer.material = particleCurrentMaterial;
                    factionIcon.gameObject.SetActive(false);
                    break;
            }
        }
    }

    /// <summary>
    /// Sets up the completed view with no check of an earlier binding. It hides the active group
    /// and the tag and shows stars as earned/total, for example "2/3".
    /// </summary>
    public void Init(Dispute.History history, Camera cam, MapCameraInputController cameraInputController)
    {
        this.history = history;

        billboard.UpdatePosition(new Vector2(history.marker.x, history.marker.y), cam, cameraInputController);
        episodeNumberTxt.text = history.episode.ToString();

        activeGroup.SetVisible(false);
        tagGroup.alpha = 0;

        completionGroup.SetVisible(true);
        completionTxt.text = string.Format("{0}/{1}", history.starsEarned, history.totalStars);

        if (partSystemRenderer != null)
        {
            partSystemRenderer.material = particleCompletedMaterial;
            partSystemRenderer.gameObject.transform.SetParent(SectorMapPanel.instance.disputeCloudRoot.transform);
            partSystemRenderer.gameObject.transform.localPosition = new Vector3(history.marker.x, history.marker.y, 0);
        }

        portrait.gameObject.SetActive(false);
        factionIcon.gameObject.SetActive(true);
        
        // The faction icon is looked up only for a positive faction id.
        if (history.faction_id > 0)
        {
            factionIcon.ImageRef = Account.Instance.character.FindFactionById(history.faction_id).icon;
        }
    }

    /// <summary>
    /// Both missions add into the same completed and total counters by ref; for example 2 of 3 plus
    /// 1 of 2 gives "3 of 5".
    /// </summary>
    string GetDisputeCompletionString(Mission mission, Mission extraMission = null)
    {
        int total = 0;
        int completed = 0;

        mission.GetCompletion(ref completed, ref total);
        if(extraMission != null)
        {
            extraMission.GetCompletion(ref  completed, ref total);
        }
        
        return LanguageManager.Get("DisputeXofYCompleted", completed, total);
    }

    void OpenDispute()
    {
        if (isLockedForTutorial)
        {
            return;
        }

        // Stays -1 in the event when neither a dispute nor a history is bound.
        int episodeNumber = -1;

        if (dispute != null)
        {
            episodeNumber = dispute.episode;

            // An unstarted dispute first shows its intro confirmation, and the dispute panel opens
            // only on confirm. The button reads "Engage" when the intro has no response text.
            if(CurrentSpriteType() == SpriteType.unstarted)
            {
                MissionResponsePanel.ShowConfirm(new MissionResponsePanel.ConfirmContext()
                {
                    speakerImage = dispute.intro.portrait,
                    speakerName = dispute.intro.speaker_name,
                    text = dispute.intro.text,
					confirmText = dispute.intro.response == null ? "Engage" : dispute.intro.response,
                    onConfirm = () => { DisputePanel.Open(dispute); },
                    voiceOverBundle = dispute.intro.voice_over_bundle
                });
            }
            else
            {
                DisputePanel.Open(dispute);
            }
        }
        else if (history != null)
        {
            episodeNumber = history.episode;
            DisputePanel.Open(history);
        }

        // Sent on every click that passes the tutorial lock, including clicks that only open the
        // confirmation.
        new CustomEvent(GameInit.instance, episodeNumber.ToString())
                .Category("ui_event")
                .Subcategory("episode_episode")
                .Send();
    }
    
    /// <summary>
    /// A started dispute counts as resolvable only when it can resolve, has no resolution mission
    /// and has no quest; otherwise it is in progress. A missing or unstarted dispute is unstarted.
    /// </summary>
    SpriteType CurrentSpriteType()
    {
        if (dispute != null && dispute.IsStarted())
        {
            Mission resolutionMission = dispute.GetResolutionMission();

            if (dispute.CanResolve())
            {
                if (resolutionMission == null && !dispute.HasQuest())
                {
                    return SpriteType.resolvable;
                }
            }

            return SpriteType.in_progress;
        }

        return SpriteType.unstarted;
    }    
}
