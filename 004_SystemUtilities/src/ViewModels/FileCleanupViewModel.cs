/*
 * Collects disk locations that can be cleaned, measures their size, adds up the size of the ones
 * the user has selected, and deletes their contents on request. The constructor first builds the
 * sources (seven Windows folders, then the Firefox, Chrome and Edge entries) and then sizes them;
 * the Available flag is set once at creation and is not refreshed later. The commands receive this
 * instance and drive selection through ToggleCleanupSource and deletion through
 * DeleteSelectedCleanupSources. If a selected browser source's browser has an open window,
 * deletion first asks the user, sends WM_CLOSE to that window and waits; it then kills leftover
 * browser processes path by path, empties each path, clears all selections and measures everything
 * again. FilterString controls a name filter on the default collection view of CleanupSources.
 */
using SystemUtilities.Enums;
using SystemUtilities.Models;
using SystemUtilities.Services;
using SystemUtilities.Tools;
using SystemUtilities.ViewModels.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace SystemUtilities.ViewModels
{
    /// <summary>
    /// Owns the CleanupSources list that every command and helper below reads or changes; each
    /// command is given this instance when it is built.
    /// </summary>
    public class FileCleanupViewModel : BaseViewModel
    {

        #region * attributes

        /// <summary>
        /// Backing field for FilterString; FilterUtilities reads it each time the view checks an
        /// item.
        /// </summary>
        private string filterString;
        /// <summary>
        /// Sum of ByteSize over the selected sources, written through TotalSizeToDelete so that
        /// both size properties raise change notifications.
        /// </summary>
        private long totalSizeToDelete;
        #endregion

        #region * methods


        /// <summary>
        /// Win32 SendMessage, used by CloseBrowser to send WM_CLOSE to a browser's main window; the
        /// call returns once the target window has handled the message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);


        #endregion


        #region * properties

        /// <summary>
        /// Sources are appended in creation order, so the order of GetAffectedOpenedBrowsers'
        /// result follows it.
        /// </summary>
        public ObservableCollection<CleanupSource> CleanupSources { get; set; }
        public DeleteCleanupSourcesCommand DeleteCleanupSourcesCommand { get; set; }
        public CalculateCleanupSourcesCommand CalculateCleanupSourcesCommand { get; set; }
        public ToggleCleanupSourceCommand ToggleCleanupSourceCommand { get; set; }

        public string FilterString
        {
            get { return filterString; }
            // Each assignment installs the view filter again, which makes the view check every
            // item against the new text.
            set
            {
                filterString = value;
                OnPropertyChanged(nameof(FilterString));
                FilterCleanupSources();
            }
        }

        public long TotalSizeToDelete
        {
            get
            {
                return totalSizeToDelete;
            }

            // Both property names are raised because the string form is derived from the same
            // field.
            set
            {
                this.totalSizeToDelete = value;
                OnPropertyChanged(nameof(TotalSizeToDelete));
                OnPropertyChanged(nameof(TotalSizeToDeleteString));
            }
        }


        /// <summary>
        /// Worked out from the field on every read; the UI refreshes it only because the
        /// TotalSizeToDelete setter raises this name too.
        /// </summary>
        public string TotalSizeToDeleteString => ConvertBytesToString(totalSizeToDelete);

        #endregion

        public FileCleanupViewModel()
        {
            SetViewModelProperties(Constants.CLEANUP_VIEW, Constants.CLEANUP, Constants.CLEANUP, Constants.CLEANUP);

            // CleanupSources is still null at this point, so FilterCleanupSources installs
            // nothing; the filter is first attached on the next FilterString assignment.
            FilterString = string.Empty;
            TotalSizeToDelete = 0;

            CleanupSources = new ObservableCollection<CleanupSource>();

            DeleteCleanupSourcesCommand = new DeleteCleanupSourcesCommand(this);
            CalculateCleanupSourcesCommand = new CalculateCleanupSourcesCommand(this);
            ToggleCleanupSourceCommand = new ToggleCleanupSourceCommand(this);

            // Sources must exist before sizing, because CalculateCleanupSources walks
            // CleanupSources and relies on the Available flag set while each source is created.
            CreateCleanupSources();
            CalculateCleanupSources();
        }

        /// <summary>
        /// Each call appends a new set of sources and does not clear the ones already in the list.
        /// </summary>
        public void CreateCleanupSources()
        {
            CreateWindowsFilesCleanupSources();
            CreateBrowserCleanupSources();
        }

        private void CreateWindowsFilesCleanupSources()
        {
            // Holds the path of SpecialFolder.Windows; four of the sources below are combined
            // under it.
            string systemDrive = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            CreateWindowsFilesCleanupSource(Constants.LOCAL_STORAGE_TEMPORARY_FILES, Path.GetTempPath());
            CreateWindowsFilesCleanupSource(Constants.RECYCLE_BIN, Path.Combine(systemDrive, Constants.RECYCLED));
            CreateWindowsFilesCleanupSource(Constants.TEMPORARY_FILES, Path.Combine(systemDrive, Constants.TEMP));
            CreateWindowsFilesCleanupSource(Constants.SYSTEM_TEMPORARY_FILES, Path.Combine(systemDrive, Constants.SYSTEM_TEMP));
            CreateWindowsFilesCleanupSource(Constants.PREFETCH_FILES, Path.Combine(systemDrive, Constants.PREFETCH));
            CreateWindowsFilesCleanupSource(Constants.LOG_FILES, Path.Combine(localAppData, Constants.LOGS));
            // This path is taken from the constant as it stands and is not combined with any
            // special folder.
            CreateWindowsFilesCleanupSource(Constants.APPDATA_TEMPORARY_FILES, Constants.APPDATA_TEMP_TEMP);
        }

        /// <summary>
        /// Available comes from a single existence check made here and is not set again anywhere in
        /// this class, so a folder created after start-up is not measured or deleted unless the
        /// sources are built again.
        /// </summary>
        private void CreateWindowsFilesCleanupSource(string name, string path)
        {
            CleanupSource cleanupSource = new CleanupSource();
            cleanupSource.Name = name;
            cleanupSource.Type = CleanupSourceType.WindowsFolder;
            cleanupSource.Browser = BrowserType.None;
            cleanupSource.Paths = new List<string> { path };
            cleanupSource.Available = PathExists(path);
            // Every Windows-folder source gets the shell thumbnail of the same
            // Constants.FOLDER_LOCATION, not an icon for its own path.
            cleanupSource.Icon = Microsoft.WindowsAPICodePack.Shell.ShellObject.FromParsingName(Constants.FOLDER_LOCATION).Thumbnail.BitmapSource;

            CleanupSources.Add(cleanupSource);
        }

        /// <summary>
        /// Each browser method wraps its work in a try with an empty catch, so a failure in one
        /// browser does not stop the next browser from being added.
        /// </summary>
        private void CreateBrowserCleanupSources()
        {
            AddFirefoxCleanupSources();
            AddChromeCleanupSources();
            AddEdgeCleanupSources();
        }

        private void AddFirefoxCleanupSources()
        {
            try
            {
                string iconPath = Constants.FIREFOX_ICON_PATH;

                string generalCachePath = string.Empty;
                string offlineCachePath = string.Empty;
                string thumbnailsCachePath = string.Empty;
                string startupCachePath = string.Empty;

                // GetDirectories throws if this profiles folder does not exist, and the empty
                // catch then ends the method before any Firefox source is created.
                string[] profilesDirectories = Directory.GetDirectories(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.FIREFOX_PROFILES));

                // When several profiles match, each later match overwrites the one before, so only
                // the last matching profile in GetDirectories order is used; if none match, the
                // three paths keep their initial value.
                for (int i = 0; i < profilesDirectories.Length; i++)
                {
                    var generalCachePath1 = Path.Combine(profilesDirectories[i], Constants.FIREFOX_CACHE_PATH);
                    var offlineCachePath1 = Path.Combine(profilesDirectories[i], Constants.FIREFOX_OFFLINE_CACHE_PATH);
                    var thumbnailsCachePath1 = Path.Combine(profilesDirectories[i], Constants.FIREFOX_THUMBNAILS_PATH);

                    // A profile counts if any one of its three locations exists; the general cache
                    // and the thumbnails are tested as files and the offline cache as a directory,
                    // and all three paths are then taken together from that profile.
                    if (File.Exists(generalCachePath1) || Directory.Exists(offlineCachePath1) || File.Exists(thumbnailsCachePath1))
                    {
                        generalCachePath = generalCachePath1;
                        offlineCachePath = offlineCachePath1;
                        thumbnailsCachePath = thumbnailsCachePath1;
                    }
                }

                // The startup cache is picked from the local profiles folder on its own, apart
                // from the roaming profile chosen above, and again the last match wins; if this
                // folder is missing the call throws, and none of the three sources below is added.
                string[] localProfilesDirectories = Directory.GetDirectories(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Constants.FIREFOX_PROFILES));
                foreach (string localProfileDirectory in localProfilesDirectories)
                {
                    var startupCachePath1 = Path.Combine(localProfileDirectory, Constants.FIREFOX_STARTUP_CACHE_PATH);

                    if (Directory.Exists(startupCachePath1))
                        startupCachePath = startupCachePath1;
                }

                // Both cache paths go into one source, which is Available if either of them
                // exists.
                CreateBrowserCleanupSource(Constants.CACHED_FILES, new List<string> { generalCachePath, offlineCachePath }, iconPath, BrowserType.Firefox);
                CreateBrowserCleanupSource(Constants.THUMBNAILS, new List<string> { thumbnailsCachePath }, iconPath, BrowserType.Firefox);
                CreateBrowserCleanupSource(Constants.STARTUP_CACHE, new List<string> { startupCachePath }, iconPath, BrowserType.Firefox);
            }
            catch { }
        }

        private void AddChromeCleanupSources()
        {
            try
            {
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Registry.GetValue returns null when the key does not exist; iconPath then stays
                // null and TryToGetIcon returns null.
                string iconPath = Microsoft.Win32.Registry.GetValue(Constants.CHROME_REGISTRY_PATH, null, null) as string;
                if (iconPath != null)
                {
                    // Example: a value of the form "X:\dir\app.exe",0 splits on the quote into an
                    // empty string, the path and ",0", so index 1 is the path without quotes; a
                    // value with no quotes is kept whole.
                    string[] tokens = iconPath.Split('"');
                    if (tokens.Length >= 2)
                    {
                        iconPath = tokens[1];     // The actual path is the second in the array
                    }
                }
                string chromeHistoryPath = Path.Combine(localAppData, Constants.CHROME_HISTORY_PATH);
                // This falls back to the second history path whenever the first is not an existing
                // file. The fallback is used even if it does not exist either.
                if (!File.Exists(chromeHistoryPath))
                {
                    chromeHistoryPath = Path.Combine(localAppData, Constants.CHROME_HISTORY_PATH_2);
                }
                string chromeDataPath = Path.Combine(localAppData, Constants.USER_DATA_PATH);
                string chromeNetworkPath = Path.Combine(localAppData, Constants.NETWORK_PATH);
                // Chrome and Edge build their second and third History paths from the same
                // USER_DATA_PATH and NETWORK_PATH constants under the same local folder, so both
                // History sources list those two locations.
                CreateBrowserCleanupSource(Constants.HISTORY, new List<string> { chromeHistoryPath, chromeDataPath, chromeNetworkPath }, iconPath, BrowserType.Chrome);

                string chromeCachePath = Path.Combine(localAppData, Constants.CHROME_CACHE_PATH);
                string chromeCodeCachePath = Path.Combine(localAppData, Constants.CHROME_CODE_CACHE_PATH);
                string chromeDawnPath = Path.Combine(localAppData, Constants.CHROME_DAWN_PATH);
                string chromeShaderCachePath = Path.Combine(localAppData, Constants.CHROME_SHADER_CACHE_PATH);
                // An exception later in this block is swallowed, and sources added before it stay
                // in the list.
                CreateBrowserCleanupSource(Constants.CACHED_FILES, new List<string> { chromeCachePath, chromeCodeCachePath, chromeDawnPath, chromeShaderCachePath }, iconPath, BrowserType.Chrome);

                string chromeWebsitesCachePath = Path.Combine(localAppData, Constants.CHROME_WEBSITES_CACHE_PATH);
                string chromeSitesCachePath = Path.Combine(localAppData, Constants.CHROME_SITES_CACHE_PATH);
                CreateBrowserCleanupSource(Constants.WEBSITES_CACHE, new List<string> { chromeWebsitesCachePath, chromeSitesCachePath }, iconPath, BrowserType.Chrome);
            }
            catch { }
        }

        private void AddEdgeCleanupSources()
        {
            try
            {
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // This executable path is used only for the icon; if no such file exists,
                // TryToGetIcon tries removing an icon-index suffix and otherwise returns null.
                string iconPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Constants.EDGE_EXE_PATH);
                string edgeHistoryPath = Path.Combine(localAppData, Constants.EDGE_HISTORY_PATH);
                string edgeDataPath = Path.Combine(localAppData, Constants.USER_DATA_PATH);
                string edgeNetworkPath = Path.Combine(localAppData, Constants.NETWORK_PATH);
                CreateBrowserCleanupSource(Constants.HISTORY, new List<string> { edgeHistoryPath, edgeDataPath, edgeNetworkPath }, iconPath, BrowserType.Edge);

                string edgeCachePath = Path.Combine(localAppData, Constants.EDGE_CACHE_PATH);
                string edgeCodeCachePath = Path.Combine(localAppData, Constants.EDGE_CODE_CACHE_PATH);
                string edgeGpuCachePath = Path.Combine(localAppData, Constants.EDGE_GPU_CACHE_PATH);
                CreateBrowserCleanupSource(Constants.CACHED_FILES, new List<string> { edgeCachePath, edgeCodeCachePath, edgeGpuCachePath }, iconPath, BrowserType.Edge);

                string edgeWebsitesCachePath = Path.Combine(localAppData, Constants.EDGE_WEBSITES_CACHE_PATH);
                string edgeSitesCachePath = Path.Combine(localAppData, Constants.EDGE_SITES_CACHE_PATH);
                CreateBrowserCleanupSource(Constants.WEBSITES_CACHE, new List<string> { edgeWebsitesCachePath, edgeSitesCachePath }, iconPath, BrowserType.Edge);
            }
            catch { }
        }

        private void CreateBrowserCleanupSource(string name, List<string> paths, string iconPath, BrowserType browser)
        {
            CleanupSource cleanupSource = new CleanupSource();
            cleanupSource.Name = name;
            cleanupSource.Type = CleanupSourceType.BrowserFile;
            cleanupSource.Browser = browser;
            cleanupSource.Paths = paths;
            // A browser source may hold several paths and counts as Available as soon as any one
            // of them exists.
            cleanupSource.Available = AnyPathExists(paths);
            cleanupSource.Icon = TryToGetIcon(iconPath);

            CleanupSources.Add(cleanupSource);
        }

        /// <summary>
        /// Sizes each source from its paths: a directory adds its recursive size, a file adds its
        /// length, and a path that is neither adds nothing. Example: a 300-byte file plus a folder
        /// holding 200 bytes gives ByteSize 500 and SomethingToClean true.
        /// </summary>
        public void CalculateCleanupSources()
        {
            for (int i = 0; i < CleanupSources.Count; i++)
            {
                CleanupSource cleanupSource = CleanupSources[i];

                if (cleanupSource.Available)
                {
                    // ByteSize is reset only for available sources, so an unavailable source keeps
                    // whatever ByteSize it had, while SomethingToClean is set to false for it.
                    cleanupSource.ByteSize = 0;

                    for (int j = 0; j < cleanupSource.Paths.Count; j++)
                    {
                        string path = cleanupSource.Paths[j];

                        if (Directory.Exists(path))             // If path is a directory
                        {
                            cleanupSource.ByteSize += GetDirectorySize(path);
                        }
                        else if (File.Exists(path))             // If path is a file
                        {
                            cleanupSource.ByteSize += GetFileSize(path);
                        }
                    }

                    cleanupSource.SomethingToClean = cleanupSource.ByteSize > 0;
                }
                else
                {
                    cleanupSource.SomethingToClean = false;
                }
            }
        }

        private long GetDirectorySize(string directoryPath)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);

            return DirectorySize(directoryInfo);
        }

        /// <summary>
        /// Recursive sum of file lengths. An exception at any level, for example access denied on
        /// GetFiles, is caught in that call, which returns what it had summed so far; the caller
        /// goes on with its other subfolders, so the result can be lower than the real size.
        /// </summary>
        private long DirectorySize(DirectoryInfo mainDirectory)
        {
            long directorySize = 0;

            try
            {
                // Add file sizes of the files in the main directory directly
                foreach (FileInfo file in mainDirectory.GetFiles())
                {
                    directorySize += file.Length;
                }

                // Add file sizes of directories of the main directory in a recursive way
                foreach (DirectoryInfo subdirectory in mainDirectory.GetDirectories())
                {
                    directorySize += DirectorySize(subdirectory);
                }
            }
            catch (Exception) { }

            return directorySize;
        }

        /// <summary>
        /// Returns 0 instead of throwing, for example when the file disappears between the
        /// existence check and this read.
        /// </summary>
        private long GetFileSize(string filePath)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);

                return fileInfo.Length;
            }
            catch (Exception)
            {
                return 0;
            }
        }


        /// <summary>
        /// Update what the user has select to delete
        /// </summary>
        public void ToggleCleanupSource(CleanupSource cleanupSource)
        {
            // The argument is not read; the total is rebuilt from every source's Selected flag, so
            // that flag must already hold its new value when this runs.
            UpdateTotalSizeToDelete();
        }

        /// <summary>
        /// I have to take care of the browsers involved in this cleaning to avoid cache recreations.
        /// </summary>
        public void DeleteSelectedCleanupSources()
        {
            // The dialog appears only when the browser of a selected browser source has an open
            // window; otherwise deletion starts at once, including when only Windows-folder
            // sources are selected.
            if (AnyBrowserCleanupSourceSelected() && AnyAffectedBrowserOpen())
            {
                List<BrowserType> affectedBrowsers = GetAffectedOpenedBrowsers();
                string dialogMessage = Language.Instance[Constants.BROWSERS_OPEN_CONFIRMATION];
                string browsersList = string.Join(Constants.STRING_SEPARATOR, affectedBrowsers.Select(x => x.ToString()).ToArray());

                // On cancel nothing is deleted, and the selections and the total stay as they are.
                if (DialogService.ShowAcceptCancelDialog(string.Format(dialogMessage, browsersList)) == UserInput.Accept)
                {
                    // CloseBrowser returns once each window has handled WM_CLOSE, not once the
                    // process has exited, so the pause that follows blocks the calling thread
                    // while the browsers shut down.
                    CloseBrowsers(affectedBrowsers);

                    // Delay to ensure the browsers have time to properly close and free resources
                    Thread.Sleep(1000);
                    DeleteCleanupSources();
                }
            }
            else
            {
                DeleteCleanupSources();
            }
        }

        /// <summary>
        /// Delete all the files and folders of the selected cleanup sources
        /// </summary>
        private void DeleteCleanupSources()
        {
            // Only sources that are both Available and Selected are touched, one path at a time,
            // so a failing path shows its message and the loop goes on with the next path and the
            // next source.
            for (int i = 0; i < CleanupSources.Count; i++)
            {
                CleanupSource cleanupSource = CleanupSources[i];

                if (cleanupSource.Available && cleanupSource.Selected)
                {
                    for (int j = 0; j < cleanupSource.Paths.Count; j++)
                    {
                        try
                        {
                            // This check runs once per path, so a source with three paths can kill
                            // processes and wait three seconds up to three times.
                            if (cleanupSource.Browser != BrowserType.None && AnyProcessFromBrowserRemaining(cleanupSource.Browser))
                            {
                                KillRemainingBrowserProcesses(cleanupSource.Browser);
                                Thread.Sleep(3000);
                            }

                            DeleteCleanupSource(cleanupSource.Paths[j]);
                        }
                        catch (Exception ex)
                        {
                            // Only exceptions that escape DeleteCleanupSource arrive here, such as
                            // a failed delete of a path that is a single file; errors inside
                            // directories are swallowed further down.
                            DialogService.ShowFeedbackDialog(ex.Message);
                        }
                    }
                }
            }

            // Order matters: deselecting first makes UpdateTotalSizeToDelete publish 0, and
            // measuring again afterwards shows what is still on disk for the next selection.
            DeSelectAllCleanupSources();
            UpdateTotalSizeToDelete();
            CalculateCleanupSources();
        }

        /// <summary>
        /// Delete a specific file or directory
        /// </summary>
        private void DeleteCleanupSource(string path)
        {
            // A directory path is emptied but the directory itself is kept; a file path is
            // removed, and any failure goes up to the caller's dialog.
            if (Directory.Exists(path))        // If path is a directory
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                // Files go first and then subfolders, because DeleteDirectoriesFromDirectory
                // removes a subfolder only after emptying it.
                DeleteFilesFromDirectory(directoryInfo);
                DeleteDirectoriesFromDirectory(directoryInfo);
            }
            else if (File.Exists(path))               // If path is a file
            {
                FileInfo fileInfo = new FileInfo(path);
                fileInfo.Delete();
            }
        }

        /// <summary>
        /// Delete all files of a directory
        /// </summary>
        private void DeleteFilesFromDirectory(DirectoryInfo mainDirectory)
        {
            // The outer catch covers GetFiles itself failing, in which case no file in this folder
            // is removed.
            try
            {
                // Delete files of the main directory directly
                foreach (FileInfo file in mainDirectory.GetFiles())
                {
                    // A file that cannot be deleted, for example one that is locked, is skipped,
                    // and the loop goes on with the next file.
                    try { file.Delete(); }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Recursive method to delete all files of a directory and it directories
        /// </summary>
        private void DeleteDirectoriesFromDirectory(DirectoryInfo mainDirectory)
        {
            // If GetDirectories fails, the outer catch leaves every subfolder at this level in
            // place.
            try
            {
                // Delete directories of the main directory in a recursive way
                foreach (DirectoryInfo subdirectory in mainDirectory.GetDirectories())
                {
                    // Files and nested folders are emptied before subdirectory.Delete() runs,
                    // because this overload removes only empty directories. A folder that still
                    // holds something is kept, and the loop goes on with its siblings.
                    DeleteFilesFromDirectory(subdirectory);
                    DeleteDirectoriesFromDirectory(subdirectory);
                    try { subdirectory.Delete(); }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
        }

        #region "Auxiliar methods"

        private bool AnyPathExists(List<string> paths)
        {
            // Stops at the first path that exists; an empty list gives false.
            for (int i = 0; i < paths.Count; i++)
            {
                if (PathExists(paths[i]))
                {
                    return true;
                }
            }

            return false;
        }

        private bool PathExists(string path)
        {
            // True for an existing file or directory; File.Exists and Directory.Exists return
            // false instead of throwing on errors such as missing permissions, so such a path
            // counts as absent.
            if (File.Exists(path))
            {
                return true;
            }
            else if (Directory.Exists(path))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if any cleanup source has been selected
        /// </summary>
        public bool AnyCleanupSourceSelected()
        {
            // Available is not checked, so a source that is selected but unavailable still counts.
            for (int i = 0; i < CleanupSources.Count; i++)
            {
                if (CleanupSources[i].Selected)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if any browser cleanup source has been selected
        /// </summary>
        public bool AnyBrowserCleanupSourceSelected()
        {
            // Same test restricted to BrowserFile sources; DeleteSelectedCleanupSources calls it
            // before AnyAffectedBrowserOpen scans the process list.
            for (int i = 0; i < CleanupSources.Count; i++)
            {
                if (CleanupSources[i].Selected && CleanupSources[i].Type == CleanupSourceType.BrowserFile)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if any browser with some cleanup source selected is currently open
        /// </summary>
        public bool AnyAffectedBrowserOpen()
        {
            // IsBrowserOpen lists all processes again for each matching source; the loop returns
            // at the first selected browser source whose browser has a window.
            for (int i = 0; i < CleanupSources.Count; i++)
            {
                CleanupSource cleanupSource = CleanupSources[i];
                if (cleanupSource.Selected && cleanupSource.Type == CleanupSourceType.BrowserFile && IsBrowserOpen(cleanupSource.Browser))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get a list with all the opened browsers that will be affected in the files cleanup
        /// </summary>
        /// <returns>List with the affected opened browsers</returns>
        public List<BrowserType> GetAffectedOpenedBrowsers()
        {
            // Each browser is added once, in the order its first matching source appears in
            // CleanupSources. Example: Chrome History and Chrome Cached files both selected with
            // Chrome open give a single entry, Chrome.
            List<BrowserType> availableBrowsers = new List<BrowserType>();

            for (int i = 0; i < CleanupSources.Count; i++)
            {
                CleanupSource cleanupSource = CleanupSources[i];
                if (cleanupSource.Selected && cleanupSource.Type == CleanupSourceType.BrowserFile && IsBrowserOpen(cleanupSource.Browser) && !availableBrowsers.Contains(cleanupSource.Browser))
                {
                    availableBrowsers.Add(cleanupSource.Browser);
                }
            }

            return availableBrowsers;
        }


        /// <summary>
        /// Deselect all cleanup sources
        /// </summary>
        public void DeSelectAllCleanupSources()
        {
            // Only Selected changes here; the total is not updated, so callers follow with
            // UpdateTotalSizeToDelete, as DeleteCleanupSources does.
            for (int i = 0; i < CleanupSources.Count; i++)
            {
                CleanupSources[i].Selected = false;
            }
        }

        /// <summary>
        /// Update the amount of space that will be freed if the user presses the cleanup button
        /// </summary>
        public void UpdateTotalSizeToDelete()
        {
            // Adds ByteSize of selected sources whether or not they are Available. Example:
            // selected sources of 1,000 and 2,500 bytes give 3,500.
            long totalSize = 0;

            for (int i = 0; i < CleanupSources.Count; i++)
            {
                if (CleanupSources[i].Selected)
                {
                    totalSize += CleanupSources[i].ByteSize;
                }
            }

            TotalSizeToDelete = totalSize;
        }

        /// <summary>
        /// Check whether a given browser is currently open
        /// </summary>
        /// <param name="browser">Desired browser</param>
        /// <returns>This browser is currently open</returns>
        public bool IsBrowserOpen(BrowserType browser)
        {
            if (browser != BrowserType.None)
            {
                // The enum name is lowercased and matched as an ordinal, case-sensitive substring
                // of each process name, so BrowserType.Chrome becomes chrome and matches any
                // process whose name contains it; a match counts only if the process has a main
                // window.
                string lowercaseBrowserName = browser.ToString().ToLower();
                Process[] processes = Process.GetProcesses();

                foreach (Process process in processes)
                {
                    if (process.ProcessName.Contains(lowercaseBrowserName) && process.MainWindowHandle != IntPtr.Zero)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void CloseBrowsers(List<BrowserType> browsers)
        {
            // Browsers are closed one after another, with no wait between them.
            for (int i = 0; i < browsers.Count; i++)
            {
                CloseBrowser(browsers[i]);
            }
        }

        /// <summary>
        /// Close a browser by its main process. All the other related processes will be also closed my the computer automatically.
        /// </summary>
        /// <param name="browser">Desired browser</param>
        public void CloseBrowser(BrowserType browser)
        {
            if (browser != BrowserType.None)
            {
                string lowercaseBrowserName = browser.ToString().ToLower();
                Process[] processes = Process.GetProcesses();

                foreach (Process process in processes)
                {
                    // For example, if I want to check if Chrome is running, the main Process is the only Process that contains a MainWindow
                    if (process.ProcessName.Contains(lowercaseBrowserName) && process.MainWindowHandle != IntPtr.Zero)
                    {
                        // WM_CLOSE asks the window to close rather than ending the process, so the
                        // browser may keep running or show a prompt afterwards.
                        UInt32 WM_CLOSE = 0x10;
                        SendMessage(process.MainWindowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    }
                }
            }
        }

        /// <summary>
        /// Check if there is any process running from the browser specified. This is useful for closing the Firefox media edge and Chrome each driver processes
        /// </summary>
        /// <param name="browser">Browser selected</param>
        /// <returns>True if there is any other proccess from the browser running</returns>
        public bool AnyProcessFromBrowserRemaining(BrowserType browser)
        {
            if (browser != BrowserType.None)
            {
                // Uses the same lowercase substring match as IsBrowserOpen.
                string lowercaseBrowserName = browser.ToString().ToLower();
                Process[] processes = Process.GetProcesses();

                foreach (Process process in processes)
                {
                    // Unlike IsBrowserOpen, this test does not require a window, so background
                    // processes count as well. Names containing Constants.EXCLUDED_PROCESS_NAME
                    // are excluded.
                    if (process.ProcessName.Contains(lowercaseBrowserName) && !process.ProcessName.Contains(Constants.EXCLUDED_PROCESS_NAME))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void KillRemainingBrowserProcesses(BrowserType browser)
        {
            if (browser != BrowserType.None)
            {
                string lowercaseBrowserName = browser.ToString().ToLower();
                // The process list is taken once, so processes that start after this call are not
                // killed.
                Process[] processes = Process.GetProcesses();

                foreach (Process process in processes)
                {
                    if (process.ProcessName.Contains(lowercaseBrowserName) && !process.ProcessName.Contains(Constants.EXCLUDED_PROCESS_NAME))
                    {
                        // This ends matching processes without letting them save state. It is
                        // reached only after the user has agreed to close the browsers, or when no
                        // browser window was open. A child process that has already exited, or is
                        // exiting, because its parent was killed is passed over.
                        try { process.Kill(); }
                        catch (InvalidOperationException) { }
                        catch (Win32Exception) { }
                    }
                }
            }
        }

        /// <summary>
        /// Selects every BrowserFile source, unavailable ones included, and refreshes the total
        /// straight away.
        /// </summary>
        public void SelectBrowserCleanupSources()
        {
            for (int i = 0; i < CleanupSources.Count; i++)
            {
                CleanupSource cleanupSource = CleanupSources[i];
                if (cleanupSource.Type == CleanupSourceType.BrowserFile)
                {
                    cleanupSource.Selected = true;
                }
            }

            UpdateTotalSizeToDelete();
        }


        private void FilterCleanupSources()
        {
            // Does nothing while either value is null; assigning Filter on the default view shared
            // by controls bound to CleanupSources makes that view check every item again.
            if (CleanupSources != null && FilterString != null)
            {
                CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(CleanupSources);
                view.Filter = FilterUtilities;
            }
        }

        private BitmapSource TryToGetIcon(string iconLocation)
        {
            // Returns null for a blank location, or when no file exists even after the suffix is
            // removed.
            if (!string.IsNullOrWhiteSpace(iconLocation))
            {
                if (!File.Exists(iconLocation))
                {
                    // When the location is not a file, the last Constants.COMMA at or before the
                    // second-to-last character is looked for, and everything from it onward is
                    // dropped, which turns a path followed by an icon-index suffix into a plain
                    // path; a separator in the final character is not considered.
                    var index = iconLocation.LastIndexOf(Constants.COMMA, iconLocation.Length - 2, StringComparison.Ordinal);
                    if (index >= 0)
                    {
                        iconLocation = iconLocation.Substring(0, index);
                    }
                }

                if (File.Exists(iconLocation))
                {
                    // The Icon is disposed when this block ends, after the BitmapSource has been
                    // built from its handle.
                    using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(iconLocation))
                    {
                        if (icon != null)
                        {
                            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        }
                    }
                }
            }

            return null;
        }

        private bool FilterUtilities(object item)
        {
            // Case-insensitive substring match of Name against FilterString; the cast expects
            // every item in the view to be a CleanupSource.
            CleanupSource cleanupSource = item as CleanupSource;
            return cleanupSource.Name.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #endregion
    }
}
