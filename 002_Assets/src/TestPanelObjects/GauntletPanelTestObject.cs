/*
 * Exposes the gauntlet panel's buttons, labels, trait texts, leaderboard rows and crew-selection
 * objects to automated tests as static getters, and drives crew selection with coroutines. Each
 * getter resolves the panel again through primary when it is read, so results reflect the UI at
 * that moment. The steps property supplies a component instance on the automation host object,
 * which FillCrewRoster and ScrollToIndex need because they start nested coroutines. FillCrewRoster
 * fills five crew slots in order: for each slot it clicks the slot, waits, calls ScrollToIndex to
 * bring the wanted card into view, then finds and clicks the matching card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TrilleonAutomation
{
	public class GauntletPanelTestObject : MonoBehaviour
	{
		/// <summary>
		/// Returns the component already on AutomationMaster.StaticSelf, or adds one on first
		/// access, so repeated reads share one instance; an instance is required because the
		/// coroutine methods below call StartCoroutine, which only a live MonoBehaviour can do.
		/// </summary>
		public static GauntletPanelTestObject steps
		{
			get
			{
				GauntletPanelTestObject gauntletPanelTestObject = AutomationMaster.StaticSelf.GetComponent<GauntletPanelTestObject>();
				return (!(gauntletPanelTestObject == null)) ? gauntletPanelTestObject : AutomationMaster.StaticSelf.AddComponent<GauntletPanelTestObject>();
			}
		}

		/// <summary>
		/// Looked up on every read rather than cached; every other getter goes through it, so they
		/// all need the panel to be findable when they are read.
		/// </summary>
		public static GauntletPanel primary
		{
			get
			{
				return UIMgr.Instance.FindPanel<GauntletPanel>();
			}
		}

		public static Button button_close
		{
			get
			{
				return GauntletPanelTestObject.primary.EscapeButton;
			}
		}

		public static Button button_selectCrew
		{
			get
			{
				return GauntletPanelTestObject.primary.btnSelectCrew;
			}
		}

		public static Button button_enterGaunlet
		{
			get
			{
				return GauntletPanelTestObject.primary.btnEnterGauntlet;
			}
		}

		/// <summary>
		/// Returns the panel's btnCloseJoinMoment field, not a field named for engaging.
		/// </summary>
		public static Button button_engageGauntlet
		{
			get
			{
				return GauntletPanelTestObject.primary.btnCloseJoinMoment;
			}
		}

		public static Button button_findOpponents
		{
			get
			{
				return GauntletPanelTestObject.primary.btnGoToOpponents;
			}
		}

		public static Button button_info
		{
			get
			{
				return GauntletPanelTestObject.primary.btnInfo;
			}
		}

		public static Button button_infoBack
		{
			get
			{
				return GauntletPanelTestObject.primary.btnInfoBack;
			}
		}

		/// <summary>
		/// Two-stage search: first the traitGroup object under selectState, then the trait_txt
		/// objects inside it.
		/// </summary>
		public static List<GameObject> objs_traitsAboveCrewSelect
		{
			get
			{
				return Q.driver.FindAllIn(Q.driver.FindIn(GauntletPanelTestObject.primary.selectState, By.Name, "traitGroup", true), By.Name, "trait_txt", true);
			}
		}

		public static GameObject obj_rewardState
		{
			get
			{
				return GauntletPanelTestObject.primary.rewardState;
			}
		}

		public static GameObject button_rewardState_claim
		{
			get
			{
				return Q.driver.FindIn(GauntletPanelTestObject.primary.rewardState, By.Name, "claim_btn", true);
			}
		}

		public static GameObject button_rewardState_openBox
		{
			get
			{
				return Q.driver.FindIn(GauntletPanelTestObject.primary.rewardState, By.Name, "openBox_btn", true);
			}
		}

		public static GameObject obj_waitingState
		{
			get
			{
				return GauntletPanelTestObject.primary.waitingState;
			}
		}

		public static GameObject obj_infoState
		{
			get
			{
				return GauntletPanelTestObject.primary.infoStateSubPanel.gameObject;
			}
		}

		public static GameObject obj_infoJackpot
		{
			get
			{
				return GauntletPanelTestObject.primary.infoStateSubPanel.jackpotDisplay.gameObject;
			}
		}

		public static List<GameObject> objs_infoTraits
		{
			get
			{
				return Q.driver.FindAllIn(GauntletPanelTestObject.primary.infoStateSubPanel, By.Name, "trait (", true);
			}
		}

		public static TextMeshProUGUI gui_rank
		{
			get
			{
				return GauntletPanelTestObject.primary.currentRank;
			}
		}

		public static TextMeshProUGUI gui_trophies
		{
			get
			{
				return GauntletPanelTestObject.primary.currentScore;
			}
		}

		public static TextMeshProUGUI gui_timeRemaining
		{
			get
			{
				return GauntletPanelTestObject.primary.timeLeftTxt;
			}
		}

		public static TextMeshProUGUI gui_winStreak
		{
			get
			{
				return GauntletPanelTestObject.primary.currentWinStreak;
			}
		}

		public static List<GameObject> objs_leaderboardRankItem
		{
			get
			{
				return Q.driver.FindAllIn(GauntletPanelTestObject.primary, By.Name, "gauntlet_rank_list_item(Clone)", true);
			}
		}

		/// <summary>
		/// Returns the TextMeshProUGUI text of the given object, or an empty string when the object
		/// is null or has no such component.
		/// </summary>
		public static string GetCritChanceFromSelectedCrew(GameObject items_crewCritChance)
		{
			return (!(items_crewCritChance != null) || !(items_crewCritChance.GetComponent<TextMeshProUGUI>() != null)) ? string.Empty : items_crewCritChance.GetComponent<TextMeshProUGUI>().text;
		}

		/// <summary>
		/// Searches within items_crewSlots, so the slot search runs again on each read.
		/// </summary>
		public static List<GameObject> items_crewCritChances
		{
			get
			{
				return Q.driver.FindAllIn(GauntletPanelTestObject.items_crewSlots, By.Name, "critChance_txt", false);
			}
		}

		public static List<GameObject> items_filledCrewSlotData
		{
			get
			{
				return Q.driver.FindAllIn(GauntletPanelTestObject.items_crewSlots, By.Name, "selected", false);
			}
		}

		/// <summary>
		/// FillCrewRoster indexes this list from 0 to 4, so it expects at least five slots.
		/// </summary>
		public static List<GameObject> items_crewSlots
		{
			get
			{
				return Q.driver.FindAllIn(GauntletPanelTestObject.primary, By.Name, "gauntlet_crew_selection", true);
			}
		}

		public static List<GameObject> items_crewCards
		{
			get
			{
				return Q.driver.FindAllIn(GauntletPanelTestObject.primary, By.Name, "crew_card_gauntlet_traits", true);
			}
		}

		/// <summary>
		/// Fetches the card objects anew and converts them with ToComponenentList, so it reflects
		/// the cards present when read.
		/// </summary>
		public static List<CrewCard> crewCards_all
		{
			get
			{
				return GauntletPanelTestObject.items_crewCards.ToComponenentList<CrewCard>();
			}
		}

		/// <summary>
		/// FillCrewRoster uses a crew's position in this list as the index passed to ScrollToIndex,
		/// so the code relies on this order matching the order of cards in the scroller.
		/// </summary>
		public static List<Crew> crew_all
		{
			get
			{
				return GauntletPanelTestObject.primary.selectCrewPanel.AllCrew;
			}
		}

		public static SelectCrewPanel obj_selectCrew
		{
			get
			{
				return GauntletPanelTestObject.primary.selectCrewPanel;
			}
		}

		/// <summary>
		/// Each entry's Value.Key is the crew name to place; the outer Key and Value.Value are not
		/// read here. Entries beyond the first five are ignored, and when fewer than five are given
		/// (null becomes an empty list) the remaining slots get random crew. Example: two entries
		/// fill slots 0 and 1 by name, then slots 2 to 4 get random picks.
		/// </summary>
		public IEnumerator FillCrewRoster(List<KeyValuePair<string, KeyValuePair<string, string>>> crew = null)
		{
			if (crew == null)
			{
				crew = new List<KeyValuePair<string, KeyValuePair<string, string>>>();
			}
			int index = 0;
			// Fixed at five; index rises as this falls, so index both picks crew_slots[index] and
			// the caller's entry for that slot.
			int slotsToFill = 5;
			// Captured once before the loop; the same slot objects are clicked in every pass.
			List<GameObject> crew_slots = GauntletPanelTestObject.items_crewSlots;
			// Card names clicked so far, so random picks in later slots skip crew already placed.
			List<string> chosenCrew = new List<string>();
			while (slotsToFill > 0)
			{
				int indexNext = 0;
				// Use the caller's named crew while entries remain for this slot index; otherwise
				// pick at random.
				if (crew.Count > index)
				{
					yield return base.StartCoroutine(Q.driver.Click(crew_slots[index], "Could not select first crew slot for engagement.", 20f));
					// Short real-time pause after the click before reading the crew list; the same
					// 0.25 second pause follows each scroll.
					yield return base.StartCoroutine(Q.driver.WaitRealTime(0.25f));
					// Finds the crew by substring on its name, while the card lookup below
					// requires the card text to equal the name exactly.
					indexNext = GauntletPanelTestObject.crew_all.FindIndex((Crew x) => x.name.Contains(crew[index].Value.Key));
					yield return base.StartCoroutine(this.ScrollToIndex(indexNext));
					yield return base.StartCoroutine(Q.driver.WaitRealTime(0.25f));
					// Read after scrolling so the list holds the cards generated at that point.
					List<CrewCard> crewCards = GauntletPanelTestObject.crewCards_all;
					CrewCard chosen = crewCards.Find((CrewCard x) => x.crewName.text == crew[index].Value.Key);
					chosenCrew.Add(chosen.crewName.text);
					yield return base.StartCoroutine(Q.driver.Click(chosen, "Could not select crew card for engagement.", 20f));
				}
				else
				{
					yield return base.StartCoroutine(Q.driver.Click(crew_slots[index], "Could not select first crew slot for engagement.", 20f));
					yield return base.StartCoroutine(Q.driver.WaitRealTime(0.25f));
					// Candidates exclude any crew whose name equals a requested name, so random
					// fills do not take crew reserved for the caller, and any crew whose name
					// contains a name already chosen; Random then picks one of the rest.
					Crew crewObj = GauntletPanelTestObject.crew_all.FindAll((Crew x) => !crew.FindAll((KeyValuePair<string, KeyValuePair<string, string>> y) => y.Value.Key == x.name).Any<KeyValuePair<string, KeyValuePair<string, string>>>() && !chosenCrew.Exists((string c) => x.name.Contains(c))).Random<Crew>();
					// Position of the picked crew in crew_all, used as the scroll target.
					indexNext = GauntletPanelTestObject.crew_all.FindIndexOf(crewObj);
					yield return base.StartCoroutine(this.ScrollToIndex(indexNext));
					yield return base.StartCoroutine(Q.driver.WaitRealTime(0.25f));
					List<CrewCard> crewCards = GauntletPanelTestObject.crewCards_all;
					// A card matches when the picked crew's name contains or equals the card text,
					// and only while no chosen name contains the picked crew's name.
					CrewCard chosen = crewCards.Find((CrewCard x) => (crewObj.name.Contains(x.crewName.text) || crewObj.name == x.crewName.text) && !chosenCrew.FindAll((string c) => c.Contains(crewObj.name)).Any<string>());
					chosenCrew.Add(chosen.crewName.text);
					yield return base.StartCoroutine(Q.driver.Click(chosen, "Could not select crew card for engagement.", 20f));
				}
				// Advance to the next slot and the next caller entry together.
				index++;
				slotsToFill--;
			}
			yield return null;
		}

		/// <summary>
		/// Each pass checks whether any crew card exists and then waits one real-time second, for
		/// at most 31 passes; if the counter ends above 30 the test is failed through
		/// Q.assert.Fail. It then finds the selection panel and its crew_scroller, hands the
		/// panel's crewList and the index to Q.help.ScrollToIndex, and waits one more second.
		/// </summary>
		public IEnumerator ScrollToIndex(int itemToFocusOn)
		{
			int waitTimeTotal = 0;
			int waitTimeMax = 30;
			bool continueOn = false;
			while (!continueOn && waitTimeTotal <= waitTimeMax)
			{
				continueOn = GauntletPanelTestObject.items_crewCards.Any<GameObject>();
				yield return base.StartCoroutine(Q.driver.WaitRealTime(1f));
				waitTimeTotal++;
			}
			if (waitTimeTotal > waitTimeMax)
			{
				Q.assert.Fail("Crew cards did not get generated after clicking crew slot in Gauntlet Panel.", FailureContext.Default, new int[0]);
			}
			GameObject select_crew_panel = Q.driver.FindIn(GauntletPanelTestObject.primary, By.Name, "select_crew_panel", true);
			GameObject select_crew_rect = Q.driver.FindIn(GauntletPanelTestObject.primary, By.Name, "crew_scroller", true);
			if (select_crew_panel == null || select_crew_rect == null)
			{
				Q.assert.Fail("Crew card scrollbar could not be found.", FailureContext.Default, new int[0]);
			}
			SelectCrewPanel panel = select_crew_panel.GetComponent<SelectCrewPanel>();
			Q.help.ScrollToIndex(panel.crewList, select_crew_rect, itemToFocusOn);
			yield return base.StartCoroutine(Q.driver.WaitRealTime(1f));
			yield break;
		}
	}
}
