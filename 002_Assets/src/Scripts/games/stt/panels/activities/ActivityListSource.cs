/*
 * Feeds the activities virtual list. The constructor builds the row data once, PrefabAt picks a
 * prefab for each row, and SetItem binds the instantiated view's ActivityDisplay to its activity.
 * A row that deletes itself calls RemoveActivity, which invalidates the list so it redraws without
 * that row.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VirtualList;

using Configuration = Configuration;

namespace Game.Activities {

  /// <summary>
  /// What a row needs from its list: the owning panel for navigation, and a way to remove itself.
  /// </summary>
  public interface IActivityListSource {
    ActivitiesPanel Panel { get; }
    List<DailyActivity> Activities { get; }
    void RemoveActivity(DailyActivity activity);
  }

  public class ActivityListSource : IActivityListSource, IListSource, IPrefabSource {
    readonly ActivitiesPanel _panel;
    readonly List<DailyActivity> _activities;
    readonly AbstractVirtualList _virtualList;
    readonly DailyActivitiesDisplay.ActivityPrefabConfig _activityPrefabConfig;

    public ActivityListSource(ActivitiesPanel panel, DailyActivitiesDisplay.ActivityPrefabConfig activityPrefabConfig, AbstractVirtualList virtualList, List<DailyActivity> activities) {
      _panel = panel;
      _activityPrefabConfig = activityPrefabConfig;
      _virtualList = virtualList;

      // add monthly card activity
      _activities = new List<DailyActivity>();
      // The monthly card entry is added first, but the Sort below decides its final position.
      DailyActivity monthly_card_activity = CreateMonthlyCardActivity(MonthlyOffer.Currency);
      if (monthly_card_activity != null) {
        _activities.Add(monthly_card_activity);
      }

      // add all other showable daily activities
      foreach (var act in activities) {
        if (act == null) {
          continue;
        }
        // Only showable daily activities become rows, and null entries are skipped rather than
        // failing.
        if (!act.Showable() || !act.IsDaily()) {
          continue;
        }
        _activities.Add(act);
      }

      _activities.Sort(new ActivityComparer());
    }

    public ActivitiesPanel Panel => _panel;
    public List<DailyActivity> Activities => _activities;

    public bool IsEmpty {
      get { return Count == 0; }
    }

    public int Count {
      get { return _activities.Count; }
    }

    public void SetItem(GameObject view, int index) {
      var activityDisplay = view.GetComponent<ActivityDisplay>();
      activityDisplay.Bind(this, _activities[index]);
    }

    /// <summary>
    /// The checks run in order, so an activity flagged both monthly and daily-reward uses the
    /// monthly prefab. Anything unflagged gets the basic prefab.
    /// </summary>
    public GameObject PrefabAt(int index) {

      var activity = _activities[index];

      if (activity.IsMonthly) { return _activityPrefabConfig.monthlyCard; }

      if (activity.IsDailyReward) { return _activityPrefabConfig.dailyReward; }

      if (activity.IsEnergyBoostWindow) { return _activityPrefabConfig.energyBoostWindow; }

      return _activityPrefabConfig.basic;
    }

    /// <summary>
    /// An owned card is built from its entitlement. An unowned Currency card still appears as a
    /// purchase offer, and any other unowned offer yields null.
    /// </summary>
    DailyActivity CreateMonthlyCardActivity(MonthlyOffer offer) {
      var entitlement = Account.Instance.entitlements.FindOwnedDetailed(offer.ent_collect);
      if (entitlement != null) {
        return DailyActivity.CreateFromMonthlyCard(offer, entitlement);
      }
      if (offer == MonthlyOffer.Currency) {
        return DailyActivity.CreateUnownedMonthlyCard(offer);
      }
      return null;
    }

    /// <summary>
    /// Removing an activity that is not in the list, such as a second removal, leaves the list and
    /// the view untouched.
    /// </summary>
    public void RemoveActivity(DailyActivity activity) {
      bool removed = _activities.Remove(activity);
      if (removed) { _virtualList.Invalidate(); }
    }
  }
}
