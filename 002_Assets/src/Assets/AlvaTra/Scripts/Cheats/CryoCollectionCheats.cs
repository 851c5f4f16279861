/*
 * Registers console commands for cryo collections: describe them, immortalize an owned crew by
 * symbol, claim a collection milestone, and force the server to repopulate collection data. Reads
 * go straight to Account.Instance.character and are written with Console.Log. The other commands
 * send requests whose results are reported by the shared StandardSuccess and StandardFailure
 * callbacks.
 */
using static NetMsg;

using TrilleonAutomation;

using UnityEngine;

using Wenzil.Console;

namespace Utility.Cheats
{
	public class CryoCollectionCheats : CheatRegistrar<CryoCollectionCheats>
    {
		protected sealed override void RegisterCommands()
		{
			ConsoleCommandsDatabase.RegisterCommand(new string[]{"DESCRIBECOLLECTIONS", "CCDESC"},
				"Describes the current collections"
				, "CCDESC <optional-type_id>"
				, GetCollections);
			
			ConsoleCommandsDatabase.RegisterCommand(new string[]{"IMMORTCREW", "IMCREW"},
				"Immortalize a crew that you own"
				, "IMCREW <crew-symbol>"
				, ImmortalizeOwnedCrew);
			
			ConsoleCommandsDatabase.RegisterCommand(new string[]{"claimcryomilestone", "CCMSTONE"},
				"Claims a milestone for a specificed collection"
				, "CCMSTONE <type-id>"
				, ClaimCollection);

			ConsoleCommandsDatabase.RegisterCommand(new string[]{"forcedirtycollections", "CCFDC"},
				"Forces a population of collections data"
				, "CCFDC"
				, ForceDirtyCollections);
		}

		private string CollectionCheats(string[] args)
		{
			Assets.AlvaTra.Scripts.UI.Messages.CollectionMessages.CalculateCollections(StandardSuccess, StandardFailure);
			return Help("CRYOSTASIS");
		}

		private string ImmortalizeOwnedCrew(string[] args)
		{
			if(args.Length != 1)
			{
				return "Please Enter 1 argument as the crew symbol";
			}

			string symbol = args[0];
			// Sends one request for each owned crew whose symbol matches exactly. Several matches
			// send several requests and no match sends none, yet the same reply is returned either
			// way.
			foreach(OwnedCrew crew in Account.Instance.character.crew)
			{
				if(crew.symbol == symbol)
				{
					AdminMessages.ImmortalizeOwnedCrew(crew.archetypeId, StandardSuccess, StandardFailure);
				}
			}
			return "Immortalizing crew...";
		}

		private string GetCollections(string[] args)
		{
			// With no arguments, every collection's ToString output is concatenated into one log
			// line, followed by the total count. With one argument, only collections whose typeId
			// equals it are logged, and the total count still follows.
			if(args.Length == 0)
			{
				string collections = string.Empty;
				foreach(CryoCollection c in Account.Instance.character.cryoCollections)
				{
					collections += c.ToString();
				}
				Console.Log(collections);
				Console.Log(Account.Instance.character.cryoCollections.Count.ToString());
			}
			else if(args.Length == 1)
			{
				int typeId = args[0].ToInt();
				foreach(CryoCollection c in Account.Instance.character.cryoCollections)
				{
					if(c.typeId == typeId)
					{
						Console.Log(c.ToString());
					}
				}
				Console.Log(Account.Instance.character.cryoCollections.Count.ToString());
			}
			else
			{
				return "Take either 0 or 1 arugments, input a collection_type_id to get information of a specific collection";
			}
			// Output already went to the console log, so the command's own reply is empty.
			return string.Empty;
		}

		private string ClaimCollection(string[] args)
		{
			if(args.Length == 0)
			{
				return "Please enter an id of a collection to claim";
			}

			// Only args[0] is read; extra arguments are ignored, and the reply is returned before
			// the server answers.
			Assets.AlvaTra.Scripts.UI.Messages.CollectionMessages.ClaimMilestone(args[0].ToInt(), StandardSuccess, StandardFailure);
			return "Claimed Milestone";
		}

		private string ForceDirtyCollections(string[] args)
		{
			AdminMessages.ForceDirtyCollections(StandardSuccess, StandardFailure);
			return "Repopulated collections";
		}
	}
}
