/*
 * Tests SystemUtilities' scanner tree, where each SElement's size adds up through its ancestors,
 * the size text it shows, the AppClosed event body, and switching languages with the saved
 * setting. The event test reuses RecordingHandler, and the language test changes the shared
 * Language.Instance and saved settings, restoring English at the end.
 */
using System;
using System.IO;
using SystemUtilities.Enums;
using SystemUtilities.Models;
using SystemUtilities.Properties;
using SystemUtilities.Tools;
using Xunit;

namespace SystemUtilities.Tests
{
    public class SystemUtilitiesTests
    {
        [Fact]
        public void ScannerTreeAddsSizesUpThroughEveryAncestor()
        {
            SElement root = new SElement(SElementType.Folder, "/scan");
            SElement folder = new SElement(SElementType.Folder, "/scan/folder");
            SElement file = new SElement(SElementType.File, "/scan/folder/file");
            root.AddSubElement(folder);
            folder.AddSubElement(file);

            file.ByteIncrement = 300;
            // Setting ByteIncrement adds to the size rather than replacing it, and the increase
            // reaches every ancestor: 300 + 200 gives 500 in both folder and root.
            file.ByteIncrement = 200;

            Assert.Equal(500, folder.ByteSize);
            Assert.Equal(500, root.ByteSize);
        }

        [Fact]
        public void ScannerFolderSizes()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(path, "inner"));
            File.WriteAllBytes(Path.Combine(path, "a"), new byte[100]);
            File.WriteAllBytes(Path.Combine(path, "inner", "b"), new byte[23]);
            SElement folder = new SElement(SElementType.Folder, path);

            folder.CalculateFolderSize();
            // The 23-byte file in the subfolder counts too: 100 + 23 = 123.
            Assert.Equal(123, folder.ByteSize);

            // Only a folder whose listing failed, but that could be opened, takes its children's sum.
            folder.SubElements.Add(new SElement(SElementType.File, "x") { ByteSize = 7 });
            // With no error flags, recalculating keeps the 123 measured on disk and ignores the
            // added child.
            folder.ReCalculateFolderSize();
            Assert.Equal(123, folder.ByteSize);
            folder.InsideError = true;
            folder.AuthError = true;
            // An authorisation error keeps the measured size as well, even with InsideError set.
            folder.ReCalculateFolderSize();
            Assert.Equal(123, folder.ByteSize);
            folder.AuthError = false;
            folder.ReCalculateFolderSize();
            // Only InsideError alone makes the folder take its children's sum; 7 rather than 130
            // shows CalculateFolderSize put no children in SubElements.
            Assert.Equal(7, folder.ByteSize);
        }

        [Theory]
        [InlineData(1023L, 1023.0, "B")]
        [InlineData(1536L, 1.5, "KB")]
        [InlineData(5L * 1024 * 1024, 5.0, "MB")]
        [InlineData(2L * 1024 * 1024 * 1024 * 1024, 2048.0, "GB")]
        public void SizesShowInTheLargestUnitUpToGB(long bytes, double value, string unit)
        {
            // F2 uses the current culture on both sides, so the test holds under any decimal
            // separator; 1536 / 1024 gives 1.50 KB, and 2 TiB stays in GB as 2048.00.
            Assert.Equal(value.ToString("F2") + " " + unit, new SElement(SElementType.File, "f") { ByteSize = bytes }.ByteSizeString);
        }

        [Fact]
        public void AppClosedEventCarriesItsNameAndTheSoftwareId()
        {
            RecordingHandler server = new RecordingHandler();
            EventManager eventManager = new EventManager("SystemUtilities", "1.0.0.0", null, null, null, server);
            eventManager.Config.ServerUrl = "http://127.0.0.1/api/event/";
            eventManager.Config.SoftwareId = "software-7";

            // As MainViewModel.SendCloseEvent sends it.
            eventManager.FireEvent(EventType.AppClosed, new EventData { SoftwareId = eventManager.Config.SoftwareId, CurrentVersion = eventManager.Config.Version });

            Assert.Equal("http://127.0.0.1/api/event/", server.Posts[0].Key.ToString());
            // The body is compact JSON naming the event KPI_App.Closed and holds only SoftwareId;
            // the CurrentVersion passed in is left out.
            Assert.Equal("{\"EventName\":\"KPI_App.Closed\",\"SoftwareId\":\"software-7\"}", server.Posts[0].Value);
        }

        [Fact]
        public void LanguageChangeShowsAndKeepsTheChosenLanguage()
        {
            string changed = null;
            Language.Instance.PropertyChanged += (sender, e) => changed = e.PropertyName;
            try
            {
                Language.Change(AvailableLanguages.Deutsch);
                Assert.Equal("Ja", Language.Instance["WordYes"]);
                Assert.Equal("Möchten Sie den Ordner \"{0}\" scannen?", Language.Instance["directoryscanner_rescan_confirmation"]);
                // Item[] is the name that tells WPF bindings an indexer changed, so every bound
                // text refreshes.
                Assert.Equal("Item[]", changed);
                // Reload reads the setting back from storage, so this checks that Change saved de,
                // not just held it in memory.
                Settings.Default.Reload();
                Assert.Equal("de", Settings.Default.Language);

                Language.Change(AvailableLanguages.Español);
                Assert.Equal("Sí", Language.Instance["WordYes"]);

                // At the next start the saved language comes back.
                Settings.Default.Language = "de";
                // Saving de and then retrieving it stands for the next start of the program.
                Settings.Default.Save();
                Language.RetrieveLanguageSavedIfAny();
                Assert.Equal("Ja", Language.Instance["WordYes"]);
            }
            finally
            {
                // Switching back leaves the shared language and the saved setting in English for
                // later tests and runs.
                Language.Change(AvailableLanguages.English);
            }
            Assert.Equal("Yes", Language.Instance["WordYes"]);
        }
    }
}
