/*
 * Plays the host from the command line: it loads cloud-settings.json from beside the executable
 * into AddinEnvironment, then for the single argument daily runs the daily event, or for two
 * arguments dispatches the command with its JSON payload and prints the response JSON. It returns
 * 0 on success, 1 when dispatching throws and 2 for any other argument list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using TalviRio.AutoLaunch;
using TalviRio.Entry.Dispatcher;

namespace TalviRio.Example
{
    /// <summary>
    /// Does the host's part: sets the cloud settings, then sends the daily event or one command.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud-settings.json");
            // A missing or unreadable settings file throws here, uncaught, before any exit code is
            // chosen.
            AddinEnvironment.CloudSettings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(settingsPath));

            if (args.Length == 1 && args[0] == "daily")
            {
                VantageAutoLaunchResponder.GetInstance().RespondToDailyEventAsync().Wait();
                return 0;
            }

            if (args.Length == 2)
            {
                try
                {
                    Response response = CommandDispatcher.Dispatch(new Request { Command = args[0], Payload = args[1] });
                    Console.WriteLine(response.ToJson());
                    return 0;
                }
                catch (Exception ex)
                {
                    // Prints the innermost message, such as "RequestResponder: Unknown command X"
                    // for an unregistered command X.
                    Console.WriteLine(ex.GetBaseException().Message);
                    return 1;
                }
            }

            Console.Error.WriteLine("usage: TalviRio.Example.exe daily | TalviRio.Example.exe COMMAND PAYLOAD_JSON");
            return 2;
        }
    }
}
