/*
 * Registers the ad test console commands: the umbrella ADS command and the standalone ADSDEBUG,
 * ADSGIVE/ADSPLAY, ADSINFO and ADSRESET. ADS reads its first argument as a subcommand and calls
 * the same handlers the standalone commands use. Each handler forwards to VideoAds or
 * AdminMessages and returns a short status string for the console.
 */
using Wenzil.Console;

namespace Utility.Cheats
{
    public class AdCheats : CheatRegistrar<AdCheats>
    {
        protected sealed override void RegisterCommands()
        {
            ConsoleCommandsDatabase.RegisterCommand("ADS",
                "Commands to test ads",
                "ads [debug | info | reset | give]",
                AdsCheats);

            ConsoleCommandsDatabase.RegisterCommand("ADSDEBUG",
                "Provider specific debug info for ads",
                "adsdebug",
                AdsDebug);

            ConsoleCommandsDatabase.RegisterCommand(new[] { "ADSGIVE", "ADSPLAY" },
                "Immediately play a video ad",
                "adsgive | adsplay",
                VideoAdGive);

            ConsoleCommandsDatabase.RegisterCommand("ADSINFO",
                "Full Diagnostic of Video Ad State",
                "adsinfo",
                VideoAdInfo);

            ConsoleCommandsDatabase.RegisterCommand("ADSRESET",
                "Reset Video Ad State",
                "adsreset",
                VideoAdReset);

        }

        /// <summary>
        /// Subcommands are matched case-sensitively, and 'play' is accepted as an alias for 'give'
        /// although the usage text lists only 'give'; a missing or unknown subcommand returns the
        /// ADS help text.
        /// </summary>
        private string AdsCheats(string[] args)
        {
            if(args.Length < 1)
            {
                return Help("ADS");
            }
            
            switch (args[0])
            {
                case "debug":
                    return AdsDebug();
                case "info":
                    return VideoAdInfo();
                case "reset":
                    return VideoAdReset();
                case "give":
                case "play":
                    return VideoAdGive();
                default:
                    return Help("ADS");
            }
        }

        /// <summary>
        /// The params signature lets these handlers be registered as console callbacks and also be
        /// called with no arguments from AdsCheats; none of them reads args.
        /// </summary>
        private string AdsDebug(params string[] args)
        {
            VideoAds.AdProvider.DebugProvider();
            return "Debugging ads";
        }

        private string VideoAdGive(params string[] args)
        {
            // Plays an ad with an empty string argument and a callback that ignores the result,
            // and replies without waiting for the ad.
            VideoAds.AdProvider.ShowAd(string.Empty, (r) => { }); 
            return "Playing Ad";
        }

        private string VideoAdInfo(params string[] args)
        {
            return VideoAds.RunDiagnostic();
        }

        private string VideoAdReset(params string[] args)
        {
            VideoAds.ClearAllTimers();
            // Clears the local ad timers first, then asks the server to reset; the server's answer
            // is logged later by StandardSuccess or StandardFailure.
            AdminMessages.ResetVideoAds(StandardSuccess, StandardFailure);
            return "Video Ad Reset sent";
        }
    }
}
