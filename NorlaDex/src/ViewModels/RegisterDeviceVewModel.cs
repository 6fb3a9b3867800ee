/*
 * Registers this machine with the cloud. Init proposes the machine name. The command sends it,
 * with a device id computed from it by Utilits.GetDeviceID, on a worker task. A SUCCESS response
 * stores the name, the issued login and password, and the registered flag in
 * ApplicationSettings.Current, saves them, and restarts. These saved values are what the device
 * sign-in page reads and what the main page's IsDeviceRegistered check uses.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using NorlaDex.Helpers;
using NorlaDex.Models;
using NorlaDex.Models.DTO;
using NorlaDex.Services;

namespace NorlaDex.ViewModels
{
    /// <summary>
    /// Registers this device in the signed-in operator's cloud under the name given, and keeps
    /// the credentials the cloud issues for it.
    /// </summary>
    public class RegisterDeviceVewModel : ObservableObject, IPageViewModel
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private ISelrinexCloudService _selrinexCloudService;
        private string _deviceName;
        private string _registerError;
        private bool _isRegisterExecutes;
        private ICommand _registerDeviceCommand;

        public RegisterDeviceVewModel(ISelrinexCloudService selrinexCloudService)
        {
            _selrinexCloudService = selrinexCloudService;
        }

        public string Name
        {
            get { return ViewModelsNames.RegisterDeviceVewModel.ToString(); }
        }

        public void Init(Dictionary<string, object> args)
        {
            // The machine name is only a proposal, since DeviceName has a public setter the user
            // can edit. RegisterError is cleared so an earlier failure is not shown on return.
            DeviceName = Environment.MachineName;
            RegisterError = null;
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        public string RegisterError
        {
            get { return _registerError; }
            private set
            {
                _registerError = value;
                OnPropertyChanged("RegisterError");
            }
        }

        public bool IsRegisterExecutes
        {
            get { return _isRegisterExecutes; }
            private set
            {
                _isRegisterExecutes = value;
                OnPropertyChanged("IsRegisterExecutes");
            }
        }

        public ICommand RegisterDeviceCommand
        {
            get
            {
                return _registerDeviceCommand ?? (_registerDeviceCommand = new RelayCommand(
                    _ => RegisterDeviceCommandFunction(DeviceName),
                    _ => !string.IsNullOrWhiteSpace(DeviceName) && !IsRegisterExecutes));
            }
        }

        /// <summary>
        /// On success the device's name and credentials are saved and the program restarts, to
        /// sign in with them and open the cloud socket; otherwise the status name becomes
        /// RegisterError.
        /// </summary>
        private async void RegisterDeviceCommandFunction(string deviceName)
        {
            try
            {
                _logger.Info("start register device: " + deviceName);
                IsRegisterExecutes = true;
                // The name comes in as a parameter taken when the command ran, so edits made
                // during the request change neither what is sent nor what is saved.
                var response = await Task.Factory.StartNew(() => _selrinexCloudService.RegisterDevice(
                    new RegisterDeviceRequestDto { Name = deviceName, DeviceId = Utilits.GetDeviceID(deviceName) }));
                // Any status other than SUCCESS stops here with nothing saved, and its name is
                // shown as the error.
                if (response.Status != RegisterDeviceStatus.SUCCESS)
                {
                    _logger.Info("register device fail, reason: " + response.Status);
                    RegisterError = response.Status.ToString();
                    return;
                }

                var settings = ApplicationSettings.Current;
                settings.DeviceName = deviceName;
                settings.DeviceLogin = response.Login;
                settings.DevicePassword = response.Password;
                settings.IsDeviceRegistered = true;
                // Save runs before RestartApplication so the restarted program starts with the new
                // credentials and the registered flag.
                settings.Save();
                RegisterError = null;
                Utilits.RestartApplication();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "register device error: " + ex.Message);
                // Covers exceptions from the request, the save and the restart. A failed status
                // never reaches here.
                RegisterError = ApplicationMessages.INTERNAL_ERROR.ToString();
            }
            finally
            {
                IsRegisterExecutes = false;
            }
        }
    }
}
