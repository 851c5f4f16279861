/*
 * Runs a full-screen panel for the cadet challenge: today's or the next mission with its narrator,
 * the week's scheduled challenges, the cadet ticket count and two countdowns. OnEnter caches the
 * character's schedule and tickets, subscribes to ticket changes, schedule changes and a
 * per-second notification, then fills the UI. OnExit removes those handlers and clears the cached
 * references, so the panel holds no subscriptions while closed. Each second the countdowns are
 * redrawn, and when the tracked schedule time completes the tick unsubscribes itself and requests
 * fresh challenge data. OnCadetScheduleChanged then repopulates the UI and subscribes the tick
 * again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TalreRia;

public class CadetChallengePanel : UIPanel
{
  [Header("General")]
  public Button btnClose;
  public TMPro.TextMeshProUGUI challengeResetTxt;
  public TMPro.TextMeshProUGUI challengeResetPromptTxt;
  public Button engageBtn;

  [Header("Narrator")]
  public TMPro.TextMeshProUGUI narratorName;
  public TMPro.TextMeshProUGUI narratorDesc;
  public WebSprite             narratorImg;

  [Header("Today's Challenge")]
  public CanvasGroup         challengeGrp;
  public TMPro.TextMeshProUGUI challengePromptTxt;
  public TMPro.TextMeshProUGUI attemptNumTxt;
  public TMPro.TextMeshProUGUI attemptTimeTxt;
  public ChallengeObject currentChallenge;
  public CanvasGroup         attemptGrp;

  [Header("Schedule")]
  public Button scheduleBtn;
  public Button backBtn;
  public CanvasGroup         scheduleGrp;
  public ChallengeObject[]   dailyChallenges;
  public TopHudBar           topHudBar;

  private Cadet.Schedule    _schedule;
  private Character.Tickets _cadetTickets;

  public override UIMgr.LayerNames Layer => UIMgr.LayerNames.Fullscreen;

  /// <summary>
  /// Indexed by ScheduleEntry.day in InitChallengeObjects, so day 0 maps to the Sunday key and 6 to
  /// Saturday; a day outside 0..6 would throw.
  /// </summary>
  static readonly string[] sDayKeys =
  {
    "DaySunday",
    "DayMonday",
    "DayTuesday",
    "DayWednesday",
    "DayThursday",
    "DayFriday",
    "DaySaturday"
  };

  /// <summary>
  /// The parameterless ToggleSchedule passes false, which shows the challenge view and hides the
  /// schedule. The schedule button needs a lambda to pass true, while the back button can bind the
  /// parameterless overload directly.
  /// </summary>
  private void Start()
  {
    // make sure the schedule is turned off
    ToggleSchedule();

    btnClose.onClick.AddListener(Close);

    // toggle the schedule
    scheduleBtn.onClick.AddListener(() =>
    {
      ToggleSchedule(true);
    });

    backBtn.onClick.AddListener(ToggleSchedule);

    engageBtn.onClick.AddListener(OnEngageClick);
  }

  /// <summary>
  /// Undoes every subscription made in OnEnter. Removing a handler that was never added, as happens
  /// when OnEnter returned early on a null schedule, has no effect on a C# event.
  /// </summary>
  protected override void OnExit()
  {
    var character = Account.Instance.character;
    character.CadetScheduleChanged -= OnCadetScheduleChanged;

    if (_cadetTickets != null)
    {
      _cadetTickets.Changed -= UpdateCadetTickets;
    }

    // Clears the info-button listeners so the next ChallengeObject.Set starts from a single
    // listener.
    currentChallenge.RemoveToggle();

    for (int i = 0; i < dailyChallenges.Length; i++)
    {
      dailyChallenges[i].RemoveToggle();
    }

    if (Notification.instance != null)
    {
      Notification.instance.EverySecond -= UpdateRefreshTimerWithDataRefresh;
    }

    _schedule = null;
    _cadetTickets = null;

    topHudBar.Close();

    base.OnExit();
  }

  protected override void OnEnter()
  {
    base.OnEnter();

    topHudBar.Open(true);
    
    UIExtensions.SetVisible(challengeGrp, true);
    UIExtensions.SetVisible(scheduleGrp, false);

    Character character = Account.Instance.character;
    _schedule = character.cadetSchedule;
    _cadetTickets = character.cadetTickets;

    // Without a schedule nothing is subscribed or populated, and the timer code never runs, since
    // it dereferences _schedule.
    if(_schedule == null)
    {
      return;
    }
    _cadetTickets.Changed += UpdateCadetTickets;

    character.CadetScheduleChanged += OnCadetScheduleChanged;

    if (Notification.instance != null)
    {
      Notification.instance.EverySecond += UpdateRefreshTimerWithDataRefresh;
    }

    UpdateRefreshTimerWithDataRefresh();
    PopulateUI();
  }

  void PopulateUI()
  {
    if (_schedule.HasCurrent)
    {
      ShowMissionInfo(_schedule.CurrentMissionInfo);

      // When the current challenge ends before the next one starts, the countdown label reads as
      // an end time; otherwise it reads as the next start.
      challengeResetPromptTxt.text = LanguageManager.Get(_schedule.endsAt < _schedule.nextStartsAt
                                                           ? "CadetChallengeEndsIn"
                                                           : "CadetChallengeNext");
      challengePromptTxt.text = LanguageManager.Get("CadetTodaysChallenge");
    }
    else if (_schedule.HasNext)
    {
      ShowMissionInfo(_schedule.NextMissionInfo);

      challengeResetPromptTxt.text = LanguageManager.Get("CadetChallengeNext");
      challengePromptTxt.text = LanguageManager.Get("CadetNextChallenge");
    }
    else
    {
      ShowEmpty();
    }

    InitChallengeObjects();
    UpdateCadetTickets();
  }

  void UpdateCadetTickets()
  {
    attemptNumTxt.text = string.Format("{0}/{1}", _cadetTickets.Balance, _cadetTickets.max);
  }

  void ShowMissionInfo(Cadet.CadetMissionInfo info)
  {
    narratorName.text = info.speaker;
    narratorDesc.text = info.description;
    narratorImg.ImageRef = info.portrait;

    // now the challenge
    currentChallenge.Set(info.image, info.title, info.requirement);
  }

  void ShowEmpty()
  {
    narratorDesc.text = LanguageManager.Get("CadetChallengeEmpty");
    currentChallenge.Set(null, string.Empty, string.Empty);
  }
  

  void UpdateRefreshTimerWithDataRefresh()
  { 
    UpdateRefreshTimer(true);
  }

  /// <summary>
  /// The countdown follows endsAt while it is defined and falls back to nextStartsAt.
  /// DataRefreshNow records whether that chosen time has already passed.
  /// </summary>
  void UpdateRefreshTimer(bool withDataRefresh)
  {
    bool DataRefreshNow;

    if (_schedule.endsAt.IsDefined)
    {
      challengeResetTxt.text = _schedule.endsAt.FormatSecondsFromNow();
      DataRefreshNow = _schedule.endsAt.IsComplete;
    }
    else
    {
      challengeResetTxt.text = _schedule.nextStartsAt.FormatSecondsFromNow();
      DataRefreshNow = _schedule.nextStartsAt.IsComplete;
    }

    if (_cadetTickets != null)
    {
      // The attempt group and its timer are shown only while the ticket spend timer is still
      // running.
      if (!_cadetTickets.spendIn.IsIncomplete)
      {
        UIExtensions.SetVisible(attemptGrp, false);
      }
      else
      {
        UIExtensions.SetVisible(attemptGrp, true);
        attemptTimeTxt.text = _cadetTickets.spendIn.FormatSecondsFromNow();
      }
    }

    // Engaging requires a current challenge and no running spend timer.
    engageBtn.interactable = _schedule.HasCurrent && !_cadetTickets.spendIn.IsIncomplete;

    // Unsubscribing first stops the tick from requesting a refresh every second while waiting for
    // the new data.
    if (withDataRefresh && DataRefreshNow)
    {
      Notification.instance.EverySecond -= UpdateRefreshTimerWithDataRefresh;

      RefreshChallenges();
    }
  }

  void RefreshChallenges()
  {
    CadetMessages.Refresh(null, ErrorPanel.DoStandardError);
  }

  void OnCadetScheduleChanged()
  {
    // Schedule updates that arrive while the panel is closed are ignored; OnEnter rebuilds
    // everything anyway.
    if (!Entered)
    {
      return;
    }

    PopulateUI();

    UpdateRefreshTimerWithDataRefresh();
    
    if (Notification.instance != null)
    {
      // Removing and then adding leaves exactly one subscription, whether or not the tick had
      // already removed itself.
      Notification.instance.EverySecond -= UpdateRefreshTimerWithDataRefresh;
      Notification.instance.EverySecond += UpdateRefreshTimerWithDataRefresh;
    }
  }

  void ToggleSchedule()
  {
    ToggleSchedule(false);
  }

  void ToggleSchedule(bool isOn)
  {
    UIExtensions.SetVisible(scheduleGrp, isOn);
    UIExtensions.SetVisible(challengeGrp, !isOn);

    if (isOn)
    {
      scheduleGrp.GetComponent<Animation>().Play();
    }
    else
    {
      challengeGrp.GetComponent<Animation>().Play();
    }
  }

  /// <summary>
  /// Fills as many slots as both arrays allow. For example, 7 slots and 5 entries fill slots 0 to 4
  /// and hide slots 5 and 6. A slot is highlighted when its entry's day equals the schedule's
  /// current day.
  /// </summary>
  void InitChallengeObjects()
  { 
    Cadet.ScheduleEntry[] schedule = _schedule.schedule;
    int cnt = Mathf.Min(dailyChallenges.Length, schedule.Length);

    for (int i = 0; i < cnt; ++i)
    {
      ChallengeObject challengeObj = dailyChallenges[i];
      Cadet.ScheduleEntry entry = schedule[i];
      Cadet.CadetMissionInfo info = _schedule.InfoForMission(entry.mission);

      challengeObj.root.SetActive(true);

      challengeObj.Set(info.imageSmall, info.title, info.requirement);
      challengeObj.dayTxt.text = LanguageManager.Get(sDayKeys[entry.day]);
      //isToday challenge visuals
      challengeObj.SetCurrChallenge(_schedule.day == entry.day);
    }

    for (int i = cnt; i < dailyChallenges.Length; ++i)
    {
      dailyChallenges[i].root.SetActive(false);
    }
  }

  void OnEngageClick()
  {
    // start mission
    Character character = Account.Instance.character;
    // Finds or fetches the current cadet mission, then opens it in DisputePanel with 0 and
    // Standard mastery.
    character.FindOrFetchCadet(_schedule.current, DoOpenMission);
  }

  void DoOpenMission(Mission mission)
  {
    DisputePanel.Open(mission, 0, Quest.MasteryLevel.Standard);
  }

  /// <summary>
  /// Holds one serialized group of challenge widgets; the same type serves the main challenge and
  /// each daily slot.
  /// </summary>
  [Serializable]
  public class ChallengeObject
  {
    public GameObject          root;
    public Button              infoBtn;
    public WebSprite           img;
    public TMPro.TextMeshProUGUI title;
    public CanvasGroup         infoGrp;
    public TMPro.TextMeshProUGUI infoTxt;
    public TMPro.TextMeshProUGUI dayTxt;
    public CanvasGroup         currChallengeGrp;

    /// <summary>
    /// Hides the info group on every call. Removing the toggle listener before adding it keeps
    /// exactly one listener, even when Set is called repeatedly.
    /// </summary>
    public void Set(ImageRef iRef, string txt, string iTxt)
    {
      img.ImageRef = iRef;
      title.text   = txt;
      infoTxt.text = iTxt;

      UIExtensions.SetVisible(infoGrp, false);

      if (infoBtn != null)
      {
        infoBtn.onClick.RemoveListener(ToggleInfoGroup);
        infoBtn.onClick.AddListener(ToggleInfoGroup);
      }
    }

    //check is today to change visuals
    public void SetCurrChallenge(bool isToday = false)
    {
        if(currChallengeGrp != null){
          UIExtensions.SetVisible(currChallengeGrp, isToday);
        }
    }

    public void RemoveToggle()
    {
      if (infoBtn != null)
      {
        infoBtn.onClick.RemoveAllListeners();
      }
    }

    void ToggleInfoGroup()
    {
      if (infoGrp != null)
      {
        // An alpha of 0 counts as hidden, so each click flips the group's visibility.
        UIExtensions.SetVisible(infoGrp, infoGrp.alpha == 0f);
      }
    }
  }
}
