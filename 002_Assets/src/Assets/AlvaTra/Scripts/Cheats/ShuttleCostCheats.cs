/*
 * Provides the console command 'shuttle speedupcost <version> <seconds>' for comparing speed-up
 * cost predictions. The client's prediction is computed from ConfigFromServer's shuttle_adventures
 * settings and logged. Then the same version and time are sent to the server, whose answer is
 * logged when it arrives, so both numbers appear in the console.
 */
using static NetMsg;
using System;
using UnityEngine;
using Wenzil.Console;
using Console = Wenzil.Console.Console;

namespace Utility.Cheats
{
    public class ShuttleCostCheats : CheatRegistrar<ShuttleCostCheats>
    {
        protected sealed override void RegisterCommands()
        {
            ConsoleCommandsDatabase.RegisterCommand("shuttle",
                "calculate shuttle speed up cost",
                "shuttle speedupcost version time_remaining",
                ShuttleCost);
        }

        private string ShuttleCost(params string[] args)
        {
            if (args.Length < 1)
            {
                return Help("shuttle");
            }

            string type = args[0];

            switch (type)
            {
                case "speedupcost":
                    return CalculateCost(args);
                default:
                    return Help("shuttle");
            }
        }

        private string CalculateCost(params string[] args)
        {
            // args[0] is still 'speedupcost', so the version is args[1] and the seconds args[2];
            // float.Parse throws on text it cannot read.
            string version = args[1];
            float time_remaining = float.Parse(args[2]);

            // Version can be 1 or 2
            if (version.Equals("1"))
            {
                // For 'shuttle speedupcost 2 3600' the version-2 path runs: PredictSpeedupCost
                // with isNewCost true for 3600 seconds, then a server request with "2". Version 1
                // uses isNewCost false, and any other version text returns help.
                return CalculateVersion1Cost(time_remaining);
            }
            else if (version.Equals("2"))
            {
                return CalculateVersion2Cost(time_remaining);
            }

            return Help("shuttle");
        }

        private string CalculateVersion1Cost(float timeRemaining)
        {
            Console.Log(string.Format("Calculate shuttle speed up cost v1 for {0} seconds", timeRemaining));

            ConfigFromServer.ShuttleConfig config = ConfigFromServer.Instance.shuttle_adventures;

            int cost = config.PredictSpeedupCost(timeRemaining, isNewCost: false);
            Console.Log(string.Format("Client predicts cost to be {0}", cost));

            GetCostFromServer("1", timeRemaining);
            // Results are logged, so the command reply is empty.
            return string.Empty;
        }

        private string CalculateVersion2Cost(float timeRemaining)
        {
            Console.Log(string.Format("Calculate shuttle speed up cost v2 for {0} seconds", timeRemaining));

            ConfigFromServer.ShuttleConfig config = ConfigFromServer.Instance.shuttle_adventures;

            int cost = config.PredictSpeedupCost(timeRemaining, isNewCost: true);
            Console.Log(string.Format("Client predicts cost to be {0}", cost));

            GetCostFromServer("2", timeRemaining);
            return string.Empty;
        }

        private static void GetCostFromServer(string version, float timeRemaining)
        {
            AlvaTraCommands.AsynchCommandInProcess = true;

            AdminMessages.CalculateShuttleSpeedupCost(timeRemaining, version, success =>
            {
                // The cost is read as an untyped object and formatted as-is; an error response
                // logs only a generic message.
                object cost = success.GetObjectByKey("cost");

                Console.Log(string.Format("Server predicts cost to be {0}", cost));
            }, error =>
            {
                Console.Log("The server returned an error");
            });
        }
    }
}
