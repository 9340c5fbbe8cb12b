/*
 * Top-level view model that owns the child pages and the page currently shown, and forwards
 * language changes, navigation and dialogs to their services. The constructor restores the saved
 * language before it builds the child view models. The navigation command consults
 * CanSetCurrentViewModel, which blocks switching while the scanner page is loading. The event
 * manager passed in is used only to report an application-closed event.
 */
using SystemUtilities.Enums;
using SystemUtilities.Interfaces;
using SystemUtilities.Services;
using SystemUtilities.Tools;
using SystemUtilities.ViewModels.Commands;
using System;
using System.Collections.ObjectModel;
using System.Reflection;


namespace SystemUtilities.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        #region attributes
        #region private
        private IViewModel currentViewModel;
        private string appVersion;
        private ObservableCollection<IViewModel> viewModels;
        private SetCurrentViewModelCommand setCurrentViewModelCommand;
        private SetLanguageCommand setLanguageCommand;

        private EventManager _eventManager;
        #endregion

        #region public
        public IViewModel CurrentViewModel
        {
            get => currentViewModel;
            set
            {
                currentViewModel = value;
                OnPropertyChanged(nameof(CurrentViewModel));
            }
        }
        public string AppVersion
        {
            get => appVersion;
            set => appVersion = value;
        }
        public ObservableCollection<IViewModel> ViewModels
        {
            get => viewModels;
            set => viewModels = value;
        }
        public SetCurrentViewModelCommand SetCurrentViewModelCommand
        {
            get => setCurrentViewModelCommand;
            set => setCurrentViewModelCommand = value;
        }
        public SetLanguageCommand SetLanguageCommand
        {
            get => setLanguageCommand;
            set => setLanguageCommand = value;
        }
        #endregion
        #endregion

        #region constructor
        public MainViewModel(EventManager eventManager)
        {
            // The saved language is restored first, so the child view models built below are
            // created after it is in effect.
            Language.RetrieveLanguageSavedIfAny();

            AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            CreateChildViewModels();
            SetCurrentViewModelCommand = new SetCurrentViewModelCommand(this);
            SetLanguageCommand = new SetLanguageCommand(this);

            _eventManager = eventManager;
        }
        #endregion

        #region methods
        public void CreateChildViewModels()
        {
            // Each child is built here, and InstalledViewModel scans the registry in its
            // constructor, so this call blocks until that scan finishes. The list order is the
            // order of the Add calls.
            ViewModels = new ObservableCollection<IViewModel>();
            ViewModels.Add(new ScannerViewModel());
            ViewModels.Add(new InstalledViewModel());
            ViewModels.Add(new StartupViewModel());
            ViewModels.Add(new FileCleanupViewModel());
        }

        public void SetCurrentViewModel(IViewModel viewModel)
        {
            CurrentViewModel = viewModel;
        }

        public void SetCurrentLanguage(AvailableLanguages desiredLanguage)
        {
            Language.Change(desiredLanguage);
        }

        public bool CanSetCurrentViewModel()
        {
            // Navigation is refused only while the current page is the scanner and its LoadingInfo
            // reports Loading; every other page allows switching.
            return !((CurrentViewModel is ScannerViewModel) && (CurrentViewModel as ScannerViewModel).LoadingInfo.Loading);
        }

        public void SendCloseEvent()
        {
            // Reports the close event with the configured software id and version. Any failure,
            // including a null event manager, is ignored so that closing the application is never
            // interrupted.
            try
            {
                _eventManager.FireEvent(EventType.AppClosed, new EventData
                {
                    SoftwareId = _eventManager.Config.SoftwareId,
                    CurrentVersion = _eventManager.Config.Version
                });
            }
            catch
            {
            }
        }

        public void OpenJunkAlertDialog(string message)
        {
            // Expects "a;b;c" with three integer fields; fewer fields or non-numbers throw. For
            // example "1024;5;2048" formats the two sizes with ConvertBytesToString and keeps the
            // element count as a number.
            string[] data = message.Split(';');
            string clearedSize = ConvertBytesToString(long.Parse(data[0]));
            string clearedElements = long.Parse(data[1]).ToString();
            string scannedSize = ConvertBytesToString(long.Parse(data[2]));

            string alertMessage = string.Format(Language.Instance["disk_cleared_message"], clearedSize, clearedElements, scannedSize);

            DialogService.OpenJunkAlertDialog(this, alertMessage);
        }

        public void NavigateAndSelectBrowserCleanupSources()
        {
            // The loop does not stop at the first match; if several FileCleanupViewModel instances
            // were listed, each would be selected in turn and the last one would remain current.
            for (int i = 0; i < ViewModels.Count; i++)
            {
                if (ViewModels[i] is FileCleanupViewModel)
                {
                    SetCurrentViewModel(ViewModels[i]);
                    (ViewModels[i] as FileCleanupViewModel).SelectBrowserCleanupSources();
                }
            }
        }
        #endregion
    }
}
