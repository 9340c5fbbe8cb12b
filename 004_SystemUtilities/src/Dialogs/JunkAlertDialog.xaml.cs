/*
 * Shows a small alert with a message and yes/no buttons, places it in the bottom-right corner of
 * the desktop work area, and closes it when a button is pressed or its timer elapses. Yes also
 * asks the shared MainViewModel to navigate to the browser cleanup sources.
 */
using SystemUtilities.ViewModels;
using System.Timers;
using System.Windows;
using Timer = System.Timers.Timer;

namespace SystemUtilities.Dialogs
{
    public partial class JunkAlertDialog : Window
    {
        private MainViewModel mainViewModel;

        public JunkAlertDialog(MainViewModel mainViewModel, string text)
        {
            InitializeComponent();
            this.mainViewModel = mainViewModel;
            TextView.Text = text;
            // The timer fires after 20000 ms, so the alert closes itself after 20 seconds unless a
            // button closes it first. Closing the alert, either way, disposes the timer.
            Timer timer = new Timer(20000);
            timer.Elapsed += Timer_Elapsed;
            Closed += (sender, e) => timer.Dispose();
            timer.Start();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Rect workingArea = SystemParameters.WorkArea;
            // WorkArea excludes the taskbar, so the window sits just above or beside it rather
            // than under it.
            Left = workingArea.Right - this.Width;
            Top = workingArea.Bottom - this.Height;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so Close is marshalled to the UI thread
            // through the dispatcher.
            Application.Current.Dispatcher.Invoke(ManageClose);
        }

        private void ManageClose()
        {
            Close();
        }

        private void YesButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
            mainViewModel.NavigateAndSelectBrowserCleanupSources();
        }

        private void NoButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
