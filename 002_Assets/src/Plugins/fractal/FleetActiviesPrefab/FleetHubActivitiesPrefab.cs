/*
 * Draws one fleet activity card: title, icon, a points progress bar, up to three reward milestones
 * placed along the bar, and a claim button. Set fills everything from a FleetActivity and calls
 * SetMilestone for each shown milestone, passing the one before it so that only the first of a run
 * of claimable milestones gets a claim handler. Claim and view actions go back to the parent
 * module with the list index given to Set. While the player's fleet membership is too recent, the
 * claim button shows a locked message instead.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FleetHubActivitiesPrefab : MonoBehaviour
{
    public Button infoBtn;
    public TextMeshProUGUI missionTitle;
    public Slider progressSlider;
    public RectTransform progressSliderBackground;
    public Button claimBtn;
    public TextMeshProUGUI claimBtnTxt;
    public WebSprite missionImg;
    public TextMeshProUGUI currentPointsTxt;
    public TextMeshProUGUI totalPointsTxt;

    // Milestone 1
    public RectTransform milestone_1;
    public TextMeshProUGUI amt_1;
    public TextMeshProUGUI goal_1;
    public Image box_1;
    public Image line_1;
    public Button btn1;
    public Image color1; // inside color of milestone box
    public Image checkmark1;
    public Image pulse1;
    public WebSprite currencyImg1;

    // Milestone 2
    public RectTransform milestone_2;
    public TextMeshProUGUI amt_2;
    public TextMeshProUGUI goal_2;
    public Image box_2;
    public Image line_2;
    public Button btn2;
    public Image color2;
    public Image checkmark2;
    public Image pulse2;
    public WebSprite currencyImg2;

    // Milestone 3
    public RectTransform milestone_3;
    public TextMeshProUGUI amt_3;
    public TextMeshProUGUI goal_3;
    public Image box_3;
    public Image line_3;
    public Button btn3;
    public Image color3;
    public Image checkmark3;
    public Image pulse3;
    public WebSprite currencyImg3;

    /// <summary>
    /// Set stores these so that ClaimReward and ViewRewards can tell the parent module which
    /// activity row was used.
    /// </summary>
    private FleetActivitiesModule _parentModule;
    private int _listIndex;

    public void Set(FleetActivity activity, int listIndex, FleetActivitiesModule parentModule)
    {
        _parentModule = parentModule;
        _listIndex = listIndex;

        // With no milestones, Set returns early and leaves the rest of the card as it was.
        if (activity.milestones == null || activity.milestones.Count == 0)
        {
            Debug.LogError("No milestones for Fleet Activity");
            return;
        }

        // Each milestone's first reward supplies the amount and currency icon, so every shown
        // milestone needs at least one reward; milestones past the third are not displayed.
        amt_1.text = activity.milestones[0].rewards[0].quantity.ToString();
        currencyImg1.ImageRef = activity.milestones[0].rewards[0].icon;

        if (activity.milestones.Count >= 2)
        {
            amt_2.text = activity.milestones[1].rewards[0].quantity.ToString();
            currencyImg2.ImageRef = activity.milestones[1].rewards[0].icon;
        }

        if (activity.milestones.Count >= 3)
        {
            amt_3.text = activity.milestones[2].rewards[0].quantity.ToString();
            currencyImg3.ImageRef = activity.milestones[2].rewards[0].icon;
        }

        missionTitle.text = activity.name;
        missionImg.ImageRef = activity.icon;

        currentPointsTxt.text = activity.currentPoints.ToString();
        // The total has its own text with a leading " / ", so 120 and 300 read as "120 / 300".
        totalPointsTxt.text = " / " + activity.totalPoints.ToString();

        progressSlider.wholeNumbers = true;
        progressSlider.minValue = 0;
        progressSlider.maxValue = activity.totalPoints;

        //setting the progress line
        if (activity.currentPoints < activity.totalPoints)
        {
            progressSlider.value = activity.currentPoints;
        }
        else
        {
            //if somehow current is greater than total points we go with total points max 
            progressSlider.value = activity.totalPoints;
        }

        //setting the locations of the green boxes
        float xValueToUse = (progressSliderBackground.transform.position.x - box_1.rectTransform.rect.width);
        // Each milestone is placed at xValueToUse plus sliderLength times goal / totalPoints in
        // SetMilestone.
        float sliderLength = progressSliderBackground.rect.width;

        int count = activity.milestones.Count;
        // SetMilestone checks the previous milestone to see whether an earlier milestone in a
        // claimable run already holds the claim handler.
        FleetActivityMilestone prevMilestone = null;

        if (count >= 1)
        {
            milestone_1.gameObject.SetActive(true);
            FleetActivityMilestone milestone = activity.milestones[0];
            SetMilestone(milestone, xValueToUse, sliderLength, activity.totalPoints, milestone_1, goal_1, color1,
                checkmark1, btn1, prevMilestone, pulse1, currencyImg1.gameObject);

            prevMilestone = milestone;
        }
        else
        {
            milestone_1.gameObject.SetActive(false);
        }

        if (count >= 2)
        {
            milestone_2.gameObject.SetActive(true);
            FleetActivityMilestone milestone = activity.milestones[1];
            SetMilestone(milestone, xValueToUse, sliderLength, activity.totalPoints, milestone_2, goal_2, color2,
                checkmark2, btn2, prevMilestone, pulse2, currencyImg2.gameObject);

            prevMilestone = milestone;
        }
        else
        {
            milestone_2.gameObject.SetActive(false);
        }

        if (count >= 3)
        {
            milestone_3.gameObject.SetActive(true);
            FleetActivityMilestone milestone = activity.milestones[2];
            SetMilestone(milestone, xValueToUse, sliderLength, activity.totalPoints, milestone_3, goal_3, color3,
                checkmark3, btn3, prevMilestone, pulse3, currencyImg3.gameObject);

            prevMilestone = milestone;
        }
        else
        {
            milestone_3.gameObject.SetActive(false);
        }

        // The claim button is reset to blue, with an orange flash on press, each time Set runs.
        ColorBlock colors = claimBtn.colors;
        colors.normalColor = UIConfig.UIColor.Blue;
        colors.pressedColor = UIConfig.UIColor.OrangeFlash;
        colors.highlightedColor = UIConfig.UIColor.BlueHighlight;
        claimBtn.colors = colors;
        if (IsTimeLocked())
        {
            claimBtnTxt.text = LanguageManager.Get("Locked");
            claimBtn.onClick.AddListener(LockMsg);
        }
        else
        {
            claimBtnTxt.text = LanguageManager.Get("ViewRewards");
            claimBtn.onClick.AddListener(ViewRewards);
        }
    }
    
    /// <summary>
    /// Places one milestone marker along the bar and styles it by state. Claimed shows black with a
    /// checkmark and hides the reward. Claimable shows yellow, pulses, shows the reward and
    /// notifies the parent. Otherwise the fill is transparent and the goal grey.
    /// </summary>
    private void SetMilestone(FleetActivityMilestone milestone, float sliderLeftX, float sliderLength, float totalPoints, RectTransform milestoneObj, 
        TextMeshProUGUI goalObj, Image colorObj, Image checkmarkObj, Button goalBtn, FleetActivityMilestone prevMilestone, 
        Image pulse, GameObject rewardObj = null)
    {
        goalObj.text = milestone.goal.ToString();
    
        // A goal of 150 out of 300 total points on a 600-unit bar gives 0.5, which moves the
        // marker 300 units right of sliderLeftX.
        float num = (float) milestone.goal / totalPoints;
        
        Vector3 transformAmt = milestoneObj.transform.position;
        // Only x moves; the marker keeps its y and z.
        milestoneObj.transform.position = new Vector3(sliderLeftX + sliderLength * num, transformAmt.y, transformAmt.z);       
        
        if (milestone.claimed)
        {
            colorObj.color = new Color(0, 0, 0);
            goalObj.color = new Color(0, 0, 0);
            checkmarkObj.gameObject.SetActive(true);
            // rewardObj defaults to null, so callers must pass it; each call in Set passes that
            // milestone's currency icon object.
            rewardObj.SetActive(false);
        }
        else if (milestone.claimable)
        {
            // Only the first milestone of a run of consecutive claimable ones wires ClaimReward,
            // which claims through the parent by list index rather than per milestone.
            if (prevMilestone == null || !prevMilestone.claimable)
            {
                goalBtn.onClick.AddListener(ClaimReward);
            }
            colorObj.color = UIConfig.UIColor.HighlightYellow;
            goalObj.color = UIConfig.UIColor.HighlightYellow;
            rewardObj.SetActive(true);
            pulse.gameObject.SetActive(true);
            checkmarkObj.gameObject.SetActive(false);
            // Called once for each claimable milestone, so a card can notify the parent more than
            // once.
            _parentModule.SomethingClaimable();
        }
        else
        {
            // Only alpha is zeroed, so the fill keeps its color but becomes invisible.
            Color theColor = colorObj.color;
            theColor.a = 0f;
            colorObj.color = theColor;
            goalObj.color = UIConfig.UIColor.DisabledGrey;
            checkmarkObj.gameObject.SetActive(false);
        }
    }

    private void LockMsg()
    {
        // The required hours fill the format placeholder of the localized locked text.
        float hoursToJoin = ConfigFromServer.Instance.min_fleet_hours_for_activity;
        var text = LanguageManager.instance.GetValue("FleetV2ActivitiesLockedText");
        var compiledMsg = string.Format(text, hoursToJoin.ToString());
        ConfirmationPopupPanel.Build()
            .TTitle("FleetV2ActivitiesLockedHeader")
            .Message(compiledMsg)
            .ConfirmText(LanguageManager.Get("Understood"))
            .UseBigConfirm(true)
            .Show();
    }

    private void ClaimReward()
    {
        _parentModule.ClaimReward(_listIndex);
    }

    private void ViewRewards()
    {
        _parentModule.ViewRewards(_listIndex);
    }

    private bool IsTimeLocked()
    {
        if (Account.Instance.environment.fleetActivitiesRestrictionEnabled)
        {
            // Hours from config become seconds, so 24 hours is 86400 seconds.
            float secondsToJoin = ConfigFromServer.Instance.min_fleet_hours_for_activity * 3600f;
            Fleet.FleetInfo fleet = Account.Instance.fleetInfo;
            System.DateTime playerJoinDate = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            // joinedEpochTime is read as seconds since the Unix epoch in UTC.
            playerJoinDate = playerJoinDate.AddSeconds(fleet.joinedEpochTime);
            System.TimeSpan span = System.DateTime.UtcNow - playerJoinDate;
            // With a 24-hour minimum and a join 10 hours ago, 36000 is below 86400, so claiming
            // stays locked.
            if (span.TotalSeconds >= secondsToJoin)
                return false;
            else 
                return true;
        }
        else
        {
            // When the environment turns the restriction off, activities are never time locked.
            return false;
        }
    }
}
