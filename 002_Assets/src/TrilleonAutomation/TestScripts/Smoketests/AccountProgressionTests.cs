/*
 * Smoke tests for account progression. Player_LevelTen_Unlocks requires a player below level 8
 * with the Fleets, Arena, Cadet Challenges and Gauntlet HUD buttons locked. It grants enough
 * experience to pass level 9, checks that all four unlocked, then opens and closes each feature's
 * panel in turn. Player_Name_CanChange is declared dependent on that test. It renames the captain
 * to a random string, hands the name to BuddyHandler under a fixed key and checks that the HUD
 * label shows it. ExperienceNeededToReachLevel computes the grant from the current level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TalreRia;

namespace TrilleonAutomation
{
	[DependencyClass(1)]
	[AutomationClass()]
	public class AccountProgressionTests : MonoBehaviour
	{
		[Automation("SMOKETEST")]
		[Automation("Unlocks")]
		public IEnumerator Player_LevelTen_Unlocks()
		{
            UnityConsoleBroker.SendCommand("apptentive", "disable");

            // Read before the grant so the lock checks run against the starting level; it is read
            // again after the grant.
            int Captain_Level = Account.Instance.character.level;

            Q.assert.IsTrue(Captain_Level < 8, "Player should not yet be level 8.");
            // Each assertion joins the lock check and the visibility call with &&, so both must
            // hold for it to pass.
            Q.assert.IsTrue(Q.help.IsFeatureLocked(HUDTestObject.button_fleets) && Q.driver.IsActiveVisibleAndInteractable(HUDTestObject.button_fleets, false), "The Fleets button is active in the HUD Panel when the player has not yet reached level 9.");
            Q.assert.IsTrue(Q.help.IsFeatureLocked(HUDTestObject.button_arena) && Q.driver.IsActiveVisibleAndInteractable(HUDTestObject.button_arena, false), "The Arena button is active in the HUD Panel when the player has not yet reached level 10.");
            Q.assert.IsTrue(Q.help.IsFeatureLocked(HUDTestObject.button_cadetChallenges) && Q.driver.IsActiveVisibleAndInteractable(HUDTestObject.button_cadetChallenges, false), "The Cadet Challenges button is active in the HUD Panel when the player has not yet reached level 10.");
            Q.assert.IsTrue(Q.help.IsFeatureLocked(HUDTestObject.button_gauntlet) && Q.driver.IsActiveVisibleAndInteractable(HUDTestObject.button_gauntlet, false), "The Gauntlet button is active in the HUD Panel when the player has not yet reached level 10.");

            Grant grant = new Grant();
            // 999 experience per missing level: a level-5 player is granted (10 − 5) × 999 = 4995,
            // and a player already at 10 or above is granted 0.
            grant.Experience = ExperienceNeededToReachLevel(10);

            yield return StartCoroutine(Q.game.commands.GrantPlayer(grant));

            Captain_Level = Account.Instance.character.level;

            // "> 9" means the grant must have brought the captain to level 10 or higher.
            Q.assert.IsTrue(Captain_Level > 9, "Player could not be successfully granted the experience to reach level 9+.");
            Q.assert.IsTrue(!Q.help.IsFeatureLocked(HUDTestObject.button_fleets), "The Fleets button is not active in the HUD Panel when the player has reached level 9.");
            Q.assert.IsTrue(!Q.help.IsFeatureLocked(HUDTestObject.button_arena), "The Arena button is not active in the HUD Panel when the player has reached level 10.");
            Q.assert.IsTrue(!Q.help.IsFeatureLocked(HUDTestObject.button_cadetChallenges), "The Cadet Challenges button is not active in the HUD Panel when the player has reached level 10.");
            Q.assert.IsTrue(!Q.help.IsFeatureLocked(HUDTestObject.button_gauntlet), "The Gauntlet button is not active in the HUD Panel when the player has reached level 10.");

            // Each feature panel is closed before the next HUD button is clicked, so the four
            // open-and-close pairs run in this order.
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_fleets, "Fleet button could not be selected by a level 9 captain."));
            yield return StartCoroutine(Q.driver.Click(FleetHubPanelTestObject.button_closeFleets, "Fleets panel could not be closed."));
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_arena, "Arena button could not be selected by a level 10 captain."));
            yield return StartCoroutine(Q.driver.Click(PvpDivisionsPanelTestObject.button_close, "Arena panel could not be closed."));
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_cadetChallenges, "Fleet button could not be selected by a level 10 captain."));
            yield return StartCoroutine(Q.driver.Click(CadetChallengePanelTestObject.button_close, "Cadet Challenge panel could not be closed."));
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_gauntlet, "Fleet button could not be selected by a level 9 captain."));
            yield return StartCoroutine(Q.driver.Click(GauntletPanelTestObject.button_close, "Fleet button could not be selected by a level 9 captain."));
        }

		/// <summary>
		/// Declares Player_LevelTen_Unlocks as a dependency of this test.
		/// </summary>
		[Automation("SMOKETEST")]
		[Automation("Unlocks")]
		[DependencyWeb(new string[]{"Player_LevelTen_Unlocks"})]
		public IEnumerator Player_Name_CanChange()
		{
            yield return StartCoroutine(Q.driver.Click(HUDTestObject.button_btnCharPanel, "Click captain avatar button on HUD."));
            yield return StartCoroutine(Q.driver.Click(CharacterPanelTestObject.button_editNameBtn, "Click edit name button."));

            // A 10-character random string gives each run a new name to type and later compare.
            string captain_name = Q.help.RandomTitleString(10, true);
            Q.driver.SendKeys(CharacterPanelTestObject.input_characterName, captain_name);

            yield return StartCoroutine(Q.driver.WaitRealTime(1));
            yield return StartCoroutine(Q.driver.Click(CharacterPanelTestObject.button_saveName, "Click save."));
            yield return StartCoroutine(Q.driver.WaitRealTime(1));

            // The chosen name is passed on under the key BUDDY_CAPTAIN_NAME.
            BuddyHandler.SendInfoForBuddyTests("BUDDY_CAPTAIN_NAME", captain_name);

            yield return StartCoroutine(Q.driver.Click(CharacterPanelTestObject.button_close, "Close Edit Captain panel."));

            // Compares by exact equality with the HUD text after the edit panel is closed.
            Q.assert.IsTrue(HUDTestObject.gui_playerName.text == captain_name, "Player name is updated on HUD");

            yield return null;
		}

        /// <summary>
        /// Returns the experience gap to playerLevel at 999 per level, or 0 when the captain's
        /// current level is already at or above it. For example, from level 3 to 10 it returns 7 ×
        /// 999 = 6993.
        /// </summary>
        private int ExperienceNeededToReachLevel(int playerLevel)
        {
            return playerLevel > Account.Instance.character.level ? (playerLevel - Account.Instance.character.level) * 999 : 0;
        }
    }
}
