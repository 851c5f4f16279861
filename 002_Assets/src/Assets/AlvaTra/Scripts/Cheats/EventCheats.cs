/*
 * Registers skirmish-event console commands: INTEL grants event currency, SKIRMISH/SK dispatches
 * to detail, difficulty, start, preparation, reset, hull repair and loot operations, and
 * SKIRMISHPREPARE/SKP handles ship and crew assignment directly. Every operation first requires
 * the current event to exist and be in its skirmish phase. It then sends a request tagged with the
 * event's instance_id and, for most, its opened_phase. Before sending, each request sets
 * AlvaTraCommands.AsynchCommandInProcess, which the shared callbacks, or SkirmishStart's own
 * success handler, clear when the server answers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Wenzil.Console;
using static NetMsg;
using ShipBattle;
using Utility.Extensions;
namespace Utility.Cheats
{
	public class EventCheats : CheatRegistrar<EventCheats>
    {
		/// <summary>
		/// Re-reads the event from the character on every access, so each guard and each request
		/// argument fetches it again instead of using a cached copy.
		/// </summary>
		private GameEvent CurrentEvent { get{ return Account.Instance.character.GetCurrentEvent();} }

		protected sealed override void RegisterCommands()
		{
			ConsoleCommandsDatabase.RegisterCommand("INTEL",
				"Give Intel."
			   , "INTEL <amount>"
			   , GiveIntel);
            ConsoleCommandsDatabase.RegisterCommand(new[]{ "SKIRMISH", "SK" },
				"Skirmish Event operations."
			   , "SKIRMISH [START | DETAILS | RESET | REPAIR | LOOT | DIFFICULTY <difficulty> | PREPARE [ASSIGNSHIP <shipId> <difficulty> | \nADDCREW <crewId> <slot> <difficulty> | REMOVECREW <crewId>] <difficulty>]\n"
			   , SkirmishOperations);
            ConsoleCommandsDatabase.RegisterCommand(new[] { "SKIRMISHPREPARE", "SKP"},
				"Skirmish Event operations."
			   , "SKIRMISHPREPARE [ASSIGNSHIP <shipId> | \nADDCREW <crewId> <slot> | REMOVECREW <crewId>] <difficulty>"
			   , SkirmishPrepare);
		}

		private string GiveIntel(params string[] args)
		{
			if (args.Length < 1)
			{
				return Help("INTEL");
			}

			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}
			
			// int.Parse throws on non-numeric input; the check above only confirms that an amount
			// was given.
			int amount = int.Parse(args[0]);

			AlvaTraCommands.AsynchCommandInProcess = true;

			// Only the instance id is sent with the amount; no phase is included.
			AdminMessages.GiveIntel(CurrentEvent.instance_id, amount, StandardSuccess, StandardFailure);
			return string.Format("Giving {0} Intel...", amount);
		}

		private string SkirmishOperations(params string[] args)
		{
			if (args.Length < 1)
			{
				return Help("SKIRMISH");
			}

			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}

			string op = args[0];
			// Matching is case-sensitive against the lowercase names and their short aliases.
			// Nested handlers receive args.RemoveAt(0), and the length checks rely on that
			// dropping the subcommand. So 'sk p as 12 hard' arrives at SkirmishPrepare as [as, 12,
			// hard] and at SkirmishAssignShip as [12, hard].
			switch (op)
			{
				case "details":
                case "d":
					return SkirmishDetails();
				case "difficulty":
                case "dif":
					return SkirmishDifficulty(args.RemoveAt(0));
				case "start":
                case "s":
					return SkirmishStart(args.RemoveAt(0));
				case "prepare":
                case "p":
					// Needs at least one argument after 'prepare', otherwise the SKIRMISH help is
					// shown.
					return args.Length > 1 ? SkirmishPrepare(args.RemoveAt(0)) : Help("SKIRMISH");
				case "reset":
                case "r":
					return SkirmishReset();
				case "repair":
                case "rh":
					return SkirmishRepairHull();
				case "loot":
                case "l":
					return SkirmishClaimLoot();
				default:
					return Help("SKIRMISH");
			}
		}

		private string SkirmishPrepare(params string[] args)
		{
			if (args.Length < 1)
			{
				return Help("SKIRMISHPREPARE");
			}

			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}

			// Reached both from SKP directly, where args[0] is the operation, and from SKIRMISH
			// after 'prepare' was stripped. Each branch checks the count before stripping:
			// assignship and removecrew need an id and a difficulty, and addcrew needs a crew id,
			// slot and difficulty.
			string op = args[0];
			switch (op)
			{
				case "assignship":
                case "as":
					return args.Length > 2 ? SkirmishAssignShip(args.RemoveAt(0)) : Help("SKIRMISH");
				case "addcrew":
                case "ac":
					return args.Length > 3 ? SkirmishAddCrew(args.RemoveAt(0)) : Help("SKIRMISHPREPARE");
				case "removecrew":
                case "rc":
					return args.Length > 2 ? SkirmishRemoveCrew(args.RemoveAt(0)) : Help("SKIRMISH");
				default:
					return Help("SKIRMISH");
			}
		}

		private string SkirmishDetails(params string[] args)
		{
			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}
			// Builds a plain-text report of the skirmish state. It then adds one line per config
			// key with its ship id, followed by one line per battle station with its crew id and
			// ship slot.
			GameEvent.SkirmishEventContent content = (GameEvent.SkirmishEventContent) CurrentEvent.content;
			StringBuilder descriptions = new StringBuilder();
			descriptions.AppendLine("Current Difficulty: " + content.currentDifficulty);
			descriptions.AppendLine("Progress: " + content.currentProgress);
			descriptions.AppendLine("Battle Index: " + content.battleIndex);
			descriptions.AppendLine("Current Hull: " + content.hull);
			descriptions.AppendLine("Max Hull: " + content.maxHull);
			descriptions.AppendLine("Exp Hull Repair: " + content.expHullRepair);
			descriptions.AppendLine("Current Intel: " + content.currency.Balance);
			descriptions.AppendLine("Start Cost: " + content.startCost);
			foreach(KeyValuePair<string, GameEvent.SkirmishEventContent.SkirmishEventConfig> config in content.configs)
			{
				descriptions.AppendLine(config.Key + ": Ship ID: " + config.Value.current_ship_id);
				for(int i = 0; i < config.Value.battleStations.Length; i++)
				{
					GameEvent.SkirmishEventContent.SkirmishEventBattleStation station = config.Value.battleStations[i];
					descriptions.AppendLine("Crew ID: " + station.crewID + " Slot: " + station.shipSlot);
				}
			}

			return descriptions.ToString();
		}

		private string SkirmishReset(params string[] args)
		{
			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}

			AlvaTraCommands.AsynchCommandInProcess = true;
			// Sends both the event instance and its opened phase, so the server resets that
			// phase's progression.
			EventMessages.ResetSkirmishProgression(CurrentEvent.instance_id, CurrentEvent.opened_phase, StandardSuccess, StandardFailure);
			return "Reset request sent...";
		}

		private string SkirmishRepairHull(params string[] args)
		{
			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}

			// Repair, like loot claiming, is refused unless currentProgress is exactly "success".
			if(((GameEvent.SkirmishEventContent)CurrentEvent.content).currentProgress != "success")
			{
				return "Only allowed after winning a battle";
			}

			AlvaTraCommands.AsynchCommandInProcess = true;
			EventMessages.SkirmishHullRepair(CurrentEvent.instance_id, CurrentEvent.opened_phase, StandardSuccess, StandardFailure);
			return "Repair request sent...";
		}

		private string SkirmishClaimLoot(params string[] args)
		{
			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}

			if(((GameEvent.SkirmishEventContent)CurrentEvent.content).currentProgress != "success")
			{
				return "Only allowed after winning a battle";
			}

			AlvaTraCommands.AsynchCommandInProcess = true;
			EventMessages.SkirmishClaimLoot(CurrentEvent.instance_id, CurrentEvent.opened_phase, StandardSuccess, StandardFailure);
			return "Claim request sent...";
		}

		private string SkirmishDifficulty(params string[] args)
		{
			if (args.Length < 1)
			{
				return Help("SKIRMISH");
			}

			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}

			string difficulty = args[0];
			AlvaTraCommands.AsynchCommandInProcess = true;
			// The difficulty text is passed through unchanged for the server to interpret.
			EventMessages.SkirmishDifficulty(CurrentEvent.instance_id, CurrentEvent.opened_phase, difficulty, StandardSuccess, StandardFailure);
			return "Difficulty sent...";
		}

		private string SkirmishStart(params string[] args)
		{
			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}

			AlvaTraCommands.AsynchCommandInProcess = true;
			// Uses its own success callback: the response's ship_battle object is deserialized
			// into a new Battle, the battle panel opens with NullQuestContext.INSTANCE, and only
			// then is the in-process flag cleared. Failures go to StandardFailure. Arguments
			// passed to this handler are not read.
			ShipBattleMessages.StartForEventCheat(CurrentEvent.instance_id, CurrentEvent.opened_phase, (Response response) =>
			{
				Battle battle = new Battle();
				response.DeserializeInto("ship_battle", battle);
				ShipBattlePanel.Open(battle, NullQuestContext.INSTANCE);
				AlvaTraCommands.AsynchCommandInProcess = false;
			}, StandardFailure);
			return "Battle start sent...";
		}

		private string SkirmishAssignShip(params string[] args)
		{
			if (args.Length < 1)
			{
				return Help("SKIRMISH");
			}

			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}

			// args[0] is the ship id and args[1] the difficulty; a non-numeric id throws from
			// int.Parse.
			int shipId = int.Parse(args[0]);
			string difficulty = args[1];

			AlvaTraCommands.AsynchCommandInProcess = true;
			ShipMessages.ShipForEvent(shipId, CurrentEvent.instance_id, CurrentEvent.opened_phase, difficulty, StandardSuccess, StandardFailure);
			return "Ship request sent...";
		}

		private string SkirmishAddCrew(params string[] args)
		{
			if (args.Length < 1)
			{
				return Help("SKIRMISH");
			}

			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}

			// Expects crew id, slot and difficulty in that order, e.g. [7, 2, hard].
			int crewId = int.Parse(args[0]);
			int slot = int.Parse(args[1]);
			string difficulty = args[2];

			AlvaTraCommands.AsynchCommandInProcess = true;
			BattleStationsMessages.AddCrewForEvent(crewId, slot, CurrentEvent.instance_id, CurrentEvent.opened_phase, difficulty, StandardSuccess, StandardFailure);
			return "Crew assign request sent...";
		}

		private string SkirmishRemoveCrew(params string[] args)
		{
			if (args.Length < 1)
			{
				return Help("SKIRMISH");
			}

			if(CurrentEvent == null || !CurrentEvent.IsSkirmishPhase)
			{
				return "Requires a running Skirmish Event";
			}

			// Expects crew id then difficulty.
			int crewId = int.Parse(args[0]);
			string difficulty = args[1];

			AlvaTraCommands.AsynchCommandInProcess = true;
			BattleStationsMessages.RemoveCrewForEvent(crewId, CurrentEvent.instance_id, CurrentEvent.opened_phase, difficulty, StandardSuccess, StandardFailure);
			return "Crew assign request sent...";
		}
	}
}
