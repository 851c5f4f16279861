/*
 * Shows one faction's standing in a dispute: its influence as a fraction of the dispute's minimum
 * points, a preview of points about to be added, and buttons for resolving or for shuttle
 * missions. Set or SetFrom binds the item to a dispute and its faction data, subscribes to the
 * faction data's Changed event and runs UpdateFactionPoints. UpdateFactionPoints drives the
 * sliders, the percentage texts and the colours, then calls UpdateResolutionButtons. ClearDispute
 * runs at the start of each binding and on disable and unsubscribes, so only one faction data
 * instance drives the item at a time. AllowResolution can override which button group is shown.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DisputeFactionItem : MonoBehaviour
{
    public WebSprite factionImage;
    public WebSprite factionPortrait;

    public TMPro.TextMeshProUGUI factionNameTxt;
    public Slider influenceSlider;
    public Image sliderFill;

    public Slider influenceAddedSlider;
    public Image sliderAddedFill;

    public TMPro.TextMeshProUGUI currentAmountTxt;
    public TMPro.TextMeshProUGUI futureAmountTxt;
    public TMPro.TextMeshProUGUI totalAmountTxt;

    public NotificationIcon factionMissionNotification;
    public Button btnFactionMission;

    public CanvasGroup resolveGroup;
    public CanvasGroup shuttleGroup;
    /// <summary>
    /// When true, the faction icon is hidden, and the current-percentage text is hidden once
    /// positive points are being added.
    /// </summary>
    public bool narrativeResponseMode;

    /// <summary>
    /// Points expected to be added. They drive the added-influence slider and the future-percentage
    /// text, and are set by Set or SetFrom.
    /// </summary>
    public float addedPoints;

    Dispute _dispute;
    Dispute.FactionData _factionData;
    /// <summary>
    /// When false, UpdateResolutionButtons shows the shuttle group instead of the resolve group,
    /// whatever the points are.
    /// </summary>
    bool _allowResolution = true;

    void Start()
    {
    }

    /// <summary>
    /// Opens the shuttle bay for this faction when the captain level has reached the unlock level
    /// of the shuttle adventures feature. Otherwise it shows an error whose description is
    /// formatted with the required level.
    /// </summary>
    void OnFactionMissionClick()
    {
        int featureLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_shuttleadventures");

        if(Account.Instance.character.level >= featureLevel)
        {
            ShuttleBayPanel.OpenToFaction(_factionData.id);
        }
        else
        {
            string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
            string descTemplate = LanguageManager.instance.GetValue("ShuttleAdventuresOpenError");
            string description = string.Format(descTemplate, featureLevel);

            ErrorPanel.DoStandardError(title, description, null, null);
        }
    }

    public void Set(Dispute dispute, Dispute.FactionData factionData, float addedPoints = 0f, bool narrativeResponseMode = false)
    {
        // Unsubscribes from the previous faction data first, so a reused item stops updating from
        // its old faction.
        ClearDispute();

        if (btnFactionMission != null)
        {
            // Removing the listener before adding it keeps a single click listener when Set is
            // called again on the same item.
            btnFactionMission.onClick.RemoveListener(OnFactionMissionClick);
            btnFactionMission.onClick.AddListener(OnFactionMissionClick);
        }

        if(shuttleGroup != null)
        {
            // Shuttle group visibility first follows the feature unlock level;
            // UpdateResolutionButtons, called from UpdateFactionPoints below, may change it again.
            int featureLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_shuttleadventures");
			
			if (Account.Instance.character.level >= featureLevel)
			{
				shuttleGroup.SetVisible(true);
			}
			else
			{
				shuttleGroup.SetVisible(false);
			}
        }
        this.narrativeResponseMode = narrativeResponseMode;
        this.addedPoints = addedPoints;
        _dispute = dispute;
        _factionData = factionData;

        // The fields must be assigned before this call, because UpdateFactionPoints reads both
        // _dispute and _factionData; ClearDispute removes the subscription made next.
        UpdateFactionPoints();
		_factionData.Changed += UpdateFactionPoints;
		
		factionNameTxt.text = _factionData.name;
		
		if ( this.narrativeResponseMode )
		{
	        if (factionImage != null)
	        {
			    factionImage.gameObject.SetActive(false);
	        }
		}
		else
		{
	        if (factionImage != null)
	        {
			    factionImage.gameObject.SetActive(true);
	            factionImage.ImageRef = _factionData.icon;
	        }
		}
		
        if (factionPortrait != null)
        {
            factionPortrait.ImageRef = _factionData.portrait;
        }

        // Previews points plus addedPoints as a fraction of min_points, clamped to 0..1; for
        // example 30 points plus 20 added with a minimum of 100 gives 0.5. It runs after
        // UpdateFactionPoints, so it replaces the value UpdateSliders put there.
        if(this.addedPoints != 0 && influenceAddedSlider != null)
        {
            influenceAddedSlider.value = Mathf.Clamp01((_factionData.points + this.addedPoints) / _dispute.min_points);
        }

        if(btnFactionMission != null)
        {
            FeatureUnlockDisplay featureDisplay = btnFactionMission.GetComponentInChildren<FeatureUnlockDisplay>();
            if(featureDisplay != null)
            {
                featureDisplay.SetFeatureUnlock("gf_shuttleadventures");
            }
        }

        UpdateFactionMissionNotification();
    }

    /// <summary>
    /// Copies another item's binding and copies its added-slider value rather than recomputing it.
    /// Unlike Set, it leaves the button listener, the shuttle group and the icon visibility as they
    /// are.
    /// </summary>
    public void SetFrom(DisputeFactionItem other)
    {
        ClearDispute();

        _dispute = other._dispute;
        _factionData = other._factionData;
        narrativeResponseMode = other.narrativeResponseMode;
        addedPoints = other.addedPoints;


        UpdateFactionPoints();
        _factionData.Changed += UpdateFactionPoints;

        factionNameTxt.text = _factionData.name;

        if (factionImage != null)
        {
            factionImage.ImageRef = _factionData.icon;
        }

        if (factionPortrait != null)
        {
            factionPortrait.ImageRef = _factionData.portrait;
        }

        if(influenceAddedSlider != null && other.influenceAddedSlider != null)
        {
            influenceAddedSlider.value = other.influenceAddedSlider.value;
        }
    }

    /// <summary>
    /// Tweens the main slider over one second up to the added slider's value, and only when it is
    /// behind that value.
    /// </summary>
    public void AnimateAcquisition()
    {
        if (influenceAddedSlider != null && influenceSlider.value < influenceAddedSlider.value)
        {
            influenceSlider.DOValue(influenceAddedSlider.value, 1);
        }
    }

    public void AllowResolution(bool allowResolution)
    {
        _allowResolution = allowResolution;
        UpdateResolutionButtons();
    }

    void OnDisable()
    {
        ClearDispute();
    }

    /// <summary>
    /// Detaches from the faction data's Changed event if one is bound, then drops both references;
    /// when nothing is bound only the null assignments run.
    /// </summary>
    void ClearDispute()
    {
        if (_factionData != null)
        {
            _factionData.Changed -= UpdateFactionPoints;
        }

        _factionData = null;
        _dispute = null;
    }

    /// <summary>
    /// Runs on binding and whenever the bound faction data raises Changed.
    /// </summary>
    void UpdateFactionPoints()
    {
        float points = Mathf.Clamp01((float) _factionData.points / _dispute.min_points);

        // Animates from the last viewed points only when a view was recorded (non-negative) and
        // the points have grown since; otherwise the sliders jump to the current value. For
        // example, 40 viewed and 60 now with a minimum of 100 animates from 0.4 to 0.6.
        if (_factionData.previouslyViewedPoints >= 0 && _factionData.points > _factionData.previouslyViewedPoints)
        {
            float viewedInfluence = Mathf.Clamp01((float) _factionData.previouslyViewedPoints / _dispute.min_points);

            UpdateSliders(viewedInfluence, points);
        }
        else
        {
            UpdateSliders(points, points);
        }

        // Records the current points as viewed, so the next update animates only from here.
        _factionData.previouslyViewedPoints = _factionData.points;

        // Get current and future values and round them to be displayed as a %
        float currentFloatInfluence = Mathf.Round((float)_factionData.points / _dispute.min_points * 100);
        // Example: 30 points, 20 added and a minimum of 100 give a current value of 30, a future
        // value of 50 and a difference of 20, shown as "+20%".
        float futureFloatInfluence = _factionData.points + addedPoints;
        float futureInfluenceInPercentage = Mathf.Round(futureFloatInfluence / _dispute.min_points * 100);
        float value = Mathf.Round(futureInfluenceInPercentage - currentFloatInfluence);

        if (currentAmountTxt != null)
        {
            currentAmountTxt.text = currentFloatInfluence.ToString() + '%';
        }
       
        if (futureAmountTxt != null)
        {
            string sign = value >= 0 ? "+" : "-";
            futureAmountTxt.text = sign + value.ToString() + '%';
        }

        if ( narrativeResponseMode && addedPoints > 0 && currentAmountTxt != null )
        {
            currentAmountTxt.gameObject.SetActive(false);
        }

        if (totalAmountTxt != null)
        {
            totalAmountTxt.text = "/" + _dispute.min_points;
        }

        // Once the points reach the minimum, the slider fill and the name turn orange.
        if (_factionData.points >= _dispute.min_points)
        {
            sliderFill.color = UIConfig.UIColor.BtnOrange;
            factionNameTxt.color = UIConfig.UIColor.BtnOrange;
        }

        UpdateResolutionButtons();
    }

    /// <summary>
    /// When the target exceeds the start, the main slider snaps to the start and tweens to the
    /// target over one second while the added slider shows the target at once; otherwise both snap
    /// to the target.
    /// </summary>
    void UpdateSliders(float start, float target)
    {
        if (target > start)
        {
            influenceSlider.value = start;
            influenceSlider.DOValue(target, 1);

            if (influenceAddedSlider != null)
            {
                influenceAddedSlider.value = target;
            }
        }
        else
        {
            influenceSlider.value = target;

            if (influenceAddedSlider != null)
            {
                influenceAddedSlider.value = target;
            }
        }
    }

    /// <summary>
    /// Does nothing unless both groups are assigned. In order of priority: disallowed resolution
    /// shows the shuttle group; reaching the minimum with a resolution mission id shows the resolve
    /// group; a positive shuttle token shows the shuttle group. If none of these match, visibility
    /// stays as it was.
    /// </summary>
    void UpdateResolutionButtons()
    {
        if (resolveGroup == null || shuttleGroup == null)
            return;

        if(!_allowResolution)
        {
            resolveGroup.SetVisible(false);
            shuttleGroup.SetVisible(true);
        }
        else if(_factionData.points >= _dispute.min_points &&  _factionData.resolution_mission_id > 0)
        {
            resolveGroup.SetVisible(true);
            shuttleGroup.SetVisible(false);
        }
        else if(_factionData.shuttle_token > 0)
        {
            resolveGroup.SetVisible(false);
            shuttleGroup.SetVisible(true);
        }
    }

    /// <summary>
    /// The badge count is the quantity of the character's item whose archetype matches the
    /// faction's shuttle token id. It is zero when no such item exists or no faction data is bound.
    /// </summary>
    void UpdateFactionMissionNotification()
    {
        if(factionMissionNotification != null)
        {
            if(_factionData != null)
            {
                int tokenCount = 0;
                Faction faction =  Account.Instance.character.FindFactionById(_factionData.id);
                Item shuttleMissionItem = Account.Instance.character.FindItemByArchetypeId(faction.shuttle_token_id);
                if(shuttleMissionItem != null)
                {
                    tokenCount += shuttleMissionItem.Quantity;
                }

                factionMissionNotification.SetCount(tokenCount);
            }
            else
            {
                factionMissionNotification.SetCount(0);
            }
        }
    }

}
