/*
 * Turns an area key string into a navigation action. Most keys open a panel, a few open popups or
 * act on the HUD or the map, and four are gated by captain level or event state, showing a
 * localized error otherwise. Keys are compared exactly and in sequence, and an unknown key does
 * nothing. Only the daily rewards path uses returnAction.
 */
using System;
using UnityEngine;
using Game.Fleet;
using Game.Gauntlet;
using Game.Events;

namespace Game.Activities {
    public class NavigationHelper {
        public static void NavigateToArea(string area, Action returnAction) {
            // Several keys share a destination. pvp and pvp_battle open PvpDivisionsPanel, while
            // crew, crew_training, crew_item_equip and crew_level_up all open CrewDetailsPanel.
            if (area == "pvp") {
                UIMgr.Instance.GotoPanel(typeof (PvpDivisionsPanel));
            } else if (area == "daily_rewards") {
                DailyRewardsPanel.OpenWith(returnAction);
            } else if (area == "map") {
                // Closes the menu, then opens the first SectorMapPanel found in the scene. That
                // lookup returns null when none is loaded, so one must exist.
                UIMgr.Instance.ClosePanel<MenuPanel>();
                SectorMapPanel mapPanel = UnityEngine.Object.FindObjectOfType<SectorMapPanel>();
                mapPanel.open = true;
            } else if (area == "scan") {
                HUD hud = UIMgr.Instance.FindPanel<HUD>();
                // Scan is skipped silently when no HUD panel is found.
                if (hud != null) {
                    hud.locationInfoPanel.ShowScan();
                }
            } else if (area == "crew_training") {
                UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
            } else if (area == "purchase_packs") {
                StoreFront.OpenLayout("crew");
            } else if (area == "shuttle_adventure") {
                UIMgr.Instance.GotoPanel(typeof(ShuttleBayPanel));
            } else if (area == "crew_item_equip") {
                UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
            } else if (area == "crew_level_up") {
                UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
            } else if (area == "pvp_battle") {
                UIMgr.Instance.GotoPanel(typeof(PvpDivisionsPanel));
            } else if (area == "cadet_challenge") {
                NavigateToCadetChallengeUI();
            } else if (area == "account_registration") {
                UpdateAccountPanel.Build().Show();
            } else if(area == "gauntlet") {
              NavigateToGauntletUI();
            } else if(area == "fleet") {
              NavigateToFleetUI();
            } else if(area == "crew") {
              UIMgr.Instance.GotoPanel(typeof(CrewDetailsPanel));
            } else if(area == "event") {
              NavigateToEventUI();
            } else if(area == "character") {
              UIMgr.Instance.GotoPanel(typeof(CharacterPanel));
            }
        }

        static void NavigateToEventUI() {

            int unlockLevel;
            // The out parameter carries the unlock level, which is used in the error message when
            // participation is not allowed.
            if (Account.Instance.CanParticipateInEvents(out unlockLevel)) {
              GameEvent evt = Account.Instance.character.GetCurrentEvent();
              // The event opens only after the new player experience is complete and while the
              // event is running, or after it ends if it still has victory points. An ended event
              // with 0 points shows the not-active error.
              if (evt != null && Account.Instance.npe_complete && (!evt.HasEnded() || evt.victory_points > 0)) {
                evt.OpenUI();
              } else {
                ErrorPanel.DoStandardError(LanguageManager.instance.GetValue("EventNotActiveTitle"), LanguageManager.instance.GetValue("EventNotActiveBody"));
              }
            } else {
              string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
              string message = LanguageManager.instance.GetValue("EventsUnlockOpenError");
              // The localized text is a format string. With an unlock level of 10, its {0}
              // placeholder becomes 10.
              string formattedString = string.Format(message, unlockLevel);

              ErrorPanel.DoStandardError(title, formattedString);
            }
          }

        static void NavigateToGauntletUI() {

          int unlockLevel;
          // Same pattern as events: open the panel when allowed, otherwise report the required
          // level.
          if (Account.Instance.CanParticipateInGauntlet(out unlockLevel)) {
            UIMgr.Instance.GotoPanel(typeof(GauntletPanel));
          } else {
            string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
            string message = LanguageManager.instance.GetValue("GauntletLockedError");
            string formattedString = string.Format(message, unlockLevel);

            ErrorPanel.DoStandardError(title, formattedString);
          }
        }

        static void NavigateToFleetUI() {

          int unlockLevel;
          if (Account.Instance.CanParticipateInFleets(out unlockLevel)) {
            UIMgr.Instance.GotoPanel(typeof(FleetHubPanel));
          } else {
            string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
            string message = LanguageManager.instance.GetValue("FleetsOpenErrorText");
            string formattedString = string.Format(message, unlockLevel);

            ErrorPanel.DoStandardError(title, formattedString);
          }
        }

        static void NavigateToCadetChallengeUI() {
            // Here the unlock level comes from the server feature config and is compared directly
            // with the character level. A level equal to it is enough.
            int unlockLevel = ConfigFromServer.Instance.featuresUnlockConfig.GetUnlockLevelForFeature("gf_cadet_challenge");
            if (Account.Instance.character.level >= unlockLevel) {
                UIMgr.Instance.GotoPanel(typeof(CadetChallengePanel));
            } else {
                string title = LanguageManager.instance.GetValue("InsufficientCaptainLevel");
                string message = LanguageManager.instance.GetValue("CadetChallengeOpenErrorText");
                string formattedString = string.Format(message, unlockLevel);

                ErrorPanel.DoStandardError(title, formattedString);
            }
        }
    }
}
