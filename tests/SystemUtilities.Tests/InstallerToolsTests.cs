/*
 * Checks Installer.Tools' EventManager from the outside: how it makes, saves and reloads its
 * fingerprint and installer ID, the JSON it builds for each event type, the URL FireEvent posts to
 * and what it returns, and what it reads from the registry. Every test builds its own
 * EventManager, and those that send events pass a RecordingHandler as the sixth argument, so posts
 * stay in memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Installer.Tools;
using Microsoft.Win32;
using Xunit;

namespace SystemUtilities.Tests
{
    public class InstallerToolsTests
    {
        /// <summary>
        /// Only a path is made, not the folder, so the first assertion on a file in it also shows
        /// that EventManager creates the folder it is given.
        /// </summary>
        private static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        private static string Sha256Hex(string text)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                // Two lowercase hex digits per byte turn the 32-byte hash into 64 characters, the
                // length the test expects of the fingerprint.
                return string.Concat(sha256.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        [Fact]
        public void KeepsFingerPrintAndInstallerIdOnDisk()
        {
            string folder = NewFolder();

            EventConfig first = new EventManager("installer", "1.0", folder, "a.fngrpntid", "a.instlrid").Config;

            Assert.Equal(64, first.FingerPrint.Length);
            Assert.Equal(first.FingerPrint, File.ReadAllText(Path.Combine(folder, "a.fngrpntid")));
            Assert.Equal(Sha256Hex("tec-pup-" + first.FingerPrint + "-installer"), first.InstallerId);
            Assert.Equal(first.InstallerId, File.ReadAllText(Path.Combine(folder, "a.instlrid")));

            // A second run reads the saved IDs back, even where they were not made on this machine.
            File.WriteAllText(Path.Combine(folder, "a.fngrpntid"), "saved-fingerprint");
            // Values that no derivation would give show that the next manager reads both files
            // back rather than computing them again.
            File.WriteAllText(Path.Combine(folder, "a.instlrid"), "saved-installer-id");
            EventConfig second = new EventManager("installer", "1.0", folder, "a.fngrpntid", "a.instlrid").Config;
            Assert.Equal("saved-fingerprint", second.FingerPrint);
            Assert.Equal("saved-installer-id", second.InstallerId);

            // With no folder, the IDs are still made, the same as on disk, and saved nowhere.
            EventConfig unsaved = new EventManager("installer", "1.0", " ", "b.fngrpntid", "b.instlrid").Config;
            // Equality with the first run shows the fingerprint comes out the same each time on
            // one machine, not at random, and that a folder of only a space counts as no folder.
            Assert.Equal(first.FingerPrint, unsaved.FingerPrint);
            Assert.Equal(first.InstallerId, unsaved.InstallerId);
            // The bare names resolve against the current directory, so this checks the files were
            // not written there in place of the missing folder.
            Assert.False(File.Exists("b.fngrpntid") || File.Exists("b.instlrid"));
        }

        [Fact]
        public void CreateEventJsonNamesEachValueAndEncodesTheErrorMessage()
        {
            EventManager eventManager = new EventManager("updater", "1.0", null, null, null);
            EventData data = new EventData { SoftwareId = "sw", NewVersion = "2.0", CurrentVersion = "1.0", ErrorMessage = "disk \"C\" full" };

            string json = eventManager.CreateEventJson(eventManager.Config, EventType.AppUpdateErrorRegistered, data);

            // Keys come in a fixed order, with a space after each colon and none between members;
            // the error message is URL-encoded, a space becoming + and a double quote %22.
            Assert.Equal("{\"EventName\": \"AppUpdateErrorRegistered\",\"SoftwareID\": \"sw\",\"NewVersion\": \"2.0\",\"ErrorMessage\": \"disk+%22C%22+full\",\"CurrentVersion\": \"1.0\"}", json);
            Assert.Equal("{\"EventName\": \"InstallerDeinstallationSuccessfullyPassed\",\"InstallerID\": \"id\"}",
                eventManager.CreateEventJson(eventManager.Config, EventType.InstallerDeinstallationSuccessfullyPassed, new EventData { InstallerId = "id" }));
        }

        [Fact]
        public void FireEventPostsToTheRightServerAndReturnsItsAnswer()
        {
            RecordingHandler server = new RecordingHandler();
            EventManager eventManager = new EventManager("installer", "1.0", null, null, null, server);
            eventManager.Config.ServerUrl = "http://127.0.0.1/events";
            eventManager.Config.ServerUrlWithResponse = "http://127.0.0.1/answers";
            EventData data = new EventData { InstallerId = "id" };

            // AppFirstOpened goes to ServerUrlWithResponse and InstallerSuccesfullyPassed to
            // ServerUrl, and the echoed path tells which; either way FireEvent returns the
            // response body.
            Assert.Equal("reply to /answers", eventManager.FireEvent(EventType.AppFirstOpened, data));
            Assert.Equal("reply to /events", eventManager.FireEvent(EventType.InstallerSuccesfullyPassed, data));
            Assert.StartsWith("{\"EventName\": \"AppFirstOpened\",\"InstallerID\": \"id\"", server.Posts[0].Value);
            Assert.StartsWith("{\"EventName\": \"InstallerSuccesfullyPassed\",", server.Posts[1].Value);

            // This handler throws HttpRequestException on every send, and FireEvent turns that
            // into null instead of passing it on.
            EventManager offline = new EventManager("installer", "1.0", null, null, null, new RecordingHandler(serverUp: false));
            offline.Config.ServerUrl = "http://127.0.0.1/events";
            Assert.Null(offline.FireEvent(EventType.AppOpened, data));
        }

        [Fact]
        public void ReadsTheMachineFromTheRegistry()
        {
            const string userChoice = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
            EventManager eventManager = new EventManager("installer", "1.0", null, null, null);
            Registry.CurrentUser.DeleteSubKeyTree(userChoice, false);
            try
            {
                // With no UserChoice key at all the answer is no_value, while a key without Progid
                // gives not_found below.
                Assert.Equal("no_value", eventManager.GetDefaultBrowser());

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(userChoice))
                {
                    Assert.Equal("not_found", eventManager.GetDefaultBrowser());
                    key.SetValue("Progid", "ChromeHTML");
                    // Known ProgIds map to short names, the Firefox one with its suffix; an
                    // unrecognised one such as OperaStable gives an empty string.
                    Assert.Equal("chrome", eventManager.GetDefaultBrowser());
                    key.SetValue("Progid", "FirefoxURL-308046B0AF4A39CB");
                    Assert.Equal("firefox", eventManager.GetDefaultBrowser());
                    key.SetValue("Progid", "OperaStable");
                    Assert.Equal("", eventManager.GetDefaultBrowser());
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(userChoice, false);
            }

            // GetOSBits follows the operating system, not the test process, so a 32-bit process on
            // 64-bit Windows still expects 64bits.
            Assert.Equal(Environment.Is64BitOperatingSystem ? "64bits" : "32bits", eventManager.GetOSBits());
        }
    }
}
