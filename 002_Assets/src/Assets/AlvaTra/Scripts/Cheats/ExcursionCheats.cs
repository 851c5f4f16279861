/*
 * Registers the ENGAGE and IMPULSE console commands, which start and end a warp through
 * Excursion.WarpEngineInitiator, ignore any arguments and reply with a fixed acknowledgement.
 */
using static NetMsg;

using Wenzil.Console;

namespace Utility.Cheats
{
	public class ExcursionCheats : CheatRegistrar<ExcursionCheats>
    {
		protected sealed override void RegisterCommands()
		{
			ConsoleCommandsDatabase.RegisterCommand("ENGAGE",
				"Warp randomly"
			   , "engage"
			   , Cruise);
            
            ConsoleCommandsDatabase.RegisterCommand("IMPULSE",
				"End warp randomly"
			   , "impulse"
			   , End);
		}

		private string Cruise(string[] args)
		{
			Excursion.WarpEngineInitiator.Init();

			return "aye, taking us out...";
		}
		private string End(string[] args)
		{
			Excursion.WarpEngineInitiator.End();

			return "aye, impulse only...";
		}
	}
}
