/*
 * Shows the daily activities tab. Show subscribes the remaining-missions label to the character's
 * daily activity changes, starts the reset countdown and gives the virtual list a new
 * ActivityListSource centered on the first row. Hide undoes each of these steps. Show and Hide
 * must alternate, because two Shows in a row subscribe the handler twice.
 */
using System;
using UnityEngine;
using TMPro;
using VirtualList;
using JalvoLio.Uogd;

namespace Game.Activities {
  public class DailyActivitiesDisplay : MonoBehaviour {

    [Serializable]
    public class ActivityPrefabConfig {
      public GameObject basic;
      public GameObject dailyReward;
      public GameObject energyBoostWindow;
      public GameObject monthlyCard;
    }

    [SerializeField]
    ActivityPrefabConfig _prefabConfig;
    [SerializeField]
    AbstractVirtualList _activitiesRoot;
    [SerializeField]
    TextMeshProUGUI _remainingLabel;
    [SerializeField]
    TimerDisplay _refreshTimer;

    public void Show(ActivitiesPanel parent) {
      gameObject.SetActive(true);

      var character = Account.Instance.character;
      character.DailyActivitiesChanged += UpdateRemaining;
      UpdateRemaining();

      _refreshTimer.gameObject.SetActive(true);
      _refreshTimer.Set(character.nextDailyActivityReset, null, null);

      var activitySource = new ActivityListSource(parent, _prefabConfig, _activitiesRoot, Account.Instance.character.dailyActivities);
      _activitiesRoot.SetSourceAndCenterOn(activitySource, 0);
    }

    public void Hide() {
      Account.Instance.character.DailyActivitiesChanged -= UpdateRemaining;
      _refreshTimer.Clear();
      _activitiesRoot.SetSource(null);
      gameObject.SetActive(false);
    }

    /// <summary>
    /// The label shows progress against goal for the daily meta activity, and it is hidden when the
    /// character has none.
    /// </summary>
    void UpdateRemaining() {
      var dailyMetaActivity = Account.Instance.character.dailyActivities.Find((daily) => daily.IsDailyMeta());
      if (dailyMetaActivity == null) {
        _remainingLabel.gameObject.SetActive(false);
        return;
      }

      _remainingLabel.gameObject.SetActive(true);
      _remainingLabel.SetTextLocalized("ActivitiesPanelDailyDisplayMissionsRemaining", dailyMetaActivity.progress, dailyMetaActivity.goal);
    }
  }
}
