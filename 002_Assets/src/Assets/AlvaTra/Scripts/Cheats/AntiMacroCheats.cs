/*
 * Registers the antimacro console command, which fetches an anti-macro question, fetches one only
 * if the played-too-long check applies, or sends an answer index. Requests go through
 * AntiMacroMessages and return a status string at once; results are logged by the shared
 * StandardSuccess and StandardFailure callbacks.
 */
using System;
using UnityEngine;
using Wenzil.Console;
using static NetMsg;

namespace Utility.Cheats
{
	public class AntiMacroCheats : CheatRegistrar<AntiMacroCheats>
    {
		protected sealed override void RegisterCommands()
		{
			ConsoleCommandsDatabase.RegisterCommand("antimacro",
				"ask and answer antimacro questions"
			   , "antimacro [ question | ifactive | answer ]"
			   , AntiMacro);
		}

		private string AntiMacro(params string[] args)
		{
			if (args.Length < 1)
			{
				return Help("ANTIMACRO");
			}

			// Lower-casing makes the subcommand case-insensitive.
			switch (args[0].ToLower())
			{
				case "question":
					return FetchAntiMacroQuestion();
				case "ifactive":
					return FetchAntiMacroQuestionIfPlayedTooLong();
				case "answer":
					return AnswerAntiMacroQuestion(args);
				default:
					return Help("ANTIMACRO");
			}
		}


		private string FetchAntiMacroQuestion()
		{
			AntiMacroMessages.FetchQuestion(StandardSuccess, StandardFailure);
			return "fetching antimacro question...";
		}

		private string FetchAntiMacroQuestionIfPlayedTooLong()
		{
			AntiMacroMessages.FetchQuestionIfPlayedTooLong(StandardSuccess, StandardFailure);
			return "fetching antimacro question if you have been playing too long...";
		}


		private string AnswerAntiMacroQuestion(string[] args)
		{
			if (args.Length < 2)
			{
				return "Please provide index of answer 0, 1, or 2.";
			}

			// args[0] is still 'answer', so the index is args[1]; text that is not a 16-bit
			// integer makes Int16.Parse throw.
			Int16 index = Int16.Parse(args[1]);
			AntiMacroMessages.Answer(index, StandardSuccess, StandardFailure);
			return "answering antimacro question with index " + index + "...";
		}

	}
}
