/*
 * Runs an installer's reporting steps from the command line. It builds an EventManager whose ID
 * files live in the given folder and points its two server URLs at the given server. It then
 * prints the installer ID and fingerprint and fires two events with one shared EventData, printing
 * each response. Returns 2 on a wrong argument count and 0 otherwise.
 */
using System;
using Installer.Tools;

namespace InstallerExample
{
    /// <summary>
    /// Does what an installer does with Installer.Tools: keeps its IDs in a folder and reports that
    /// the app was first opened and that the installation passed.
    /// Usage: InstallerExample.exe IDS_FOLDER SERVER_URL (for example http://127.0.0.1:8085/)
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: InstallerExample.exe IDS_FOLDER SERVER_URL");
                return 2;
            }

            EventManager eventManager = new EventManager("installer", "1.0.0", args[0], "Example.fngrpntid", "Example.instlrid");
            Uri server = new Uri(args[1]);
            // new Uri(server, "index.php") resolves against the base: a base ending in /x/ gives
            // /x/index.php, while one ending in /x replaces x.
            eventManager.Config.ServerUrl = new Uri(server, "index.php").ToString();
            eventManager.Config.ServerUrlWithResponse = new Uri(server, "analytics/azTracker.php").ToString();

            Console.WriteLine("Installer ID: " + eventManager.Config.InstallerId);
            Console.WriteLine("Fingerprint:  " + eventManager.Config.FingerPrint);

            EventData data = new EventData
            {
                InstallerId = eventManager.Config.InstallerId,
                Source = eventManager.Config.Source,
                FingerPrint = eventManager.Config.FingerPrint,
                CurrentVersion = eventManager.Config.Version,
                OS = eventManager.GetOS(),
                OSBits = eventManager.GetOSBits(),
                SystemLanguage = eventManager.GetSystemLanguage(),
                DefaultBrowser = eventManager.GetDefaultBrowser()
            };

            foreach (EventType type in new[] { EventType.AppFirstOpened, EventType.InstallerSuccesfullyPassed })
            {
                string response = eventManager.FireEvent(type, data);
                Console.WriteLine(type + ": " + (response ?? "no response"));
            }

            return 0;
        }
    }
}
