/*
 * Lists the programs that the registry's Run keys start at sign-in and lets the user enable,
 * disable or delete them. Loading reads the current user's Run key and the local machine's Run key
 * in its 32-bit and 64-bit views, and pairs each value with its StartupApproved record to decide
 * Enabled. ToggleStartupProgram writes a new approval record without reloading, while
 * DeleteStartupProgram removes the Run value after a Yes and reloads the whole list. Each loaded
 * program keeps its hive, view and key, so later writes go back to the place it was read from.
 */
using Microsoft.Win32;
using SystemUtilities.Enums;
using SystemUtilities.Models;
using SystemUtilities.Resources;
using SystemUtilities.Services;
using SystemUtilities.ViewModels.Commands;
using System;
using System.Collections.ObjectModel;
using System.Security;

namespace SystemUtilities.ViewModels
{
    public class StartupViewModel : BaseViewModel
    {
        #region attributes

        #region private
        /// <summary>
        /// Relative to the hive's root; it is the only Run key read, and the Key that every loaded
        /// program keeps for deleting.
        /// </summary>
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Holds one binary approval record per Run value, with the same value name;
        /// OpenApprovedKey appends "32" for HKLM's 32-bit entries.
        /// </summary>
        private const string StartupApprovedKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";

        /// <summary>
        /// One collection that is cleared and refilled on each load, so bindings to it see every
        /// reload without being rebound.
        /// </summary>
        private ObservableCollection<StartupProgram> startupPrograms;
        private ToggleStartupProgramCommand toggleStartupProgramCommand;
        private DeleteStartupProgramCommand deleteStartupProgramCommand;
        #endregion

        #region public
        public ObservableCollection<StartupProgram> StartupPrograms
        {
            get => startupPrograms;
            set => startupPrograms = value;
        }

        public ToggleStartupProgramCommand ToggleStartupProgramCommand
        {
            get => toggleStartupProgramCommand;
            set => toggleStartupProgramCommand = value;
        }

        public DeleteStartupProgramCommand DeleteStartupProgramCommand
        {
            get => deleteStartupProgramCommand;
            set => deleteStartupProgramCommand = value;
        }
        #endregion

        #endregion

        #region constructor
        public StartupViewModel()
        {
            SetViewModelProperties(Strings.ViewModelNameStartup, "Startup.png", Strings.ViewModelNameStartup, Strings.ViewModelDescriptionStartup);

            StartupPrograms = new ObservableCollection<StartupProgram>();
            ToggleStartupProgramCommand = new ToggleStartupProgramCommand(this);
            DeleteStartupProgramCommand = new DeleteStartupProgramCommand(this);

            // Reads the registry during construction, so creating the page already fills its list
            // or shows a SecurityException dialog.
            LoadStartupPrograms();
        }
        #endregion

        #region methods

        #region public
        public void LoadStartupPrograms()
        {
            // Clearing first keeps a reload, such as the one after a delete, from listing entries
            // twice.
            StartupPrograms.Clear();

            try
            {
                LoadStartupPrograms(RegistryHive.CurrentUser, RegistryView.Default);
                // On 32-bit Windows both views give the same key, so it is read once.
                if (Environment.Is64BitOperatingSystem)
                {
                    LoadStartupPrograms(RegistryHive.LocalMachine, RegistryView.Registry32);
                }
                LoadStartupPrograms(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            catch (SecurityException e)
            {
                // The SecurityException ends the load, so entries added before it stay in the list
                // and later hives or views are skipped.
                DialogService.ShowFeedbackDialog(e.Message);
            }
        }

        /// <summary>
        /// Writes the program's Enabled into its approval record as Windows reads it at sign-in: 12
        /// bytes whose first one is 02 for enabled and 03 for disabled, followed by the time it was
        /// disabled.
        /// </summary>
        public void ToggleStartupProgram(StartupProgram startupProgram)
        {
            // Example: enabling writes 02 followed by eleven zero bytes; disabling writes 03,
            // three zero bytes, then the 8-byte file time of now in bytes 4 to 11.
            byte[] record = new byte[12];
            record[0] = (byte)(startupProgram.Enabled ? 0x02 : 0x03);
            // The record mirrors Enabled as it is at call time; this method never flips Enabled
            // itself.
            if (!startupProgram.Enabled)
            {
                BitConverter.GetBytes(DateTime.Now.ToFileTime()).CopyTo(record, 4);
            }

            try
            {
                // Opened writable, which creates the approval key if it is missing; the list is
                // not reloaded after the write.
                using (RegistryKey approvedKey = OpenApprovedKey(startupProgram.KeyContext, startupProgram.KeyView, true))
                {
                    approvedKey.SetValue(startupProgram.Name, record, RegistryValueKind.Binary);
                }
            }
            catch (Exception e)
            {
                DialogService.ShowFeedbackDialog(e.Message);
            }
        }

        public void DeleteStartupProgram(StartupProgram startupProgram)
        {
            // Only an explicit Yes deletes; No, or a dialog closed with its close button (which
            // counts as Cancel), leaves the entry.
            if (DialogService.ShowYesNoDialog(Strings.StartupDeleteConfirmation) == UserInput.Yes)
            {
                try
                {
                    // Reopens the hive, view and key that the entry was loaded from, so a 32-bit
                    // HKLM entry is removed from the 32-bit view.
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(startupProgram.KeyContext, startupProgram.KeyView))
                    using (RegistryKey runKey = baseKey.OpenSubKey(startupProgram.Key, true))
                    {
                        // false: a value that is already gone raises no error.
                        runKey.DeleteValue(startupProgram.Name, false);
                    }
                }
                catch (Exception e)
                {
                    DialogService.ShowFeedbackDialog(e.Message);
                }

                // Reloads even after a failed delete, so the list again shows what the registry
                // holds.
                LoadStartupPrograms();
            }
        }
        #endregion

        #region private
        /// <summary>
        /// Adds each value of this hive and view's Run key; a missing approval key leaves every
        /// entry enabled.
        /// </summary>
        private void LoadStartupPrograms(RegistryHive hive, RegistryView view)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (RegistryKey runKey = baseKey.OpenSubKey(RunKey))
            using (RegistryKey approvedKey = OpenApprovedKey(hive, view, false))
            {
                // The using statements skip disposing null keys, so an absent Run key just returns
                // with nothing added.
                if (runKey == null)
                {
                    return;
                }

                foreach (string name in runKey.GetValueNames())
                {
                    // A failure reading one entry or its icon drops only that entry.
                    try
                    {
                        // Example: "%ProgramFiles%\App\app.exe" /min has its variable expanded
                        // first, and SplitCommandLine then gives the expanded path to app.exe and
                        // the args /min.
                        string commandLine = Environment.ExpandEnvironmentVariables(runKey.GetValue(name, "").ToString()).Trim();
                        SplitCommandLine(commandLine, out string path, out string args);
                        // No record means Windows has never disabled it; an odd first byte means disabled.
                        byte[] record = approvedKey?.GetValue(name) as byte[];

                        // The Icon comes from InstalledViewModel.TryToGetIcon on the split path,
                        // and the Enabled example is 02, even, so enabled, against 03, odd, so
                        // disabled.
                        StartupPrograms.Add(new StartupProgram()
                        {
                            Name = name,
                            Path = path,
                            Args = args,
                            Key = RunKey,
                            KeyContext = hive,
                            KeyView = view,
                            Enabled = record == null || record.Length == 0 || (record[0] & 1) == 0,
                            Icon = InstalledViewModel.TryToGetIcon(path)
                        });
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Opens the key that holds the approval records of the Run entries in this hive and view.
        /// Windows keeps those of HKLM's 32-bit entries in StartupApproved\Run32 of the 64-bit view.
        /// </summary>
        private static RegistryKey OpenApprovedKey(RegistryHive hive, RegistryView view, bool writable)
        {
            // Example: HKLM with Registry32 uses StartupApproved\Run32 in the 64-bit view; HKCU,
            // or HKLM with Registry64, uses StartupApproved\Run in the given view.
            bool run32 = hive == RegistryHive.LocalMachine && view == RegistryView.Registry32;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, run32 ? RegistryView.Registry64 : view))
            {
                string name = run32 ? StartupApprovedKey + "32" : StartupApprovedKey;
                // Read-only returns null when the key is absent, while writable creates it. The
                // base key is disposed on return, but the returned subkey stays open for the
                // caller to dispose.
                return writable ? baseKey.CreateSubKey(name) : baseKey.OpenSubKey(name);
            }
        }

        /// <summary>
        /// Splits a Run value into the program's path and its arguments: a quoted path ends at its
        /// closing quote, an unquoted one after ".exe".
        /// </summary>
        private static void SplitCommandLine(string commandLine, out string path, out string args)
        {
            // Example: "\"C:\a.exe\" -s" has its closing quote at index 9, so pathEnd is 10; the
            // unquoted "C:\a.exe -s" finds ".exe" at 4, so pathEnd is 8. Both give path C:\a.exe
            // and args -s.
            int pathEnd = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) + 1 : commandLine.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) + 4;
            // Example: no ".exe" gives -1 + 4 = 3, and no closing quote gives -1 + 1 = 0, so the
            // whole line becomes the path and args stay empty.
            if (pathEnd <= 3 || pathEnd > commandLine.Length)
            {
                pathEnd = commandLine.Length;
            }

            // Trim('"') strips the quotes of a quoted path; Substring(pathEnd) is empty when
            // pathEnd equals the length.
            path = commandLine.Substring(0, pathEnd).Trim('"');
            args = commandLine.Substring(pathEnd).Trim();
        }
        #endregion

        #endregion
    }
}
