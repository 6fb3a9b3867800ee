/*
 * Signs the device in on page entry and on retry. Init refreshes DeviceName and starts AuthDevice,
 * which calls AuthorizationService.Auth on a worker task with the login and password saved in
 * ApplicationSettings.Current. A failure puts the status name into AuthError and shows a balloon.
 * Success clears the error and navigates to the main page with isNeedLoadUsers set, so that page
 * loads employees.
 */
using Hardcodet.Wpf.TaskbarNotification;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using NorlaDex.Helpers;
using NorlaDex.Models;
using NorlaDex.Services;

namespace NorlaDex.ViewModels
{
    /// <summary>
    /// Signs a registered device in with its own credentials, tells the operator through the
    /// taskbar, and goes on to the main page.
    /// </summary>
    public class RegistedDeviceAuthViewModel : ObservableObject, IPageViewModel
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private ITaskbarManager _taskbarManager;
        private string _authError;
        private bool _isAuthExecutes;
        private ICommand _retryAuthCommand;

        public RegistedDeviceAuthViewModel(ITaskbarManager taskbarManager)
        {
            _taskbarManager = taskbarManager;
        }

        public string Name
        {
            get { return ViewModelsNames.RegistedDeviceAuthViewModel.ToString(); }
        }

        public void Init(Dictionary<string, object> args)
        {
            // DeviceName has no backing field and reads straight from settings, so its change is
            // raised by hand to refresh the binding.
            OnPropertyChanged("DeviceName");
            AuthDevice();
        }

        public string DeviceName
        {
            get { return ApplicationSettings.Current.DeviceName; }
        }

        public string AuthError
        {
            get { return _authError; }
            private set
            {
                _authError = value;
                OnPropertyChanged("AuthError");
            }
        }

        public bool IsAuthExecutes
        {
            get { return _isAuthExecutes; }
            private set
            {
                _isAuthExecutes = value;
                OnPropertyChanged("IsAuthExecutes");
            }
        }

        public ICommand RetryAuthCommand
        {
            get
            {
                // The command is disabled while a sign-in is running.
                return _retryAuthCommand ?? (_retryAuthCommand = new RelayCommand(_ => AuthDevice(), _ => !IsAuthExecutes));
            }
        }

        private async void AuthDevice()
        {
            try
            {
                _logger.Info("start registered device auth");
                IsAuthExecutes = true;
                var settings = ApplicationSettings.Current;
                // Settings are read on the UI thread, and only Auth runs on the worker task.
                var authResult = await Task.Factory.StartNew(() => AuthorizationService.Instance.Auth(settings.DeviceLogin, settings.DevicePassword));
                if (!authResult.IsSuccess)
                {
                    _logger.Info("registered device auth fail, reason: " + authResult.Status);
                    AuthError = authResult.Status.ToString();
                    // AuthError, a status name, also serves as the balloon's message key.
                    _taskbarManager.ShowBalloonTip("DEVICE_AUTH_TITLE", AuthError, BalloonIcon.Error);
                    return;
                }

                AuthError = null;
                _taskbarManager.ShowBalloonTip("DEVICE_AUTH_TITLE", "DEVICE_AUTH_SUCCESS", BalloonIcon.Info);
                var args = new Dictionary<string, object>
                {
                    { "isNeedLoadUsers", true }
                };
                Mediator.Notify(ApplicationMessages.OnNavigationToMainEnrollScreen.ToString(), args);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "registered device auth error: " + ex.Message);
                // Unexpected errors show a fixed key and, unlike the failed-status path, no
                // balloon.
                AuthError = ApplicationMessages.INTERNAL_ERROR.ToString();
            }
            finally
            {
                // Also runs after the early return on a failed status.
                IsAuthExecutes = false;
            }
        }
    }
}
