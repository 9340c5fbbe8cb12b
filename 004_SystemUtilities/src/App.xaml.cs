/*
 * Builds the application when it starts: one EventManager, which MainViewModel receives for its
 * events, then the main window bound to that view model. The software ID from Settings is copied
 * into the manager's configuration before any view model exists. The window's Closed handler makes
 * the view model send its close event, and a first command-line argument is passed on to the junk
 * alert dialog.
 */
using SystemUtilities.Properties;
using SystemUtilities.ViewModels;
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace SystemUtilities
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Tools.EventManager eventManager = new Tools.EventManager(
                "SystemUtilities",
                Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SystemUtilities"),
                "SystemUtilities.fngrpntid",
                "SystemUtilities.instlrid");
            // The AppClosed event reads the software ID from the configuration.
            eventManager.Config.SoftwareId = Settings.Default.SoftwareId;

            MainViewModel mainViewModel = new MainViewModel(eventManager);
            // Opens on the first entry of ViewModels, so that list's order decides the starting
            // page.
            mainViewModel.SetCurrentViewModel(mainViewModel.ViewModels[0]);

            MainWindow mainWindow = new MainWindow { DataContext = mainViewModel };
            mainWindow.Closed += (s, args) => mainViewModel.SendCloseEvent();
            MainWindow = mainWindow;
            mainWindow.Show();

            // Started with "cleared;elements;scanned", the program tells what a cleanup freed.
            if (e.Args.Length > 0)
            {
                // Runs after mainWindow.Show, so the main window is already open when the dialog
                // appears; later arguments are ignored.
                mainViewModel.OpenJunkAlertDialog(e.Args[0]);
            }
        }
    }
}
