/*
 * Shows one of two views, daily activities or the season, under a pair of tabs. OpenTo either
 * switches the view of a panel that is already entered, or stores the view and refresh flag and
 * opens the panel. OnEnter wires the buttons, tabs, badge counter and HUD, fetches the day's
 * activities first if needed, and then calls ShowView. ShowView first lets a season awaiting
 * conclusion show its transition popup, then hides the old view, sets the tabs and shows the new
 * view. OnExit undoes each hookup made in OnEnter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Activities
{
	public class ActivitiesPanel : UIPanel
	{
		public enum View
		{
			Daily,
			Season
		}

		[SerializeField]
		Button _closeButton;
		[SerializeField]
		Toggle _dailyTab;
		[SerializeField]
		Toggle _seasonTab;
		[SerializeField]
		NotificationIcon _dailyBadge;
		[SerializeField]
		NotificationIcon _seasonBadge;
		[SerializeField]
		DailyActivitiesDisplay _dailyDisplay;
		[SerializeField]
		SeasonDisplay _seasonDisplay;

		View _view;
		int _transitionSeasonId;
		bool _refresh;
		bool _shown;
		bool _settingTabs;

		public override UIMgr.LayerNames Layer
		{
			get { return UIMgr.LayerNames.Panel; }
		}

		public View CurrentView
		{
			get { return _view; }
		}

		// refresh: fetch the day's activities first when the daily reset has passed since they were read
		public static void OpenTo(View view, bool refresh = true)
		{
			UIMgr.Instance.EnsurePanel<ActivitiesPanel>(panel =>
			{
				// A panel that is already entered just switches view, and the refresh flag is not
				// used in that case.
				if (panel.Entered)
				{
					panel.ShowView(view);
					return;
				}
				panel._view = view;
				panel._refresh = refresh;
				panel.Open();
			});
		}

		protected override void OnEnter()
		{
			base.OnEnter();

			_closeButton.onClick.AddListener(Close);
			_dailyTab.onValueChanged.AddListener(OnDailyTab);
			_seasonTab.onValueChanged.AddListener(OnSeasonTab);
			ActivitiesBadger.Setup(UpdateBadges);

			HUD hud = UIMgr.Instance.FindPanel<HUD>();
			if (hud != null)
			{
				hud.topHudBar.showPlayerInfo = false;
				hud.topHudBar.showMerits = true;
				hud.topHudBar.UpdateVisibility();
			}

			_dailyDisplay.gameObject.SetActive(false);
			_seasonDisplay.gameObject.SetActive(false);

			// This runs only when a refresh was asked for and the reset time has passed. The UI is
			// locked while the request runs, and the view is shown only if the panel is still
			// entered when the answer comes back.
			if (_refresh && Account.Instance.character.nextDailyActivityReset.IsComplete)
			{
				UIMgr.Instance.IsUILocked = true;
				DailyActivityMessages.Refresh(response =>
				{
					UIMgr.Instance.IsUILocked = false;
					if (Entered)
					{
						ShowView(_view);
					}
				}, ErrorPanel.DoStandardErrorUnlockUI);
			}
			else
			{
				ShowView(_view);
			}
		}

		protected override void OnExit()
		{
			base.OnExit();

			_closeButton.onClick.RemoveListener(Close);
			_dailyTab.onValueChanged.RemoveListener(OnDailyTab);
			_seasonTab.onValueChanged.RemoveListener(OnSeasonTab);
			ActivitiesBadger.Teardown(UpdateBadges);

			HUD hud = UIMgr.Instance.FindPanel<HUD>();
			if (hud != null)
			{
				hud.topHudBar.showPlayerInfo = true;
				hud.topHudBar.showMerits = false;
				hud.topHudBar.UpdateVisibility();
			}
			// the views stay as they are until the panel shows one again: a row's click or claim goes on after the close
		}

		public void ShowView(View view)
		{
			Season.Manager seasons = Account.Instance.character.seasonManager;
			Season.Season toConclude = seasons.SeasonToConclude();
			// _transitionSeasonId remembers the season whose popup was already opened. When that
			// popup closes and calls ShowView again with the same season still awaiting
			// conclusion, the view is shown instead of the popup reopening in a loop.
			if (toConclude != null && toConclude.id != _transitionSeasonId)
			{
				_transitionSeasonId = toConclude.id;
				SeasonTransitionPanel.OpenFor(toConclude, () =>
				{
					if (Entered)
					{
						ShowView(view);
					}
				});
				return;
			}

			bool seasonEnabled = seasons.IsSeasonEnabled();
			// Season falls back to Daily when seasons are off, and the season tab is then hidden
			// below.
			if (view == View.Season && !seasonEnabled)
			{
				view = View.Daily;
			}

			// HideViews must run before _view changes, because it reads _view to know which
			// display is up.
			HideViews();
			_view = view;
			_shown = true;

			// Setting isOn raises onValueChanged. _settingTabs makes OnDailyTab and OnSeasonTab
			// ignore those calls, so they do not re-enter ShowView.
			_settingTabs = true;
			_seasonTab.gameObject.SetActive(seasonEnabled);
			_dailyTab.isOn = view == View.Daily;
			_seasonTab.isOn = view == View.Season;
			_settingTabs = false;

			if (view == View.Season)
			{
				Season.Season season = seasons.CurrentSeason();
				_seasonDisplay.Show(this, season);
				// Showing an unacknowledged season reports it to the server, and the badge counts
				// are recounted once the server answers.
				if (season.IsUnacknowledged)
				{
					SeasonMessages.Acknowledge(season.id, response => ActivitiesBadger.UpdateCounts(), ErrorPanel.DoStandardError);
				}
			}
			else
			{
				_dailyDisplay.Show(this);
			}
			UpdateBadges();
		}

		void HideViews()
		{
			// _shown keeps a display from being hidden when none is up, as on the first ShowView
			// after the panel is created.
			if (!_shown)
			{
				return;
			}
			_shown = false;
			if (_view == View.Season)
			{
				_seasonDisplay.Hide();
			}
			else
			{
				_dailyDisplay.Hide();
			}
		}

		void OnDailyTab(bool isOn)
		{
			// Only a toggle turning on that points to a different view causes a switch; the other
			// toggle turning off is ignored.
			if (isOn && !_settingTabs && _view != View.Daily)
			{
				ShowView(View.Daily);
			}
		}

		void OnSeasonTab(bool isOn)
		{
			if (isOn && !_settingTabs && _view != View.Season)
			{
				ShowView(View.Season);
			}
		}

		void UpdateBadges()
		{
			if (_dailyBadge != null)
			{
				_dailyBadge.SetCount(ActivitiesBadger.DailyCount);
			}
			if (_seasonBadge != null)
			{
				_seasonBadge.SetCount(ActivitiesBadger.SeasonCount);
			}
		}
	}
}
