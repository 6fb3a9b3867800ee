/*
 * Starts the WPF program. It sets the UI culture from the saved locale, builds a Unity container
 * holding one cloud repository and one cloud service, and points the authorization singleton at
 * that repository. It then makes the card reader and scanner the settings pick, and wraps each in
 * an enroll service registered in the container. A tray icon and the main window follow, and the
 * window's view model resolves services from the same container. The device fields are kept for
 * OnExit, which closes them.
 */
using BiometricScanners;
using CardReaders;
using GeneratedIconSource = H.NotifyIcon.GeneratedIconSource;
using Hardcodet.Wpf.TaskbarNotification;
using NLog;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using Unity;
using Unity.Lifetime;
using NorlaDex.Models;
using NorlaDex.Repositories;
using NorlaDex.Services;
using NorlaDex.Services.EnrollServices;
using NorlaDex.ViewModels;
using NorlaDex.Views;

namespace NorlaDex
{
    /// <summary>
    /// Start of the program: builds the services around the reader and scanner the settings
    /// choose, and shows the main window; on exit the devices and the cloud socket are closed.
    /// </summary>
    public partial class App : Application
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private ICardReader _cardReader;
        private IBiometricScanner _biometricScanner;
        private ISelrinexCloudService _selrinexCloudService;
        private TaskbarIcon _taskbarIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _logger.Info("application start");
            var settings = ApplicationSettings.Current;
            // A locale such as en_US becomes the culture name en-US.
            var culture = new CultureInfo(settings.Locale.ToString().Replace('_', '-'));
            Thread.CurrentThread.CurrentUICulture = culture;
            // The running thread and every thread started later both get this culture.
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            IUnityContainer container = new UnityContainer();
            // ContainerControlledLifetimeManager makes each registration a singleton, so every
            // Resolve of these two interfaces returns the same object.
            container.RegisterType<ISelrinexCloudRepository, SelrinexCloudRepository>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISelrinexCloudService, SelrinexCloudService>(new ContainerControlledLifetimeManager());
            // The repository is handed to AuthorizationService before any page exists, because
            // Auth calls it.
            AuthorizationService.Instance.Init(container.Resolve<ISelrinexCloudRepository>());
            _selrinexCloudService = container.Resolve<ISelrinexCloudService>();

            _cardReader = CreateCardReader(settings);
            var cardEnrollService = new CardEnrollService();
            // The enroll services are built and given their device here, then registered as
            // instances, so the container hands out exactly these objects.
            cardEnrollService.Init(_cardReader, _selrinexCloudService);
            container.RegisterInstance<ICardEnrollService>(cardEnrollService);

            // With the scanner off, EmptyBiometricScanner is used, so callers need not check the
            // setting.
            _biometricScanner = settings.BiometricScannerEnabled ? (IBiometricScanner)new SupremaBiometricScanner() : new EmptyBiometricScanner();
            var biometricEnrollService = new BiometricEnrollService();
            biometricEnrollService.Init(_biometricScanner, _selrinexCloudService);
            container.RegisterInstance<IBiometricEnrollService>(biometricEnrollService);

            _taskbarIcon = new TaskbarIcon { ToolTipText = "NorlaDex", IconSource = new GeneratedIconSource { Text = "N" } };
            // The icon is made in code rather than in a window, so ForceCreate puts it in the tray
            // now.
            _taskbarIcon.ForceCreate();
            container.RegisterInstance<ITaskbarManager>(new TaskbarManager(_taskbarIcon));

            // The view model gets the container itself to resolve services from.
            MainWindow = new MainWindow { DataContext = new ApplicationViewModel(container) };
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _logger.Info("application exit");
            try
            {
                // An exception from one close is logged and skips the closes after it, but the
                // icon is still disposed and base.OnExit still runs. The socket is closed only for
                // a registered device.
                _cardReader.CloseReader();
                _biometricScanner.CloseScanner();
                if (ApplicationSettings.Current.IsDeviceRegistered)
                    _selrinexCloudService.CloseSocked();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "error close devices");
            }
            _taskbarIcon.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// A disabled reader gives EmptyCardReader. Any type with no case, Emulate_CardReader
        /// included, falls to the default and gives Emulate_CardReader.
        /// </summary>
        private static ICardReader CreateCardReader(ApplicationSettings settings)
        {
            if (!settings.CardReaderEnabled)
                return new EmptyCardReader();
            switch (settings.CardReaderType)
            {
                case SupportedCardReaders.ACR1252U_M1_CardReader: return new ACR1252U_M1_CardReader();
                case SupportedCardReaders.FTDI_7941w_CardReader: return new FTDI_7941w_CardReader();
                case SupportedCardReaders.DalsaVel: return new DalsaVel();
                case SupportedCardReaders.Ironlogic_Z2USB_CardReader: return new Ironlogic_Z2USB_CardReader();
                default: return new Emulate_CardReader();
            }
        }
    }
}
