/*
 * Shows a modal message with a subset of four buttons, chosen from a UserInputOptionCombination,
 * and records which button was pressed. The constructor stores the text and sets the Show flags
 * before assigning DataContext to the window itself, so the XAML bindings read the final values
 * when they first bind. The properties raise no change notifications, so values changed after
 * construction are not pushed to the view. A click turns the button's Tag into a UserInput, stores
 * it in SelectedUserInput and sets DialogResult.
 */
using SystemUtilities.Enums;
using System;
using System.Windows;

namespace SystemUtilities.Dialogs
{
    public partial class FeedbackDialog : Window
    {
        private string _text;
        private bool _showYes;
        private bool _showNo;
        private bool _showAccept;
        private bool _showCancel;
        private UserInput _selectedUserInput;

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public bool ShowYes
        {
            get { return _showYes; }
            set { _showYes = value; }
        }

        public bool ShowNo
        {
            get { return _showNo; }
            set { _showNo = value; }
        }

        public bool ShowAccept
        {
            get { return _showAccept; }
            set { _showAccept = value; }
        }

        public bool ShowCancel
        {
            get { return _showCancel; }
            set { _showCancel = value; }
        }

        public UserInput SelectedUserInput
        {
            get { return _selectedUserInput; }
            set { _selectedUserInput = value; }
        }

        public FeedbackDialog(string text, UserInputOptionCombination userInputOptionCombination)
        {
            InitializeComponent();
            Text = text;
            ManageButtonsVisibility(userInputOptionCombination);
            DataContext = this;
        }

        private void ManageButtonsVisibility(UserInputOptionCombination userInputOptionCombination)
        {
            // A value outside the four handled cases leaves every flag at its default of false, so
            // no button is shown.
            switch (userInputOptionCombination)
            {
                case UserInputOptionCombination.Accept:
                    ShowYes = false;
                    ShowNo = false;
                    ShowAccept = true;
                    ShowCancel = false;
                    break;
                case UserInputOptionCombination.YesNo:
                    ShowYes = true;
                    ShowNo = true;
                    ShowAccept = false;
                    ShowCancel = false;
                    break;
                case UserInputOptionCombination.YesNoCancel:
                    ShowYes = true;
                    ShowNo = true;
                    ShowAccept = false;
                    ShowCancel = true;
                    break;
                case UserInputOptionCombination.AcceptCancel:
                    ShowYes = false;
                    ShowNo = false;
                    ShowAccept = true;
                    ShowCancel = true;
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The Tag text is matched ignoring case, so a Tag of "cancel" parses to
            // UserInput.Cancel.
            if (Enum.TryParse(((System.Windows.Controls.Button)sender).Tag.ToString(), true, out UserInput result))
            {
                SelectedUserInput = result;
            }
            else
            {
                // A Tag that names no UserInput member falls back to Cancel, so SelectedUserInput
                // always ends with a value.
                SelectedUserInput = UserInput.Cancel;
            }
            // DialogResult is true even when Cancel is chosen, so callers must read
            // SelectedUserInput to learn the choice.
            DialogResult = true;
        }
    }
}
