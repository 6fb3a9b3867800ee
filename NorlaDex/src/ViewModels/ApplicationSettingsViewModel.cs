/*
 * Backs the settings screen. Init copies the stored settings into bindable properties, and the
 * view edits those properties. The save command then writes them back onto
 * ApplicationSettings.Current and saves them inside a started task. Each editable property raises
 * PropertyChanged on every assignment, and CloudType also refreshes the derived IsCloudUrlEditable
 * flag. The outcome of a save and the hint that a reload is needed are exposed as further
 * properties for the view. Leaving the screen is requested through a Mediator message that
 * ApplicationViewModel handles.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;


using NorlaDex.Models;
using NorlaDex.Helpers;
using NLog;

namespace NorlaDex.ViewModels
{
    /// <summary>
    /// Implements IPageViewModel so ApplicationViewModel can keep one instance in its page
    /// dictionary under Name and call Init each time the screen is shown.
    /// </summary>
    public class ApplicationSettingsViewModel : ObservableObject, IPageViewModel
    {
        #region Private variables
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Starts as true, so until Init runs the device reads as registered.
        /// </summary>
        private bool _isDeviceRegistered = true;
        private CloudTypes _cloudType;
        private string _cloudUrl;
        private bool _showEmployeeShortName;
        private SupportedCardReaders _cardReaderType;
        private bool _biometricScannerEnabled;
        private bool _cardReaderEnabled;
        private bool _showSaveApplicationSettingsResult;
        private bool _saveApplicationSettingsResult;
        private ApplicationSettingsMessages _saveApplicationSettingsMessage;
        private ICommand _saveApplicationSettingsCommand;
        private ICommand _closeApplicationSettingsCommand;
        private ICommand _forgetCloudCommand;
        private ICommand _restartApplicationCommand;
        private string _assemblyVersion = string.Empty;
        private Locales _locale;
        private bool _isNeedShowReloadApplicationMessage;

        /// <summary>
        /// The version is read once at construction from ApplicationSettings.Current; Init does not
        /// reload it.
        /// </summary>
        public ApplicationSettingsViewModel()
        {
            AssemblyVersion = ApplicationSettings.Current.ApplicationVersion;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// ApplicationViewModel stores this page under the same string key, and ChangeViewModel
        /// looks pages up by Name, so the two must stay equal.
        /// </summary>
        public string Name
        {
            get
            {
                return ViewModelsNames.ApplicationSettingsViewModel.ToString();
            }
        }

        /// <summary>
        /// Called on every navigation to this screen, so any unsaved edits are replaced by the
        /// stored values.
        /// </summary>
        public void Init(Dictionary<string, object> args)
        {
            _logger.Info("start init ApplicationSettingsViewModel");
            var appSettings = Utilits.GetApplicationSettings();
            // Each value goes through its setter, so every binding is notified even when the
            // stored value equals what was shown, and setting CloudType also re-evaluates
            // IsCloudUrlEditable.
            ShowEmployeeShortName = appSettings.ShowEmployeeShortName;
            CardReaderType = appSettings.CardReaderType;
            IsDeviceRegistered = appSettings.IsDeviceRegistered;
            BiometricScannerEnabled = appSettings.BiometricScannerEnabled;
            CardReaderEnabled = appSettings.CardReaderEnabled;
            CloudType = appSettings.CloudType;
            CloudUrl = appSettings.CloudUrl;
            Locale = appSettings.Locale;
        }

        public bool ShowEmployeeShortName
        {
            get
            {
                return _showEmployeeShortName;
            }
            set
            {
                _showEmployeeShortName = value;
                OnPropertyChanged("ShowEmployeeShortName");
            }
        }

        public SupportedCardReaders CardReaderType
        {
            get
            {
                return _cardReaderType;
            }
            set
            {
                _cardReaderType = value;
                OnPropertyChanged("CardReaderType");
            }
        }

        public CloudTypes CloudType {
            get
            {
                return _cloudType;
            }
            set
            {
                _cloudType = value;
                OnPropertyChanged("CloudType");
                // IsCloudUrlEditable has no field of its own, so its change notice must be raised
                // here whenever CloudType changes.
                OnPropertyChanged("IsCloudUrlEditable");
            }
        }

        public string CloudUrl {
            get
            {
                return _cloudUrl;
            }
            set
            {
                _cloudUrl = value;
                OnPropertyChanged("CloudUrl");
            }
        }

        public bool IsCloudUrlEditable
        {
            get
            {
                // True for every cloud type except Production; switching CloudType to Production
                // makes this false, and the view learns of it through the CloudType setter.
                return CloudType != CloudTypes.Production ? true : false;
            }
            // The empty private setter discards any value; the result always comes from CloudType.
            private set { }
        }

        public bool BiometricScannerEnabled
        {
            get
            {
                return _biometricScannerEnabled;
            }
            set
            {
                _biometricScannerEnabled = value;
                OnPropertyChanged("BiometricScannerEnabled");
            }
        }

        public bool CardReaderEnabled
        {
            get
            {
                return _cardReaderEnabled;
            }
            set
            {
                _cardReaderEnabled = value;
                OnPropertyChanged("CardReaderEnabled");
            }
        }

        public bool IsDeviceRegistered
        {
            get
            {
                return _isDeviceRegistered;
            }
            set
            {
                _isDeviceRegistered = value;
                OnPropertyChanged("IsDeviceRegistered");
            }
        }

        public bool ShowSaveApplicationSettingsResult
        {
            get
            {
                return _showSaveApplicationSettingsResult;
            }
            set
            {
                _showSaveApplicationSettingsResult = value;
                OnPropertyChanged("ShowSaveApplicationSettingsResult");
            }
        }

        public bool SaveApplicationSettingsResult
        {
            get
            {
                return _saveApplicationSettingsResult;
            }
            set
            {
                _saveApplicationSettingsResult = value;
                OnPropertyChanged("SaveApplicationSettingsResult");
            }
        }

        public ApplicationSettingsMessages SaveApplicationSettingsMessage
        {
            get
            {
                return _saveApplicationSettingsMessage;
            }
            set
            {
                _saveApplicationSettingsMessage = value;
                OnPropertyChanged("SaveApplicationSettingsMessage");
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return _assemblyVersion;
            }
            private set
            {
                // Unlike the other setters, this one notifies only when the value actually
                // changes.
                if(value != _assemblyVersion)
                {
                    _assemblyVersion = value;
                    OnPropertyChanged("AssemblyVersion");
                }
            }
        }

        public Locales Locale
        {
            get
            {
                return _locale;
            }
            set
            {
                _locale = value;
                OnPropertyChanged("Locale");
            }
        }
        /// <summary>
        /// Set true after ForgetCloud or a successful save; a failed save is the only place in this
        /// class that sets it back to false, and Init leaves it as it is.
        /// </summary>
        public bool IsNeedShowReloadApplicationMessage
        {
            get
            {
                return _isNeedShowReloadApplicationMessage;
            }
            set
            {
                _isNeedShowReloadApplicationMessage = value;
                OnPropertyChanged("IsNeedShowReloadApplicationMessage");
            }
        }
        #endregion

        #region Commands

        public ICommand SaveApplicationSettingsCommand
        {
            get
            {
                // Created on first read and cached, so every binding shares one command instance;
                // the command parameter is ignored.
                return _saveApplicationSettingsCommand ?? (_saveApplicationSettingsCommand = new RelayCommand(_ =>
                {
                    SaveApplicationSettingsCommandFunction();
                }));
            }
        }

        public ICommand CloseApplicationSettingsCommand
        {
            get
            {
                return _closeApplicationSettingsCommand ?? (_closeApplicationSettingsCommand = new RelayCommand(_ =>
                {
                    var args = new Dictionary<string, object>();
                    // Sends an empty dictionary; ApplicationViewModel answers this message by
                    // returning to the page shown before this one, and it adds its own appSettings
                    // entry to the dictionary.
                    Mediator.Notify(ApplicationMessages.OnNavigationToPreviousScreen.ToString(), args);
                }));
            }
        }

        public ICommand ForgetCloudCommand
        {
            get
            {
                return _forgetCloudCommand ?? (_forgetCloudCommand = new RelayCommand(_ =>
                {
                    // The reload flag is raised once ForgetCloud returns; no result from it is
                    // checked.
                    Utilits.ForgetCloud();
                    IsNeedShowReloadApplicationMessage = true;
                }));
            }
        }

        public ICommand RestartApplicationCommand
        {
            get
            {
                return _restartApplicationCommand ?? (_restartApplicationCommand = new RelayCommand(_ =>
                {
                    // This command does not save pending edits before handing over to
                    // Utilits.RestartApplication.
                    Utilits.RestartApplication();
                }));
            }
        }

        /// <summary>
        /// async void, so the command returns at the first await and its caller cannot observe
        /// completion; an exception thrown inside the started task surfaces at the await and is
        /// caught and logged below.
        /// </summary>
        private async void SaveApplicationSettingsCommandFunction()
        {
            try
            {
                // All of the copy-and-save work, including setting the result properties, runs
                // inside the started task, so their PropertyChanged notices are raised from there
                // rather than after the await.
                await Task.Factory.StartNew(() =>
                {
                    _logger.Info("start save application settings");

                    // The screen's values are copied onto the shared settings object before Save,
                    // so Save sees exactly what the screen holds at this moment.
                    ApplicationSettings.Current.ShowEmployeeShortName = ShowEmployeeShortName;                
                    ApplicationSettings.Current.CardReaderType = CardReaderType;
                    ApplicationSettings.Current.BiometricScannerEnabled = BiometricScannerEnabled;
                    ApplicationSettings.Current.CardReaderEnabled = CardReaderEnabled;
                    ApplicationSettings.Current.CloudType = CloudType;
                    ApplicationSettings.Current.CloudUrl = CloudUrl;
                    ApplicationSettings.Current.Locale = Locale;
                    // The result and its message are shown; the reload message only after a
                    // successful save.
                    bool appSettingsSaveResult = ApplicationSettings.Current.Save();
                    // Result and message are set before ShowSaveApplicationSettingsResult, so by
                    // the time the view is told to show them they already hold this save's
                    // outcome; a failed Save gives false, then SAVE_ERROR, then true.
                    SaveApplicationSettingsResult = appSettingsSaveResult;
                    SaveApplicationSettingsMessage = appSettingsSaveResult ? ApplicationSettingsMessages.SAVED : ApplicationSettingsMessages.SAVE_ERROR;
                    ShowSaveApplicationSettingsResult = true;

                    if (appSettingsSaveResult)
                    {
                        _logger.Info("application settings saved success");
                    }
                    else
                    {
                        _logger.Error("error save application settings");
                    }
                    // A failed save overwrites an earlier true left by ForgetCloud.
                    IsNeedShowReloadApplicationMessage = appSettingsSaveResult;
                });
            }
            catch (Exception ex)
            {
                // Reached only when an exception is thrown; a Save that returns false is handled
                // inside the task, and on this path no result property is updated.
                _logger.Error(ex, "error load users, reason:" + ApplicationMessages.INTERNAL_ERROR.ToString() + "=" + ex.Message);
            }
        }
        #endregion
    }
}
