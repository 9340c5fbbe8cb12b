using SystemUtilities.Dialogs;
using SystemUtilities.Enums;
using SystemUtilities.ViewModels;
using System.Windows;
using System.Windows.Forms;

namespace SystemUtilities.Services
{
    /// <summary>
    /// Opens the program's dialogs for the view models.
    /// </summary>
    public static class DialogService
    {
        /// <summary>
        /// Lets the user pick a folder; null when the picker is cancelled.
        /// </summary>
        public static string OpenFolderExplorer(string title)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog { Description = title })
            {
                return folderBrowserDialog.ShowDialog() == DialogResult.OK ? folderBrowserDialog.SelectedPath : null;
            }
        }

        public static void ShowFeedbackDialog(string message)
        {
            ShowDialog(message, UserInputOptionCombination.Accept);
        }

        public static UserInput ShowYesNoDialog(string message)
        {
            return ShowDialog(message, UserInputOptionCombination.YesNo);
        }

        public static UserInput ShowAcceptCancelDialog(string message)
        {
            return ShowDialog(message, UserInputOptionCombination.AcceptCancel);
        }

        public static void OpenJunkAlertDialog(MainViewModel mainViewModel, string text)
        {
            new JunkAlertDialog(mainViewModel, text).Show();
        }

        private static UserInput ShowDialog(string message, UserInputOptionCombination userInputOptionCombination)
        {
            FeedbackDialog feedbackDialog = new FeedbackDialog(message, userInputOptionCombination);
            Window owner = System.Windows.Application.Current?.MainWindow;
            if (owner != null && owner.IsVisible)
            {
                feedbackDialog.Owner = owner;
            }

            // A dialog closed with its window's close button gave no answer, which counts as Cancel
            // rather than as UserInput's default, Yes.
            return feedbackDialog.ShowDialog() == true ? feedbackDialog.SelectedUserInput : UserInput.Cancel;
        }
    }
}
