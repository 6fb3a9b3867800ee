/*
 * Runs page switching for the whole application. The constructor resolves the enroll, cloud and
 * taskbar services from the Unity container and builds one instance of each page view model, keyed
 * by its name. It then picks the start page from the device-registration setting and subscribes
 * one handler per navigation message. Pages ask to navigate by posting a Mediator message, and the
 * matching handler passes the target page to ChangeViewModel. ChangeViewModel makes that page
 * current and calls its Init with the message arguments plus the settings object. Only the single
 * last page is remembered, for the back message.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Unity;

using NorlaDex.Models;
using NorlaDex.Helpers;
using NorlaDex.Services;
using NLog;

namespace NorlaDex.ViewModels
{
    public class ApplicationViewModel : ObservableObject
    {
        #region Private variables
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private IPageViewModel _currentPageViewModel;
        private Dictionary<string, IPageViewModel> _pageViewModels;
        /// <summary>
        /// Holds one earlier page, not a history; only the CurrentPageViewModel setter updates it.
        /// </summary>
        private IPageViewModel _previousPageViewModel;
        /// <summary>
        /// Read once in the constructor and handed to every later Init under the "appSettings" key.
        /// </summary>
        private ApplicationSettings _appSettings;
        private IUnityContainer _container;
        private ICommand _openSettingsCommand; 
        #endregion

        #region Constuctor
        public ApplicationViewModel(IUnityContainer container)
        {
            _logger.Info("start configure application VM");
            _container = container;
            _appSettings = Utilits.GetApplicationSettings();

            // The same fingerprint and card service objects are passed to each enroll page and to
            // its result page, so both pages work on one service instance.
            IBiometricEnrollService biometricEnrollService = container.Resolve<IBiometricEnrollService>();
            ICardEnrollService cardEnrollService = container.Resolve<ICardEnrollService>();

            _logger.Info("add other VM");
            // Keys must equal each page's Name, because ChangeViewModel and the back handler look
            // pages up by Name; Add throws if a key is added twice.
            PageViewModels.Add(ViewModelsNames.LoginWiewModel.ToString(), new LoginWiewModel());
            PageViewModels.Add(ViewModelsNames.MainEnrollViewModel.ToString(), new MainEnrollViewModel(
                biometricEnrollService, cardEnrollService, container.Resolve<ISelrinexCloudService>(), container.Resolve<ITaskbarManager>()));
            PageViewModels.Add(ViewModelsNames.EnrollFingerprintViewModel.ToString(),
                new EnrollFingerprintViewModel(biometricEnrollService));
            PageViewModels.Add(ViewModelsNames.EnrollFingerprintResultViewModel.ToString(),
                new EnrollFingerprintResultViewModel(biometricEnrollService));
            PageViewModels.Add(ViewModelsNames.SendToServerResultViewModel.ToString(),
                new SendToServerResultViewModel());
            PageViewModels.Add(ViewModelsNames.EnrollCardViewModel.ToString(),
                new EnrollCardViewModel(cardEnrollService));
            PageViewModels.Add(ViewModelsNames.EnrollCardResultViewModel.ToString(),
                new EnrollCardResultViewModel(cardEnrollService));
            PageViewModels.Add(ViewModelsNames.ApplicationSettingsViewModel.ToString(),
                new ApplicationSettingsViewModel());
            PageViewModels.Add(ViewModelsNames.RegisterDeviceVewModel.ToString(),
                new RegisterDeviceVewModel(container.Resolve<ISelrinexCloudService>()));
            PageViewModels.Add(ViewModelsNames.RegistedDeviceAuthViewModel.ToString(),
                new RegistedDeviceAuthViewModel(container.Resolve<ITaskbarManager>()));

            //Set Start ViewModel
            if (_appSettings.IsDeviceRegistered)
            {
                // A registered device starts on RegistedDeviceAuthViewModel, an unregistered one
                // on LoginWiewModel.
                CurrentPageViewModel = PageViewModels[ViewModelsNames.RegistedDeviceAuthViewModel.ToString()];
            }
            else
            {
                CurrentPageViewModel = PageViewModels[ViewModelsNames.LoginWiewModel.ToString()];
            }
            // This first Init gets an empty dictionary without the "appSettings" entry that
            // ChangeViewModel adds. It runs before this class has subscribed to any message.
            CurrentPageViewModel.Init(new Dictionary<string, object>());

            _logger.Info("add Subscribers to screens");
            //Mediator Subscribers
            Mediator.Subscribe(ApplicationMessages.OnNavigationToMainEnrollScreen.ToString(), OnNavigationToMainEnrollScreen);
            Mediator.Subscribe(ApplicationMessages.OnNavigationToEnrollFingerprintScreen.ToString(), OnNavigationToEnrollFingerprintScreen);
            Mediator.Subscribe(ApplicationMessages.OnNavigationToEnrollFingerprintResultScreen.ToString(), OnNavigationToEnrollFingerprintResultScreen);
            Mediator.Subscribe(ApplicationMessages.OnNavigationToSendToServerResultScreen.ToString(), OnNavigationToSendToServerResultScreen);
            Mediator.Subscribe(ApplicationMessages.OnNavigationToEnrollCardScreen.ToString(), OnNavigationToEnrollCardScreen);
            Mediator.Subscribe(ApplicationMessages.OnNavigationToEnrollCardResultScreen.ToString(), OnNavigationToEnrollCardResultScreen);
            Mediator.Subscribe(ApplicationMessages.OnNavigationToApplicationSettingsScreen.ToString(), OnNavigationToApplicationSettingsScreen);
            Mediator.Subscribe(ApplicationMessages.OnNavigationToRegisterDeviceScreen.ToString(), OnNavigationToRegisterDeviceScreen);
            Mediator.Subscribe(ApplicationMessages.OnNavigationToRegistedDeviceAuthScreen.ToString(), OnNavigationToRegistedDeviceAuthScreen);
            // The back handler needs at least one page change after construction, since
            // _previousPageViewModel stays null until then.
            Mediator.Subscribe(ApplicationMessages.OnNavigationToPreviousScreen.ToString(), OnNavigationToPreviousScreen);

            _logger.Info("application VM configured");
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Created on first read; the constructor fills it through this getter.
        /// </summary>
        public Dictionary<string, IPageViewModel> PageViewModels
        {
            get
            {
                if(_pageViewModels == null)
                {
                    _pageViewModels = new Dictionary<string, IPageViewModel>();
                }
                return _pageViewModels;
            }
        }

        public IPageViewModel CurrentPageViewModel
        {
            get
            {
                return _currentPageViewModel;
            }
            set
            {
                // Assigning the page already shown does nothing here, so the previous page is kept
                // and no change notice is raised.
                if (_currentPageViewModel != value)
                {
                    // Starting on LoginWiewModel and opening settings makes LoginWiewModel the
                    // previous page and ApplicationSettingsViewModel the current one.
                    _previousPageViewModel = _currentPageViewModel;
                    _currentPageViewModel = value;
                    OnPropertyChanged("CurrentPageViewModel");
                }                
            }
        }
        #endregion

        #region Functions
        private void ChangeViewModel(IPageViewModel viewModel, Dictionary<string, object> args)
        {
            _logger.Info("Change VM start");

            // Pages built in the constructor are already present, so for them the lookup below
            // returns the instance passed in.
            if (!PageViewModels.ContainsKey(viewModel.Name))
                PageViewModels.Add(viewModel.Name, viewModel);

            _logger.Info("start change wiewmodel to: " + viewModel.Name);            
            CurrentPageViewModel = PageViewModels[viewModel.Name];
            // Writes into the caller's dictionary, so the sender's args also gain this entry,
            // replacing any value already under that key.
            args["appSettings"] = _appSettings;
            // Init runs on every navigation, even to the page already shown, where the setter
            // above changed nothing.
            CurrentPageViewModel.Init(args);

            _logger.Info("VM Changed success");
        }
        #endregion

        #region Mediator functions
        private void OnNavigationToMainEnrollScreen(Dictionary<string, object> args)
        {
            ChangeViewModel(PageViewModels[ViewModelsNames.MainEnrollViewModel.ToString()], args);
        }

        private void OnNavigationToEnrollFingerprintScreen(Dictionary<string, object> args)
        {
            ChangeViewModel(PageViewModels[ViewModelsNames.EnrollFingerprintViewModel.ToString()], args);
        }

        private void OnNavigationToEnrollFingerprintResultScreen(Dictionary<string, object> args)
        {
            ChangeViewModel(PageViewModels[ViewModelsNames.EnrollFingerprintResultViewModel.ToString()], args);
        }

        private void OnNavigationToSendToServerResultScreen(Dictionary<string, object> args)
        {
            ChangeViewModel(PageViewModels[ViewModelsNames.SendToServerResultViewModel.ToString()], args);
        }

        private void OnNavigationToEnrollCardScreen(Dictionary<string, object> args)
        {
            ChangeViewModel(PageViewModels[ViewModelsNames.EnrollCardViewModel.ToString()], args);
        }

        private void OnNavigationToEnrollCardResultScreen(Dictionary<string, object> args)
        {
            ChangeViewModel(PageViewModels[ViewModelsNames.EnrollCardResultViewModel.ToString()], args);
        }

        private void OnNavigationToApplicationSettingsScreen(Dictionary<string, object> args)
        {
            ChangeViewModel(PageViewModels[ViewModelsNames.ApplicationSettingsViewModel.ToString()], args);
        }

        private void OnNavigationToRegisterDeviceScreen(Dictionary<string, object> args)
        {
            ChangeViewModel(PageViewModels[ViewModelsNames.RegisterDeviceVewModel.ToString()], args);
        }

        private void OnNavigationToRegistedDeviceAuthScreen(Dictionary<string, object> args)
        {
            ChangeViewModel(PageViewModels[ViewModelsNames.RegistedDeviceAuthViewModel.ToString()], args);
        }
        private void OnNavigationToPreviousScreen(Dictionary<string,object> args)
        {
            // Goes back one step only. From ApplicationSettingsViewModel opened over
            // MainEnrollViewModel, this returns to MainEnrollViewModel and makes settings the
            // previous page, so a second back message returns to settings rather than further.
            ChangeViewModel(PageViewModels[_previousPageViewModel.Name], args);
        }
        #endregion

        #region Commands
        public ICommand OpenSettingsCommand
        {
            get
            {
                // Opens settings by posting the same message other pages use, so the subscribed
                // handler and ChangeViewModel perform the switch.
                return _openSettingsCommand ?? (_openSettingsCommand = new RelayCommand(_ =>
                {
                    var args = new Dictionary<string, object>();
                    Mediator.Notify(ApplicationMessages.OnNavigationToApplicationSettingsScreen.ToString(), args);
                }));
            }
        }

        #endregion
    }
}
