/*
 * Lists installed programs read from the registry's Uninstall keys, lets the user filter them by
 * name and launches a program's uninstaller. LoadInstalledPrograms fills the InstalledProgramms
 * collection, resolving an icon for each entry through GetIcon, which tries TryToGetIcon on
 * several candidate paths in turn. Sorting and filtering are applied to the collection's default
 * view rather than to the collection itself, and changing FilterString re-applies the filter.
 * Uninstall starts the uninstaller, waits for it for a limited time and then reloads the whole
 * list, so the list reflects what the registry holds after removal.
 */
using Microsoft.Win32;
using SystemUtilities.Enums;
using SystemUtilities.Models;
using SystemUtilities.Resources;
using SystemUtilities.Services;
using SystemUtilities.Tools;
using SystemUtilities.ViewModels.Commands;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace SystemUtilities.ViewModels
{
    public class InstalledViewModel : BaseViewModel
    {
        #region attributes

        #region private
        private string filterString;
        /// <summary>
        /// Holds the rows shown to the user; it is cleared and refilled in place on each load, so
        /// the view's sort and filter stay bound to the same instance.
        /// </summary>
        private ObservableCollection<InstalledProgramm> installedProgramms;
        private LoadInstalledCommand loadInstalledCommand;
        private UninstallCommand uninstallCommand;
        #endregion

        #region public
        public string FilterString 
        {
            get => filterString;
            set
            {
                filterString = value;
                OnPropertyChanged(nameof(FilterString));
                FilterInstalledProgramms();
            }
        }

        public ObservableCollection<InstalledProgramm> InstalledProgramms
        {
            get => installedProgramms;
            set => installedProgramms = value;
        }

        public LoadInstalledCommand LoadInstalledCommand
        {
            get => loadInstalledCommand;
            set => loadInstalledCommand = value;
        }

        public UninstallCommand UninstallCommand
        {
            get => uninstallCommand;
            set => uninstallCommand = value;
        }
        #endregion

        #endregion

        #region constructor
        public InstalledViewModel()
        {
            SetViewModelProperties(Strings.ViewModelNameInstalled, "Installed.png", "b5d674c3e71042a766bccab150bd136dO0ND0AA4B2411E3BCB38B6D6FF0C3197F8", "false");

            // FilterString is set before InstalledProgramms exists, so the setter's
            // FilterInstalledProgramms call does nothing here because of its null check.
            FilterString = "";
            InstalledProgramms = new ObservableCollection<InstalledProgramm>();
            LoadInstalledCommand = new LoadInstalledCommand(this);
            UninstallCommand = new UninstallCommand(this);

            // The registry scan runs synchronously inside the constructor, so creating this view
            // model already takes as long as a full load.
            LoadInstalledPrograms();
        }
        #endregion

        #region methods

        #region public
        /// <summary>
        /// Rebuilds the list from three sources: HKLM in its 32-bit view, HKLM in its 64-bit view
        /// and HKCU. Any of them may fail to open and comes back null.
        /// </summary>
        public void LoadInstalledPrograms()
        {
            // Clear list
            InstalledProgramms.Clear();

            string registryKeyToOpen = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey[] registryKeysToOpen = new RegistryKey[]{
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(registryKeyToOpen),
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(registryKeyToOpen),
                Registry.CurrentUser.OpenSubKey(registryKeyToOpen) };

            try
            {
                // 32x and 64x system applications
                for (int i = 0; i < registryKeysToOpen.Length; i++)
                {
                    RegistryKey registry = registryKeysToOpen[i];
                    // A missing root key is skipped, so a machine without one of the views still
                    // lists the others.
                    if (registry == null)
                    {
                        continue;
                    }

                    foreach (string programmKeyName in registry.GetSubKeyNames())
                    {
                        // A failure on one program's subkey is swallowed, so a single unreadable
                        // entry drops only that entry instead of ending the scan.
                        try
                        {
                            using (RegistryKey programmKey = registry.OpenSubKey(programmKeyName))
                            {
                                if (programmKey != null)
                                {
                                    string displayName = programmKey.GetValue("DisplayName", "").ToString();
                                    string uninstallString = programmKey.GetValue("UninstallString", "").ToString().Replace("\"", "");

                                    // Entries without a visible name or without an uninstall
                                    // command are not listed.
                                    if (!string.IsNullOrWhiteSpace(displayName) && !string.IsNullOrWhiteSpace(uninstallString))
                                    {
                                        // One exact display name is excluded from the list.
                                        if (!displayName.Equals("Microsoft Visual C++ 2008 Redistributable - x64 9.0.30729.6161"))
                                        {
                                            string registryKey = programmKey.ToString();
                                            string installLocation = programmKey.GetValue("InstallLocation", "").ToString();
                                            // A missing or non-numeric EstimatedSize leaves
                                            // estimatedSize at 0 instead of failing the entry.
                                            _ = double.TryParse(programmKey.GetValue("EstimatedSize", "").ToString(), out double estimatedSize);
                                            // Any uninstall command containing "msiexec", in any
                                            // letter case, is treated as a Windows Installer
                                            // uninstall; this decides both the icon lookup and the
                                            // /I to /X rewrite in Uninstall.
                                            bool uninstallerIsMsi = uninstallString.IndexOf("msiexec", StringComparison.OrdinalIgnoreCase) >= 0;
                                            string iconLocation = programmKey.GetValue("DisplayIcon", "").ToString().Replace("\"", "");

                                            BitmapSource icon = GetIcon(uninstallString, uninstallerIsMsi, iconLocation);

                                            InstalledProgramm foundProgramm = new InstalledProgramm()
                                            {
                                                Name = displayName,
                                                UninstallString = uninstallString,
                                                RegistryKey = registryKey,
                                                InstallLocation = installLocation,
                                                EstimatedSize = estimatedSize,
                                                UninstallerIsMsi = uninstallerIsMsi,
                                                Icon = icon
                                            };

                                            InstalledProgramms.Add(foundProgramm);
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                    registry.Close();
                }
            }
            catch (SecurityException e)
            {
                // Only a SecurityException is reported to the user; it stops the scan, but the
                // entries found before it are still sorted and shown.
                DialogService.ShowFeedbackDialog(e.Message);
            }
            // Sort and filter are applied to the default view after the list is refilled, so the
            // new items appear ordered by Name and narrowed by the current filter text.
            OrderInstalledProgramms();
            FilterInstalledProgramms();
        }

        // Uninstalling method
        public void Uninstall(InstalledProgramm programmToUninstall)
        {
            // The executable path is everything up to and including ".exe"; a match at index 0 or
            // no match at all leaves the method without starting anything.
            int pathWithoutArgumentsPoint = programmToUninstall.UninstallString.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (pathWithoutArgumentsPoint >= 1)
            {
                string argument = programmToUninstall.UninstallString.Substring(pathWithoutArgumentsPoint + 4);
                string path = programmToUninstall.UninstallString.Substring(0, pathWithoutArgumentsPoint + 4);

                if (programmToUninstall.UninstallerIsMsi)
                {
                    // For an MSI entry, MsiExec.exe /I{GUID} becomes /X{GUID}, switching the
                    // install switch to the uninstall switch.
                    argument = argument.Replace("/I", "/X");
                }

                ProcessStartInfo processInfo = new ProcessStartInfo()
                {
                    FileName = path,
                    Arguments = argument,
                    WindowStyle = ProcessWindowStyle.Normal
                };

                using (Process uninstaller = new Process())
                {
                    try
                    {
                        uninstaller.StartInfo = processInfo;
                        uninstaller.Start();
                        // Waits at most 30000 ms. If the uninstaller is still running after that,
                        // the list is reloaded anyway and may still show the program.
                        uninstaller.WaitForExit(30000);

                        LoadInstalledPrograms();
                    }
                    catch (Exception e)
                    {
                        // A failed start is shown as a dialog, and the list is left unchanged.
                        DialogService.ShowFeedbackDialog(e.Message);
                    }
                }
            }
        }
        #endregion

        #region private
        /// <summary>
        /// Tries candidate icon sources in order and returns the first that yields an icon: the
        /// DisplayIcon value first, then for MSI entries the product's registered icon and
        /// msihnd.dll from the System folder, otherwise the uninstaller executable itself. Returns
        /// null when every candidate fails.
        /// </summary>
        private BitmapSource GetIcon(string programmUninstaller, bool uninstallerIsMsi, string iconLocation)
        {
            BitmapSource icon = TryToGetIcon(iconLocation);
            if (icon != null)
            {
                return icon;
            }

            if (uninstallerIsMsi)
            {
                string possibleMsiIconLocation = GetPossibleMsiIconLocation(programmUninstaller);
                icon = TryToGetIcon(possibleMsiIconLocation);
                if (icon != null)
                {
                    return icon;
                }

                icon = TryToGetIcon(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msihnd.dll"));
                if (icon != null)
                {
                    return icon;
                }
            }
            else
            {
                int uninstallerEndingPosition = programmUninstaller.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                string uninstallerPath = programmUninstaller.Substring(0, uninstallerEndingPosition + 4);

                icon = TryToGetIcon(uninstallerPath);
                if (icon != null)
                {
                    return icon;
                }
            }

            return null;
        }

        /// <summary>
        /// Turns the GUID inside braces in an msiexec command into Windows Installer's packed
        /// product code. For example, {12345678-ABCD-EF01-2345-6789ABCDEF01} loses its hyphens,
        /// then the groups of 8, 4 and 4 characters and each following pair are reversed, giving
        /// 87654321DCBA10FE32547698BADCFE10.
        /// </summary>
        private string GetPossibleMsiIconLocation(string programUninstaller)
        {
            int startOfProductCode = programUninstaller.IndexOf("{", StringComparison.Ordinal) + 1;
            int productCodeLength = programUninstaller.IndexOf("}", StringComparison.Ordinal) - startOfProductCode;

            // Get registry key
            string productCode = programUninstaller.Substring(startOfProductCode, productCodeLength).Replace("-", "");

            // Reverse groups
            int[] groups = new[] { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };

            // The group sizes add up to 32, matching the hyphen-free length of a GUID.
            StringBuilder reversedGroups = new StringBuilder();

            int start = 0;
            foreach (int group in groups)
            {
                reversedGroups.Append(
                    new string(
                        productCode
                            .Substring(start, group)
                            .Reverse()
                            .ToArray()));

                start += group;
            }

            string reversedProductCode = reversedGroups.ToString();

            // Get HKEY
            RegistryKey descriptorFolder = Registry.ClassesRoot
                .OpenSubKey("Installer\\ProductIcons\\" + reversedProductCode);

            // If HKCR has no icon entry for the product, the per-user Installer products key is
            // tried next.
            if (descriptorFolder == null)
            {
                descriptorFolder = Registry.CurrentUser
                    .OpenSubKey("Software\\Microsoft\\Installer\\Products\\" + reversedProductCode);
            }

            if (descriptorFolder != null)
            {
                // Reads the key's default value and returns it only when it names an existing
                // file; otherwise the method returns null.
                string possibleMsiIconLocation = descriptorFolder.GetValue("", "").ToString();
                descriptorFolder.Close();
                if (File.Exists(possibleMsiIconLocation))
                {
                    return possibleMsiIconLocation;
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts a file path, optionally followed by an icon index as in C:\App\app.exe,0. When
        /// the full string is not an existing file, everything from the last comma on is removed,
        /// and the remaining path is tried. The index itself is not used, because the associated
        /// icon of the file is extracted. Returns null for blank input, for a missing file or when
        /// no icon is found.
        /// </summary>
        internal static BitmapSource TryToGetIcon(string iconLocation)
        {
            if (!string.IsNullOrWhiteSpace(iconLocation))
            {
                if (!File.Exists(iconLocation))
                {
                    int lastCommaIndex = iconLocation.LastIndexOf(",", iconLocation.Length - 2, StringComparison.Ordinal);
                    if (lastCommaIndex >= 0)
                    {
                        iconLocation = iconLocation.Substring(0, lastCommaIndex);
                    }
                }

                if (File.Exists(iconLocation))
                {
                    using (Icon icon = Icon.ExtractAssociatedIcon(iconLocation))
                    {
                        if (icon != null)
                        {
                            // Converts the GDI icon handle into a WPF BitmapSource while the Icon
                            // is still alive, because the using block disposes it right
                            // afterwards.
                            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        }
                    }
                }
            }

            return null;
        }
        private void OrderInstalledProgramms()
        {
            // Each call adds another Name-ascending sort description to the same default view.
            CollectionViewSource.GetDefaultView(InstalledProgramms).SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }
        private void FilterInstalledProgramms()
        {
            if (InstalledProgramms != null && FilterString != null)
            {
                // Setting Filter again makes the default view re-evaluate every item with the
                // current FilterString.
                CollectionViewSource.GetDefaultView(InstalledProgramms).Filter = new Predicate<object>(FindProgramm);
            }
        }
        #endregion

        #region helpers
        private bool FindProgramm(object item)
        {
            // Matches case-insensitively anywhere in the name; an empty FilterString matches every
            // program, because IndexOf of an empty string returns 0.
            return (item as InstalledProgramm).Name.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        #endregion

        #endregion
    }
}
