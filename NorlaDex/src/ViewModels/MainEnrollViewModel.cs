/*
 * Runs the main page. It loads employees and groups from the cloud on a worker task, filters
 * employees by the chosen group, and starts card or fingerprint enrolment by navigating through
 * the Mediator with the chosen employee's id. It also answers the cloud's verify commands: the
 * constructor subscribes to the cloud's two command events and to the card and fingerprint result
 * events. Each command's Id is kept in a field and sent back with the later result. The static
 * localTempFingerprintCount is shared across instances and added into FingerprintsCount.
 */
using BiometricScanner.EventArgs;
using BiometricScanner.Fingerprints;
using CardReaders.EventArgs;
using Hardcodet.Wpf.TaskbarNotification;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NorlaDex.Helpers;
using NorlaDex.Models;
using NorlaDex.Models.DTO.STOMP.server_cmd;
using NorlaDex.Services;

namespace NorlaDex.ViewModels
{
    /// <summary>
    /// Main page: the employees and groups loaded from the cloud, the start of card and
    /// fingerprint enrolment for the chosen employee, and the answers to the cloud's verify
    /// commands.
    /// </summary>
    public class MainEnrollViewModel : ObservableObject, IPageViewModel
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Fingerprints enrolled for the chosen employee since the list was loaded; the capture
        /// page takes one back when its enrol is cancelled.
        /// </summary>
        public static int localTempFingerprintCount = 0;

        private IBiometricEnrollService _biometricEnrollService;
        private ICardEnrollService _cardEnrollService;
        private ISelrinexCloudService _selrinexCloudService;
        private ITaskbarManager _taskbarManager;
        /// <summary>
        /// Set only after OpenSocked returns without throwing, so a failed open is tried again on
        /// the next Init.
        /// </summary>
        private bool _isSocketOpened;
        /// <summary>
        /// Each new command overwrites its field, so a result is always sent with the Id of the
        /// latest command of that kind.
        /// </summary>
        private Guid _verifyRfidCmdId;
        private Guid _verifyFingerCmdId;

        /// <summary>
        /// Unfiltered list. Employees derives the group view from it, and it is passed as is to the
        /// card enrolment page.
        /// </summary>
        private List<Employee> _allEmployees = new List<Employee>();
        private List<EmployeeGroup> _employeesGroups = new List<EmployeeGroup>();
        private EmployeeGroup _selectedGroup;
        private Employee _selectedEmployee;
        private FingerType _selectedFingerType = FingerType.RIGHT_THUMB;
        private bool _isLoadExecutes;
        private string _loadError;
        private string _employeeDisplayMemberPath = "FullName";

        private ICommand _enrollCardCommand;
        private ICommand _enrollFingerprintCommand;
        private ICommand _reloadEmployeesCommand;

        /// <summary>
        /// Subscribing here rather than in Init keeps a single handler per event however often Init
        /// is called.
        /// </summary>
        public MainEnrollViewModel(IBiometricEnrollService biometricEnrollService, ICardEnrollService cardEnrollService,
            ISelrinexCloudService selrinexCloudService, ITaskbarManager taskbarManager)
        {
            _biometricEnrollService = biometricEnrollService;
            _cardEnrollService = cardEnrollService;
            _selrinexCloudService = selrinexCloudService;
            _taskbarManager = taskbarManager;
            _selrinexCloudService.VerifyEmployeeByRfidServerAction += VerifyEmployeeByRfidServerAction;
            _selrinexCloudService.VerifyEmployeeByFingerAction += VerifyEmployeeByFingerAction;
            _cardEnrollService.RfidVerificationComplited += RfidVerificationComplited;
            _cardEnrollService.VereficationExceptionOccured += VereficationExceptionOccured;
            _biometricEnrollService.VerificationCompleted += FingerprintVerificationCompleted;
        }

        public string Name
        {
            get { return ViewModelsNames.MainEnrollViewModel.ToString(); }
        }

        /// <summary>
        /// Loads the employees when "isNeedLoadUsers" is true, names them as the settings say, and
        /// opens the cloud socket once a registered device is signed in.
        /// </summary>
        public void Init(Dictionary<string, object> args)
        {
            _logger.Info("start init MainEnrollViewModel");
            // Settings passed under "appSettings" take precedence; otherwise they are read from
            // Utilits. The cast throws InvalidCastException if that entry holds another type.
            var appSettings = args.TryGetValue("appSettings", out object settings) ? (ApplicationSettings)settings : Utilits.GetApplicationSettings();
            EmployeeDisplayMemberPath = appSettings.ShowEmployeeShortName ? "ShortName" : "FullName";
            // A missing key or a false value skips the load, and the page keeps the lists it
            // already has.
            if (args.TryGetValue("isNeedLoadUsers", out object isNeedLoadUsers) && (bool)isNeedLoadUsers)
            {
                LoadEmployees();
            }

            // All three must hold: the socket is not open yet, the device is registered, and an
            // access token is present. A signed-in but unregistered operator therefore never opens
            // it.
            if (!_isSocketOpened && appSettings.IsDeviceRegistered
                && !string.IsNullOrEmpty(AuthorizationService.Instance.AccessToken))
            {
                // A failed open is logged and swallowed so the page still works, and
                // _isSocketOpened stays false.
                try
                {
                    _selrinexCloudService.OpenSocked();
                    _isSocketOpened = true;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "error open cloud socket");
                }
            }
        }

        public List<EmployeeGroup> EmployeesGroups
        {
            get { return _employeesGroups; }
            private set
            {
                _employeesGroups = value;
                OnPropertyChanged("EmployeesGroups");
            }
        }

        /// <summary>
        /// The employees of the chosen group, or all of them when no group is chosen.
        /// </summary>
        public List<Employee> Employees
        {
            get
            {
                // Builds a new list on each read. With SelectedGroup set to group A, only
                // employees whose GroupId equals A's Id are returned. Employees has no setter, so
                // its change notice comes from SelectedGroup's setter.
                return SelectedGroup == null ? _allEmployees : _allEmployees.Where(x => x.GroupId == SelectedGroup.Id).ToList();
            }
        }

        public EmployeeGroup SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                _selectedGroup = value;
                OnPropertyChanged("SelectedGroup");
                OnPropertyChanged("Employees");
            }
        }

        /// <summary>
        /// The Employee property the list shows: ShortName or FullName.
        /// </summary>
        public string EmployeeDisplayMemberPath
        {
            get { return _employeeDisplayMemberPath; }
            private set
            {
                _employeeDisplayMemberPath = value;
                OnPropertyChanged("EmployeeDisplayMemberPath");
            }
        }

        public Employee SelectedEmployee
        {
            get { return _selectedEmployee; }
            set
            {
                _selectedEmployee = value;
                // Resetting the count stops a previous employee's local enrolments from being
                // added to this one's total. FingerprintsCount is notified because it depends on
                // both values.
                localTempFingerprintCount = 0;
                OnPropertyChanged("SelectedEmployee");
                OnPropertyChanged("FingerprintsCount");
            }
        }

        public int FingerprintsCount
        {
            // Stored fingerprints plus those enrolled locally since the load. For example, 2
            // stored and 1 local give 3. Fingerprints must not be null for a selected employee.
            get { return (SelectedEmployee == null ? 0 : SelectedEmployee.Fingerprints.Count) + localTempFingerprintCount; }
        }

        public IList<FingerType> FingerTypes
        {
            // Every FingerType except UNKNOWN, rebuilt on each read in the order Enum.GetValues
            // returns them, which is by underlying value.
            get { return Enum.GetValues(typeof(FingerType)).Cast<FingerType>().Where(x => x != FingerType.UNKNOWN).ToList(); }
        }

        public FingerType SelectedFingerType
        {
            get { return _selectedFingerType; }
            set
            {
                _selectedFingerType = value;
                OnPropertyChanged("SelectedFingerType");
            }
        }

        public bool IsCardReaderEnabled
        {
            // Read live from the service, so the command guards below see the reader's current
            // state.
            get { return _cardEnrollService.IsReaderEnabled; }
        }

        public bool IsScannerEnabled
        {
            get { return _biometricEnrollService.IsScannerEnabled; }
        }

        public bool IsLoadExecutes
        {
            get { return _isLoadExecutes; }
            private set
            {
                _isLoadExecutes = value;
                OnPropertyChanged("IsLoadExecutes");
            }
        }

        public string LoadError
        {
            get { return _loadError; }
            private set
            {
                _loadError = value;
                OnPropertyChanged("LoadError");
            }
        }

        public ICommand EnrollCardCommand
        {
            get
            {
                // Created once and cached. The can-execute predicate requires a selected employee
                // and an enabled reader, and the body reads SelectedEmployee.Id without its own
                // null check.
                return _enrollCardCommand ?? (_enrollCardCommand = new RelayCommand(_ =>
                {
                    var args = new Dictionary<string, object>
                    {
                        { "enrolledEmployeeId", SelectedEmployee.Id },
                        { "allEmployees", _allEmployees }
                    };
                    Mediator.Notify(ApplicationMessages.OnNavigationToEnrollCardScreen.ToString(), args);
                }, _ => SelectedEmployee != null && IsCardReaderEnabled));
            }
        }

        public ICommand EnrollFingerprintCommand
        {
            get
            {
                return _enrollFingerprintCommand ?? (_enrollFingerprintCommand = new RelayCommand(_ =>
                {
                    // Incremented before navigating, so with 2 stored fingerprints the count
                    // already reads 3 while the capture is pending.
                    localTempFingerprintCount++;
                    var args = new Dictionary<string, object>
                    {
                        { "enrolledEmployeeId", SelectedEmployee.Id },
                        { "enrolledFingerType", SelectedFingerType }
                    };
                    Mediator.Notify(ApplicationMessages.OnNavigationToEnrollFingerprintScreen.ToString(), args);
                }, _ => SelectedEmployee != null && IsScannerEnabled));
            }
        }

        public ICommand ReloadEmployeesCommand
        {
            get
            {
                // Has no can-execute predicate, so a reload can be started while another one is
                // running.
                return _reloadEmployeesCommand ?? (_reloadEmployeesCommand = new RelayCommand(_ => LoadEmployees()));
            }
        }

        /// <summary>
        /// async void so commands and Init can fire it without awaiting. Every exception is
        /// therefore caught here, since none could reach a caller.
        /// </summary>
        private async void LoadEmployees()
        {
            try
            {
                _logger.Info("start load employees");
                IsLoadExecutes = true;
                LoadError = null;
                IList<EmployeeGroup> groups = null;
                IList<Employee> employees = null;
                // Both cloud calls run one after the other on a worker task, keeping the UI thread
                // free. The assignments after the await use the captured context.
                await Task.Factory.StartNew(() =>
                {
                    groups = _selrinexCloudService.GetEmployeesGroups();
                    employees = _selrinexCloudService.GetEmployees();
                });
                // If either call throws, nothing below runs and the previous lists stay. Clearing
                // SelectedGroup raises Employees for the new list, and clearing SelectedEmployee
                // resets localTempFingerprintCount.
                EmployeesGroups = groups.ToList();
                _allEmployees = employees.ToList();
                SelectedGroup = null;
                SelectedEmployee = null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "error load employees, reason: " + ex.Message);
                // The raw exception text goes to the page, while the balloon shows only fixed
                // keys.
                LoadError = ex.Message;
                _taskbarManager.ShowBalloonTip("LOAD_EMPLOYEES_TITLE", "LOAD_EMPLOYEES_ERROR", BalloonIcon.Error);
            }
            finally
            {
                // Runs on success and on failure, so the busy flag is always cleared.
                IsLoadExecutes = false;
            }
        }

        private void VerifyEmployeeByRfidServerAction(object sender, VerifyEmployeeByRfidServerCommand cmd)
        {
            _logger.Info("verify employee by rfid command received: " + cmd.Id);
            // Stored before verification starts so the result handlers, which fire later, answer
            // with this command's Id.
            _verifyRfidCmdId = cmd.Id;
            _taskbarManager.ShowBalloonTip("VERIFY_EMPLOYEE_TITLE", "VERIFY_EMPLOYEE_BY_RFID", BalloonIcon.Info);
            _cardEnrollService.Verification(cmd.Rfids);
        }

        private void VerifyEmployeeByFingerAction(object sender, VerifyEmployeeByFingerServerCommand cmd)
        {
            _logger.Info("verify employee by finger command received: " + cmd.Id);
            _verifyFingerCmdId = cmd.Id;
            _taskbarManager.ShowBalloonTip("VERIFY_EMPLOYEE_TITLE", "VERIFY_EMPLOYEE_BY_FINGER", BalloonIcon.Info);
            // Each cloud fingerprint record is wrapped as a SupremaFingerprintTemplate that keeps
            // its type, template bytes and quality, then handed to the scanner.
            _biometricEnrollService.Verification(cmd.Fingerprints
                .Select(x => (IFingerprintTemplate)new SupremaFingerprintTemplate(x.Type, x.Template, x.Quality))
                .ToList());
        }

        private void RfidVerificationComplited(object sender, RfidVerificationComplitedEventArgs e)
        {
            // The captured card code goes back with the verify result.
            SendVerifyResult(() => _selrinexCloudService.SendVerifyEmployeeByRfid(e.VerifySucceed, e.Code, _verifyRfidCmdId));
        }

        private void VereficationExceptionOccured(object sender, ExceptionOcceredEventArgs e)
        {
            _logger.Error("verify employee by rfid error: " + e.Message);
            // A reader error is reported as a failed verification with an empty capture, so the
            // cloud still gets an answer for the command.
            SendVerifyResult(() => _selrinexCloudService.SendVerifyEmployeeByRfid(false, new byte[] { }, _verifyRfidCmdId));
        }

        private void FingerprintVerificationCompleted(object sender, FingerprintVerificationComplitedEventArgs e)
        {
            // Only the result and the command Id are sent; the fingerprint answer carries no
            // captured data.
            SendVerifyResult(() => _selrinexCloudService.SendVerifyEmployeeByFinger(e.VerifySucceed, _verifyFingerCmdId));
        }

        /// <summary>
        /// Results arrive on the reader's or scanner's thread, so a failed send is only logged.
        /// </summary>
        private void SendVerifyResult(Action send)
        {
            try
            {
                send();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "error send verify result to cloud");
            }
        }
    }
}
