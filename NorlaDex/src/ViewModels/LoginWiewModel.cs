/*
 * Backs a WPF login page: it holds the login and password fields, checks the login for whitespace,
 * and runs authentication when the login command fires. Init must run each time the page is shown,
 * because it reloads the last login, clears the password and resets the password-visibility icons.
 * A successful sign-in saves the login and asks the Mediator to open the enrollment screen or the
 * device-registration screen. During the call, IsAuthExecutes is true and IsInterfaceEnabled is
 * false. The show-password command toggles visibility and swaps eye icons taken from application
 * resources.
 */
namespace NorlaDex.ViewModels
{
    using Helpers;
    using Models;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Services;
    using System.Windows.Media;
    using System.Windows;

    /// <summary>
    /// Implements IDataErrorInfo so bindings can query per-property validation through the indexer
    /// below.
    /// </summary>
    public class LoginWiewModel : ObservableObject, IPageViewModel, IDataErrorInfo
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private string _assemblyVersion;
        private string _copyrightData;
        private string _login;
        private string _password;
        private string _authError;
        /// <summary>
        /// True while an authentication call is in flight; IsInterfaceEnabled is computed from it
        /// rather than stored.
        /// </summary>
        private bool _isAuthExecutes;

        private ICommand _loginCommand;
        private ICommand _openSupportWebsiteCommand;

        private ICommand _showPasswordCommand;
        private bool _isShowPassword;
        private ImageSource _showPasswordImageSource;
        private ImageSource _showPasswordImageHoverSource;

        public LoginWiewModel()
        {
            CopyrightData = GetCopyright();
            AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public void Init(Dictionary<string, object> args)
        {
            // Pre-fills the login with the one saved by the last successful authentication.
            Login = Utilits.GetLastLogin();
            Password = string.Empty;
            IsShowPassword = false;
            // Assigning the property to itself only raises its change notification, so the view
            // re-reads whether the login box should take focus.
            isFocusToLoginInput = isFocusToLoginInput;
            // Starts in the hidden-password state, so the open-eye icons are used;
            // ShowPasswordCommandFunction switches them.
            ShowPasswordImageSource = (ImageSource)Application.Current.Resources["eyeOpen"];
            ShowPasswordImageHoverSource = (ImageSource)Application.Current.Resources["eyeOpenHoverFocus"];
        }

        public string AssemblyVersion
        {
            get { return _assemblyVersion; }
            private set
            {
                if (value != _assemblyVersion)
                {
                    _assemblyVersion = value;
                    OnPropertyChanged("AssemblyVersion");
                }
            }
        }

        public string CopyrightData
        {
            get { return _copyrightData; }
            private set
            {
                if (value != _copyrightData)
                {
                    _copyrightData = value;
                    OnPropertyChanged("CopyrightData");
                }
            }
        }

        public string Name
        {
            get { return "LoginWiewModel"; }
        }

        public string Login
        {
            get { return _login; }
            set
            {
                if (value != _login)
                {
                    _login = value;
                    OnPropertyChanged("Login");
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (value != _password)
                {
                    _password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        public string AuthError
        {
            get { return _authError; }
            set
            {
                if (value != _authError)
                {
                    _authError = value;
                    OnPropertyChanged("AuthError");
                }
            }
        }

        /// <summary>
        /// Has no backing field: it is always the inverse of IsAuthExecutes.
        /// </summary>
        public bool IsInterfaceEnabled
        {
            get { return !IsAuthExecutes; }
            // The assigned value is ignored; setting it only raises PropertyChanged so bindings
            // re-read the computed getter.
            set
            {
                OnPropertyChanged(nameof(IsInterfaceEnabled));
            }
        }

        public bool IsAuthExecutes
        {
            get { return _isAuthExecutes; }
            set
            {
                if (value != _isAuthExecutes)
                {
                    _isAuthExecutes = value;
                    OnPropertyChanged("IsAuthExecutes");
                    // Raises the IsInterfaceEnabled notification; the true value is discarded by
                    // that setter.
                    IsInterfaceEnabled = true;
                }

            }
        }

        public ICommand LoginCommand
        {
            get
            {
                // The command parameter is ignored; the current Login and Password properties are
                // sent instead. The command can run only when both are non-empty.
                return _loginCommand ?? (_loginCommand = new RelayCommand<IWrappedParameter<string>>(
                    password => LoginCommandFunction(Login, Password),
                    password => !string.IsNullOrEmpty(Login) && !string.IsNullOrEmpty(Password)));
            }
        }

        public ICommand ShowPasswordCommand
        {
            get
            {
                // The toggle command takes no parameter and is always executable.
                return _showPasswordCommand ?? (_showPasswordCommand = new RelayCommand(obj => ShowPasswordCommandFunction()));
            }
        }

        public ICommand OpenSupportWebsiteCommand
        {
            get
            {
                // The URL comes from the command parameter; a parameter that is not a string
                // arrives as null.
                return _openSupportWebsiteCommand ??
                    (_openSupportWebsiteCommand = new RelayCommand<object>(url => OpenSupportWebsite(url as string)));
            }
        }

        /// <summary>
        /// Reports an error only for Login, and only when it is non-empty but all whitespace: "   "
        /// gives INVALID_LOGIN, while "" or "abc" gives an empty string, which means no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                if (columnName == "Login" && !string.IsNullOrEmpty(Login) && string.IsNullOrWhiteSpace(Login))
                {
                    result = "INVALID_LOGIN";
                }
                return result;
            }
        }

        public string Error
        {
            // Object-level validation always reports no error; only the indexer can flag a field.
            get { return string.Empty; }
        }

        /// <summary>
        /// True when Login is null or empty, so focus goes to the login box on a fresh start rather
        /// than to the password box.
        /// </summary>
        public bool isFocusToLoginInput
        {
            get { return string.IsNullOrEmpty(Login) ? true : false; }
            set
            {
                OnPropertyChanged("isFocusToLoginInput");
            }
        }

        public bool IsShowPassword
        {
            get { return _isShowPassword; }
            set
            {
                if (value != _isShowPassword)
                {
                    _isShowPassword = value;
                    OnPropertyChanged("IsShowPassword");
                }
            }
        }

        public ImageSource ShowPasswordImageSource
        {
            get { return _showPasswordImageSource; }
            set
            {
                if (value != _showPasswordImageSource)
                {
                    _showPasswordImageSource = value;
                    OnPropertyChanged("ShowPasswordImageSource");
                }
            }
        }

        public ImageSource ShowPasswordImageHoverSource
        {
            get { return _showPasswordImageHoverSource; }
            set
            {
                if (value != _showPasswordImageHoverSource)
                {
                    _showPasswordImageHoverSource = value;
                    OnPropertyChanged("ShowPasswordImageHoverSource");
                }
            }
        }

        private string GetCopyright()
        {
            // Takes the first attribute whose exact type is AssemblyCopyrightAttribute and falls
            // back to an empty string when the assembly has none.
            foreach (object customAttribute in Assembly.GetExecutingAssembly().GetCustomAttributes(false))
            {
                if (customAttribute.GetType() == typeof(AssemblyCopyrightAttribute))
                {
                    return ((AssemblyCopyrightAttribute)customAttribute).Copyright;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// async void, so callers cannot await it; every failure has to be handled inside.
        /// </summary>
        private async void LoginCommandFunction(string login, string password)
        {
            try
            {
                _logger.Info("start user auth");
                // Disables the interface before the background call starts; the finally block
                // re-enables it on every path.
                IsAuthExecutes = true;
                // Runs the blocking authentication call on a task-pool thread so the caller's
                // thread is not held during the request.
                await Task.Factory.StartNew(() =>
                {
                    AuthResult authResult = AuthorizationService.Instance.Auth(login, password);
                    if (authResult.IsSuccess)
                    {
                        _logger.Info("auth result success");
                        // Clears any message from an earlier failed attempt.
                        AuthError = null;
                        Utilits.SetLastLogin(login);

                        // Both flags are passed to whichever screen is opened next.
                        Dictionary<string, object> args = new Dictionary<string, object>
                        {
                            { "isNeedLoadUsers", true },
                            { "isAppSettingsChanged", true }
                        };

                        // The saved application settings decide the next screen: registered
                        // devices go to enrollment, all others go to device registration.
                        if (Utilits.GetApplicationSettings().IsDeviceRegistered)
                            Mediator.Notify("OnNavigationToMainEnrollScreen", args);
                        else
                            Mediator.Notify("OnNavigationToRegisterDeviceScreen", args);
                    }
                    else
                    {
                        _logger.Info("auth result fail, reason: " + authResult.Status.ToString());
                        // The failure status name is shown as the error text, such as the enum
                        // member returned by the service.
                        AuthError = authResult.Status.ToString();
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "auth result fail, reason internel error=" + ex.Message);
                AuthError = Models.HttpStatus.INTERNAL_ERROR.ToString();
            }
            finally
            {
                IsAuthExecutes = false;
            }
        }

        private async void ShowPasswordCommandFunction()
        {
            try
            {
                _logger.Info("start show password");
                await Task.Factory.StartNew(() =>
                {
                    // Flips visibility first, because the two icon choices below read the new
                    // value: shown uses the closed-eye images, hidden uses the open-eye ones.
                    IsShowPassword = !IsShowPassword;
                    ShowPasswordImageSource = IsShowPassword ? (ImageSource)Application.Current.Resources["eyeClose"] : (ImageSource)Application.Current.Resources["eyeOpen"];
                    ShowPasswordImageHoverSource = IsShowPassword ? (ImageSource)Application.Current.Resources["eyeCloseHoverFocus"] : (ImageSource)Application.Current.Resources["eyeOpenHoverFocus"];
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "start show password, reason error=" + ex.Message);
            }
        }
        private void OpenSupportWebsite(string url)
        {
            _logger.Info("open support web site");
            // Hands the URL string to the operating system, which opens it with its registered
            // handler.
            Process.Start(url);
        }
    }
}
