/*
 * Scans a directory tree on background threads and builds a tree of SElement nodes with byte sizes
 * and file and folder counts, which the bound view shows through the public properties and
 * commands. Scan, ScanUserFolder and ScanSpecificFolder go through ScanSelectedFolder. That path
 * sizes each item before adding it to its parent and adds whole subtree totals upward, so parents
 * only show finished totals. AltScan goes through Scanner instead, which adds each item to the
 * tree first and reads file sizes afterwards. Changes to bound properties are sent to the UI
 * thread with Dispatcher.Invoke. CurrentDrive, set when a scan starts, feeds the FreeSpace and
 * UnScannedSpace entries that can be toggled into the root's children.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using SystemUtilities.Enums;
using SystemUtilities.Models;
using SystemUtilities.Services;
using SystemUtilities.Tools;
using SystemUtilities.ViewModels.Commands;

namespace SystemUtilities.ViewModels
{
    public class ScannerViewModel : BaseViewModel
    {
        /// <summary>
        /// Status text for the view: "Scanning.." while a scan runs, then the elapsed whole seconds
        /// from FormatTime.
        /// </summary>
        private string testString;
        private int folderCount;
        private int fileCount;
        private int desiredIndentation;
        /// <summary>
        /// Drive holding the scanned path, set before each scan starts; CalculateFreeSpace and
        /// CalculateUnScannedSpace read it.
        /// </summary>
        private DriveInfo CurrentDrive;
        private SElement scannerResult;
        private SElement freeSpace;
        private SElement unScannedSpace;
        private ScanCommand scanCommand;
        private ScanUserFolderCommand scanUserFolderCommand;
        private AltScanCommand altScanCommand;
        private ToggleFreeSpaceCommand toggleFreeSpaceCommand;
        private ToggleUnScannedSpaceCommand toggleUnScannedSpaceCommand;
        private OpenFolderInExplorerCommand openFolderInExplorerCommand;
        private ToggleOpenCloseFolderCommand toggleOpenCloseFolderCommand;
        private ScanFolderCommand scanFolderCommand;
        private StopScanCommand stopScanCommand;
        private LoadingInfo loadingInfo;
        /// <summary>
        /// Shared between StartScan, EndScan and UpdateSeconds; each ScanSelectedFolder scan
        /// replaces both the stopwatch and the timer.
        /// </summary>
        private Stopwatch ScanStopwatch;
        private Timer ScanTimer;
        /// <summary>
        /// Set to true by StartScan and to false by StopScan; only the ScanFolderContents path
        /// checks it, so AltScan scans ignore it.
        /// </summary>
        private bool ScannerCanContinue;

        public string TestString
        {
            get { return testString; }
            set { testString = value; OnPropertyChanged(nameof(TestString)); }
        }

        public int FolderCount
        {
            get { return folderCount; }
            set { folderCount = value; OnPropertyChanged(nameof(FolderCount)); }
        }

        public int FileCount
        {
            get { return fileCount; }
            set { fileCount = value; OnPropertyChanged(nameof(FileCount)); }
        }

        public int DesiredIndentation
        {
            get { return desiredIndentation; }
            set { desiredIndentation = value; OnPropertyChanged(nameof(DesiredIndentation)); }
        }

        public SElement ScannerResult
        {
            get { return scannerResult; }
            set { scannerResult = value; OnPropertyChanged(nameof(ScannerResult)); }
        }

        /// <summary>
        /// ToggleFreeSpace removes or re-adds this stored instance in the root's children, so it is
        /// replaced only when a new scan starts.
        /// </summary>
        private SElement FreeSpace { get => freeSpace; set => freeSpace = value; }
        private SElement UnScannedSpace { get => unScannedSpace; set => unScannedSpace = value; }

        public ScanCommand ScanCommand { get => scanCommand; set => scanCommand = value; }
        public ScanUserFolderCommand ScanUserFolderCommand { get => scanUserFolderCommand; set => scanUserFolderCommand = value; }
        public AltScanCommand AltScanCommand { get => altScanCommand; set => altScanCommand = value; }
        public ToggleFreeSpaceCommand ToggleFreeSpaceCommand { get => toggleFreeSpaceCommand; set => toggleFreeSpaceCommand = value; }
        public ToggleUnScannedSpaceCommand ToggleUnScannedSpaceCommand { get => toggleUnScannedSpaceCommand; set => toggleUnScannedSpaceCommand = value; }
        public OpenFolderInExplorerCommand OpenFolderInExplorerCommand { get => openFolderInExplorerCommand; set => openFolderInExplorerCommand = value; }
        public ToggleOpenCloseFolderCommand ToggleOpenCloseFolderCommand { get => toggleOpenCloseFolderCommand; set => toggleOpenCloseFolderCommand = value; }
        public ScanFolderCommand ScanFolderCommand { get => scanFolderCommand; set => scanFolderCommand = value; }
        public StopScanCommand StopScanCommand { get => stopScanCommand; set => stopScanCommand = value; }
        public LoadingInfo LoadingInfo { get => loadingInfo; set => loadingInfo = value; }

        public ScannerViewModel() : base()
        {
            SetViewModelProperties("Scanner",
                                   "Residentsleeper",
                                   "Scanner",
                                   "A directory scanner");
            TestString = "";
            FolderCount = 0;
            FileCount = 0;
            DesiredIndentation = 20;
            // Each command receives this view model and calls back into the matching public
            // method.
            ScanCommand = new ScanCommand(this);
            ScanUserFolderCommand = new ScanUserFolderCommand(this);
            AltScanCommand = new AltScanCommand(this);
            ToggleFreeSpaceCommand = new ToggleFreeSpaceCommand(this);
            ToggleUnScannedSpaceCommand = new ToggleUnScannedSpaceCommand(this);
            OpenFolderInExplorerCommand = new OpenFolderInExplorerCommand(this);
            ToggleOpenCloseFolderCommand = new ToggleOpenCloseFolderCommand(this);
            ScanFolderCommand = new ScanFolderCommand(this);
            StopScanCommand = new StopScanCommand(this); 
            LoadingInfo = new LoadingInfo();
        }

        public void Scan()
        {
            // Open Folder dialog
            string pathToScan = DialogService.OpenFolderExplorer("Select a Folder");

            // A cancelled dialog, a blank path or a folder that no longer exists leaves the
            // current result unchanged.
            if (!string.IsNullOrWhiteSpace(pathToScan) && Directory.Exists(pathToScan))
            {
                ScanSelectedFolder(pathToScan);
            }
        }

        public void ScanUserFolder()
        {
            // Get the user's directory path
            string usersDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            // Check if the directory exists
            if (!Directory.Exists(usersDirectory))
            {
                // Fallback to the current user's Desktop folder
                usersDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            // Start the scan
            ScanSelectedFolder(usersDirectory);
        }

        private void ScanSelectedFolder(string path)
        {
            // For a path such as C:\Users\Public, GetPathRoot gives C:\, so free space is read
            // from drive C on the calling thread before the worker starts.
            CurrentDrive = new DriveInfo(Path.GetPathRoot(path));
            CalculateFreeSpace();
            new System.Threading.Thread(() =>
            {
                // Update the initial UI status
                Application.Current.Dispatcher.Invoke(new Action(StartScan));
                // Set up the main folder
                SElement mainFolder = new SElement(SElementType.Folder, path);
                mainFolder.Opened = true;
                Application.Current.Dispatcher.Invoke(() => ScannerResult = mainFolder);
                // Counts the root itself, so FolderCount starts at 1 and later becomes
                // SubFolderCount + 1.
                Application.Current.Dispatcher.Invoke(() => FolderCount++);
                // Start scanning
                ScanFolderContents(mainFolder, true);
                // Indicate scan done
                Application.Current.Dispatcher.Invoke(new Action(EndScan));
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Recurses through GetAndAddFolder and GetScannedFolder, so each subfolder is fully
        /// scanned before its totals reach the parent. Files are sized in parallel. Subfolders of
        /// the top folder are walked one at a time so the live counts update after each subtree,
        /// and deeper subfolders run in parallel.
        /// </summary>
        private void ScanFolderContents(SElement folder, bool mainFolder = false)
        {
            if (ScannerCanContinue)
            {
                try
                {
                    // Iterate over all the files in the folder
                    Parallel.ForEach(Directory.EnumerateFiles(folder.Path).ToList(), file =>
                        {
                            GetAndAddFile(folder, file);
                        }
                    );
                    // Update the folder contents
                    if (mainFolder) { Application.Current.Dispatcher.Invoke(() => FileCount = folder.SubFileCount); }
                    // Iterate over all the folders in the folder
                    if (ScannerCanContinue)
                    {
                        List<string> directories = Directory.EnumerateDirectories(folder.Path).ToList();
                        // Iterate over the folders one by one to update the UI
                        if (mainFolder)
                        {
                            foreach (string directory in directories)
                            {
                                if (ScannerCanContinue)
                                {
                                    GetAndAddFolder(folder, directory, mainFolder);
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        FileCount = folder.SubFileCount;
                                        // Example: a root with two subfolders that each hold one
                                        // folder gives SubFolderCount = 2 × (1 + 1) = 4, so
                                        // FolderCount shows 5.
                                        FolderCount = folder.SubFolderCount + 1;
                                    });
                                }
                            }
                        }
                        else
                        {
                            // Iterate over all the folders
                            if (ScannerCanContinue)
                            {
                                Parallel.ForEach(directories, directory =>
                                {
                                    GetAndAddFolder(folder, directory, mainFolder);
                                }
                                );
                            }
                        }
                    }
                }
                catch (UnauthorizedAccessException) { folder.AuthError = true; }
                // A folder removed during the scan, or a path too long to read, is left out.
                catch (IOException) { }
            }
        }

        /// <summary>
        /// Returns null on any failure, such as a file deleted or locked between enumeration and
        /// the length read, and GetAndAddFile then skips that file.
        /// </summary>
        private SElement GetScannedFile(string filePath)
        {
            try
            {
                SElement newFile = new SElement(SElementType.File, filePath);
                newFile.ByteSize = new FileInfo(newFile.Path).Length;
                return newFile;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Never returns null; an unreadable folder comes back with AuthError set and its partial
        /// totals.
        /// </summary>
        private SElement GetScannedFolder(string folderPath)
        {
            SElement newFolder = new SElement(SElementType.Folder, folderPath);
            ScanFolderContents(newFolder);
            return newFolder;
        }

        private void GetAndAddFile(SElement folder, string file)
        {
            try
            {
                SElement newFile = GetScannedFile(file);
                if (newFile != null)
                {
                    // Parallel file workers add to the same folder, so running these three updates
                    // on the UI thread one at a time keeps the size and count increments from
                    // overlapping.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        folder.SubElements.Add(newFile);
                        folder.ByteSize += newFile.ByteSize;
                        folder.SubFileCount++;
                    });
                }
            }
            catch (IndexOutOfRangeException) { }
        }

        /// <summary>
        /// The child has already been scanned here, so its totals cover its whole subtree. Example:
        /// a child with ByteSize 300, SubFileCount 4 and SubFolderCount 2 adds 300 bytes, 4 files
        /// and 3 folders (itself plus 2) to the parent.
        /// </summary>
        private void GetAndAddFolder(SElement folder, string directory, bool mainFolder)
        {
            try
            {
                SElement newFolder = GetScannedFolder(directory);
                if (newFolder != null)
                {
                    // Top-level children are added on the UI thread so the view gets each finished
                    // subtree as it comes in.
                    if (mainFolder)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            folder.SubElements.Add(newFolder);
                            folder.ByteSize += newFolder.ByteSize;
                            folder.SubFileCount += newFolder.SubFileCount;
                            folder.SubFolderCount += (1 + newFolder.SubFolderCount);
                        });
                    }
                    else
                    {
                        // Sibling folders below the top level run in parallel, so the lock on the
                        // parent serializes their updates. The file updates for this parent all
                        // finish before its folder loop starts, because Parallel.ForEach returns
                        // only after every Invoke has completed.
                        lock (folder)
                        {
                            folder.SubElements.Add(newFolder);
                            folder.ByteSize += newFolder.ByteSize;
                            folder.SubFileCount += newFolder.SubFileCount;
                            folder.SubFolderCount += (1 + newFolder.SubFolderCount);
                        }
                    }
                }
            }
            catch (ArgumentException) { }
            catch (IndexOutOfRangeException) { }
        }

        /// <summary>
        /// Runs on the UI thread. A new one-second timer is made for each scan, and its Elapsed
        /// handler runs on a pool thread, which is why UpdateSeconds marshals back.
        /// </summary>
        private void StartScan()
        {
            FolderCount = 0;
            FileCount = 0;
            TestString = "Scanning..";
            ScanStopwatch = Stopwatch.StartNew();
            ScanTimer = new Timer(1000);
            ScanTimer.Elapsed += UpdateSeconds;
            ScanTimer.Start();
            ScannerCanContinue = true;
            LoadingInfo.Start();
        }

        private void EndScan()
        {
            // The elapsed time is read before the stopwatch stops.
            TestString = FormatTime(ScanStopwatch.Elapsed.TotalSeconds);
            ScanStopwatch.Stop();
            ScanTimer.Stop();
            LoadingInfo.Stop();
        }

        private void UpdateSeconds(object sender, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => { TestString = FormatTime(ScanStopwatch.Elapsed.TotalSeconds); });
        }

        private bool IsWindowsFolder(string path)
        {
            // String.Equals compares ordinally and case-sensitively, so the path must match the
            // system folder path character for character.
            return path.Equals(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
        }

        public void StopScan()
        {
            // Work already inside a Parallel.ForEach over files still finishes. Later folders, and
            // later top-level subfolders, are skipped, and the root keeps the partial totals.
            ScannerCanContinue = false;
        }

        public void CalculateFreeSpace()
        {
            SElement newFreeSpace = new SElement(SElementType.FreeSpace, "Free Space");
            // CurrentDrive must already be set; both scan paths set it just before calling this.
            newFreeSpace.ByteSize = CurrentDrive.AvailableFreeSpace;
            FreeSpace = newFreeSpace;
        }

        public void CalculateUnScannedSpace()
        {
            long sum = 0;
            // Only direct children of the root that are files or folders are summed, so FreeSpace
            // or an earlier UnScannedSpace entry in the list is not counted.
            for (int i = 0; i < ScannerResult.SubElements.Count; i++)
            {
                SElement subElement = ScannerResult.SubElements[i];
                if (subElement.Type == SElementType.File || subElement.Type == SElementType.Folder)
                {
                    sum += subElement.ByteSize;
                }
            }

            SElement newUnScannedSpace = new SElement(SElementType.UnScannedSpace, "UnScanned Space");
            // Example: a 500 GB drive with 200 GB free and 120 GB scanned gives 500 − (200 + 120)
            // = 180 GB.
            newUnScannedSpace.ByteSize = CurrentDrive.TotalSize - (CurrentDrive.AvailableFreeSpace + sum);
            UnScannedSpace = newUnScannedSpace;
        }

        public bool CanToggleFreeSpace()
        {
            // Both space entries describe the whole drive, so they are offered only when the
            // result reports IsRoot.
            return ScannerResult != null && ScannerResult.IsRoot;
        }

        public void ToggleFreeSpace()
        {
            // A failed removal means the entry was absent, so it is added instead;
            // ReCalculateFolderSize then updates the root size either way.
            bool removed = ScannerResult.SubElements.Remove(FreeSpace);
            if (!removed)
            {
                ScannerResult.SubElements.Add(FreeSpace);
            }

            ScannerResult.ReCalculateFolderSize();
        }

        public bool CanToggleUnScannedSpace()
        {
            return ScannerResult != null && ScannerResult.IsRoot;
        }

        public void ToggleUnScannedSpace()
        {
            bool removed = ScannerResult.SubElements.Remove(UnScannedSpace);
            if (!removed)
            {
                // Recomputed on each show so the value matches the root's current children and the
                // drive's current free space.
                CalculateUnScannedSpace();
                ScannerResult.SubElements.Add(UnScannedSpace);
            }

            ScannerResult.ReCalculateFolderSize();
        }

        public void OpenFolderInExplorer(SElement folder)
        {
            if (folder != null && folder.Type == SElementType.Folder && Directory.Exists(folder.Path))
            {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        Arguments = "\"" + folder.Path + "\"",
                        FileName = "explorer.exe",
                    };
                    Process.Start(startInfo);
                }
                catch (Exception) { }
            }
        }

        public void ToggleOpenCloseFolder(SElement sElement)
        {
            // sElement must not be null; entries that are not folders are left unchanged.
            if (sElement.Type == SElementType.Folder)
            {
                sElement.Opened = !sElement.Opened;
            }
        }

        public void ScanSpecificFolder(SElement sElement)
        {
            if (sElement != null && !string.IsNullOrWhiteSpace(sElement.Path) && Directory.Exists(sElement.Path))
            {
                // The localized confirmation text gets the element's name in its format slot.
                UserInput dialogResult = DialogService.ShowYesNoDialog(string.Format(Language.Instance["directoryscanner_rescan_confirmation"], sElement.Name));

                if (dialogResult == UserInput.Yes)
                {
                    // A rescan replaces ScannerResult with a new tree rooted at this folder.
                    ScanSelectedFolder(sElement.Path);
                }
            }
        }

        private string FormatTime(double timeInSeconds)
        {
            // Whole seconds are truncated: 0.4 gives "< 1" and 12.9 gives "12".
            if (timeInSeconds < 1) { return "< 1"; }
            else { return ((int)timeInSeconds).ToString(); }
        }

        public void AltScan()
        {
            string pathToScan = DialogService.OpenFolderExplorer("Select a Folder");

            // The folder's existence is checked later, in Scanner; a path that doesn't exist still
            // resets the counts and ends with a time but no new result.
            if (!string.IsNullOrWhiteSpace(pathToScan))
            {
                CurrentDrive = new DriveInfo(Path.GetPathRoot(pathToScan));
                CalculateFreeSpace();
                // Start the main scanner thread
                new System.Threading.Thread(() =>
                {
                    Application.Current.Dispatcher.Invoke(() => { FolderCount = 0; });
                    Application.Current.Dispatcher.Invoke(() => { FileCount = 0; });
                    Scanner(pathToScan);
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Uses its own local stopwatch, so TestString shows "Scanning.." until the end and then
        /// the total seconds. StopScan has no effect here.
        /// </summary>
        private void Scanner(string pathToScan)
        {
            // Set up the initial UI
            Application.Current.Dispatcher.Invoke(() => { TestString = "Scanning.."; });
            Stopwatch watch = Stopwatch.StartNew();
            Timer timer = new Timer(1000);
            Application.Current.Dispatcher.Invoke(() => LoadingInfo.Start());

            if (Directory.Exists(pathToScan))
            {
                // Setup the main element
                SElement newSElement = new SElement(SElementType.Folder, pathToScan);
                newSElement.Opened = true;
                Application.Current.Dispatcher.Invoke(() => ScannerResult = newSElement);
                Application.Current.Dispatcher.Invoke(() => FolderCount++);
                // Start scanning
                ScanFolder(newSElement, false);
            }

            watch.Stop();
            Application.Current.Dispatcher.Invoke(() => { TestString = FormatTime(watch.Elapsed.TotalSeconds); });
            Application.Current.Dispatcher.Invoke(() => LoadingInfo.Stop());
        }

        /// <summary>
        /// Files are handled first and then folders, with no stop check. Each child is added to the
        /// tree before its contents or size are known.
        /// </summary>
        private void ScanFolder(SElement parentFolder, bool parallelFolders = true)
        {
            try
            {
                // Iterate over all the files
                Parallel.ForEach(Directory.EnumerateFiles(parentFolder.Path).ToList(), file =>
                {
                    AddAndScanFile(parentFolder, file);
                });
                // Iterate over all the folders
                List<string> directories = Directory.EnumerateDirectories(parentFolder.Path).ToList();
                if (parallelFolders)
                {
                    Parallel.ForEach(directories, directory =>
                    {
                        AddAndScanFolder(parentFolder, directory);
                    });
                }
                else
                {
                    foreach (string directory in directories)
                    {
                        AddAndScanFolder(parentFolder, directory);
                    }
                }
            }
            catch (UnauthorizedAccessException) { parentFolder.AuthError = true; }
            catch (IOException) { }
        }

        private void AddAndScanFile(SElement parentFolder, string childFilePath)
        {
            try
            {
                SElement newFile = new SElement(SElementType.File, childFilePath);
                // The element is added and counted before its size is read, so the view shows it
                // at once. If the length read fails, the file stays in the tree without its size.
                Application.Current.Dispatcher.Invoke(() => parentFolder.AddSubElement(newFile));
                Application.Current.Dispatcher.Invoke(() => FileCount++);
                newFile.ByteSize = new FileInfo(newFile.Path).Length;
                newFile.ByteIncrement = new FileInfo(newFile.Path).Length;
            }
            catch (Exception) { }
        }

        private void AddAndScanFolder(SElement parentFolder, string childFolderPath)
        {
            // Add this new folder to the parent folder
            SElement newFolder = new SElement(SElementType.Folder, childFolderPath);
            // The folder is added and counted before its contents are scanned, so the view shows
            // it empty at first and fills it in as ScanFolder adds children.
            Application.Current.Dispatcher.Invoke(() => parentFolder.AddSubElement(newFolder));
            Application.Current.Dispatcher.Invoke(() => FolderCount++);
            // Scan this new folder
            ScanFolder(newFolder);
        }
    }
}
